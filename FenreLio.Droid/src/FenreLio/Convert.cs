using Android.Util;

namespace FenreLio
{
    /// <summary>Перевод размеров экрана</summary>
    public static class Convert
    {
        /// <summary>dp в пиксели по плотности экрана</summary>
        public static float DpToPx(float dp)
        {
            // Converts with the application context's display metrics, so it needs no view: px =
            // dp × density, e.g. 100 dp at density 2.0 gives 200 px.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Android.App.Application.Context.Resources.DisplayMetrics);
        }
    }
}
