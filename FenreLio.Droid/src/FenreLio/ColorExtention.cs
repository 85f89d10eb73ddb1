/*
 * Converts between the platform color type and the rendering layer's Color through their packed
 * ARGB integer, and blends two platform colors linearly.
 */
using FenreLio.Rendering;
using Android.Content;
using Android.Widget;

namespace FenreLio
{
    public static class ColorExtention
    {
        /// <summary>
        /// Each channel is interpolated separately: t = 0.5 between red 0 and red 200 gives 100,
        /// and fractional results are cut toward zero by the byte cast.
        /// </summary>
        public static Android.Graphics.Color Lerp(Android.Graphics.Color start, Android.Graphics.Color end, float t)
        {
            float alpha = start.A + t * (end.A - start.A);
            float red = start.R + t * (end.R - start.R);
            float green = start.G + t * (end.G - start.G);
            float blue = start.B + t * (end.B - start.B);

            return new Android.Graphics.Color((byte)red, (byte)green, (byte)blue, (byte)alpha);
        }

        public static Android.Graphics.Color ToNColor(this Color color)
        {
            return new Android.Graphics.Color(color.ToArgb());
        }

        public static Color ToSysColor(this Android.Graphics.Color color)
        {
            return Color.FromArgb(color.ToArgb());
        }
    }
}
