/*
 * Tints the platform's built-in overscroll glow and edge drawables with one color from the app's
 * resources, so the glow shown when a list is dragged past its end matches that color.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace FenreLio
{
    /// <summary>
    /// Для изменения цвета свечения при прокрутке за край списка
    /// </summary>
    public static class ColorEdgeChanger
    {
        private static string LOG_TAG = "ColorEdgeChanger";

        public static void ChangeOverScrollGlowColor(Android.Content.Res.Resources res, int colorID)
        {
            try
            {
                // The drawables are looked up by name in the "android" package; if either is
                // absent the identifier is 0 and the next call throws, which the catch logs and
                // swallows.
                int glowDrawableId = res.GetIdentifier("overscroll_glow", "drawable", "android");
                Drawable androidGlow = res.GetDrawable(glowDrawableId);
                androidGlow.SetColorFilter(res.GetColor(colorID), PorterDuff.Mode.SrcIn);

                int edgeDrawableId = res.GetIdentifier("overscroll_edge", "drawable", "android");
                Drawable androidEdge = res.GetDrawable(edgeDrawableId);
                androidEdge.SetColorFilter(res.GetColor(colorID), PorterDuff.Mode.SrcIn);
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }
        }
    }
}
