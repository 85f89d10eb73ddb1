/*
 * ILocale declares platform-specific formatting. The static Locale forwards most calls to the
 * ILocale obtained from Ioc.Curr on each access. It also builds a few Russian-only texts itself,
 * from its own tables and AppLk.CultureRu.
 */
using System;
using System.Text;

namespace FenreLio
{
    /// <summary>
    /// форматы системной локали (реализация платформы)
    /// </summary>
    public interface ILocale
    {
        string CurrencyFormat(float val);
        string NumberFormat(float val);
        string GetMonthYearText(DateTime dt);
        string CurrencySymbol { get; }
        char DecimalSeparator { get; }
        string ShortDateFormat(DateTime dt);
        string LongDateFormat(DateTime dt);
        string DateFormatWithDayOfWeek(DateTime dt);
        string[] GetMonths();
        string GetVolumeUnit();
        string GetOverDateString(DateTime dt);
    }

    public static class Locale
    {
        static readonly string[] monthsIn = { "январе", "феврале", "марте", "апреле", "мае", "июне",
            "июле", "августе", "сентябре", "октябре", "ноябре", "декабре" };
        static readonly string[] sizeUnits = { "Б", "КБ", "МБ", "ГБ" };

        public static ILocale Curr
        {
            get { return Ioc.Curr.GetInstance<ILocale>(); }
        }

        public static string CurrencyFormat(float val)
        {
            return Curr.CurrencyFormat(val);
        }

        public static string CurrencyFormat(decimal? val)
        {
            // A null amount is formatted as 0; the decimal is narrowed to float before formatting.
            return Curr.CurrencyFormat((float)val.GetValueOrDefault());
        }

        public static string CurrencySymbol
        {
            get { return Curr.CurrencySymbol; }
        }

        public static char DecimalSeparator
        {
            get { return Curr.DecimalSeparator; }
        }

        public static string GetMonthYearText(DateTime dt)
        {
            return Curr.GetMonthYearText(dt);
        }

        /// <summary>"за май 2024"</summary>
        public static string GetOverDateString(DateTime dt)
        {
            return Curr.GetOverDateString(dt);
        }

        /// <summary>"в мае 2024"</summary>
        public static string GetInDateString(DateTime dt)
        {
            // Month - 1 indexes the prepositional month names, so March 2023 gives "в марте 2023".
            return "в " + monthsIn[dt.Month - 1] + " " + dt.Year;
        }

        /// <summary>"на 1 мая 2024"</summary>
        public static string GetOnDateString(DateTime dt)
        {
            // Uses AppLk.CultureRu rather than the platform locale, so the month is always in
            // Russian.
            return "на " + dt.ToString("d MMMM yyyy", AppLk.CultureRu);
        }

        /// <summary>Инициалы для аватара: "Иванов Иван Иванович" - "ИИ"</summary>
        public static string GetInitialsFromName(string fullName)
        {
            if (fullName == null)
                return "";

            var sb = new StringBuilder();
            // Empty parts from repeated spaces are skipped, so part[0] always exists. At most two
            // words count: "петров  пётр" gives "ПП", one word gives one letter, and null or blank
            // input gives "".
            foreach (var part in fullName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                sb.Append(char.ToUpper(part[0]));
                if (sb.Length == 2)
                    break;
            }
            return sb.ToString();
        }

        /// <summary>Размер файла: "512 Б", "1,5 МБ"</summary>
        public static string GetTextFileSize(long size)
        {
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or the unit reaches ГБ. For example,
            // 1572864 becomes 1536 and then 1.5, giving "1,5 МБ" with the Russian comma. Bytes
            // show no decimals.
            while (value >= 1024 && unit < sizeUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString(unit == 0 ? "0" : "0.#", AppLk.CultureRu) + " " + sizeUnits[unit];
        }
    }
}
