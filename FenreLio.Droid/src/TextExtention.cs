/*
 * Extension helpers that turn values into display text: a fallback for missing text, and a
 * month-year label taken from Locale.
 */
using System;

namespace FenreLio.Droid
{
    static class TextExtention
    {
        /// <summary>Значение строкой или заглушка, если значения нет</summary>
        public static string ToStringAllowNull<T>(this T value, string ifNull)
        {
            // A null value and a ToString result that is null or empty both yield ifNull.
            var text = value?.ToString();
            return string.IsNullOrEmpty(text) ? ifNull : text;
        }

        /// <summary>"месяц, год"</summary>
        public static string GetMonthYearText(this DateTime date)
        {
            return Locale.GetMonthYearText(date);
        }
    }
}
