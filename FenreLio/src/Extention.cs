/*
 * Small helpers that escape text for JSON string literals or URL components, clamp comparable
 * values to a range, and interpolate linearly between floats.
 */
namespace FenreLio
{
    public static class StringExtention
    {
        public static string EscapeForJson(this string s)
        {
            // Backslashes are doubled first, so the backslashes added before quotes are not
            // doubled again; a CR LF pair ends up as one space.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", " ").Replace("\r", "");
        }

        public static string EscapeForUrl(this string s)
        {
            return System.Uri.EscapeDataString(s);
        }
    }

    public static class MathExt
    {
        public static T Clamp<T>(this T val, T min, T max) where T : System.IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        public static float Lerp(float a, float b, float t)
        {
            // t is not clamped: Lerp(2, 6, 0.5) gives 4, and t outside 0..1 extrapolates.
            return (b - a) * t + a;
        }
    }
}
