// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.Text
// (number and date formats with Java's ru-RU output: no-break space grouping, "," decimals, dd.MM.yy).
using System;
using System.Globalization;

namespace Java.Text
{
	public abstract class Format : Java.Lang.Object { }

	public abstract class NumberFormat : Format
	{
		/// <summary>
		/// The locale is ignored: every locale gets these Russian symbols, where Java takes them
		/// from the locale.
		/// </summary>
		public static NumberFormat GetInstance(Java.Util.Locale locale) => new DecimalFormat(new DecimalFormatSymbols(), 0, 3, false);
		public static NumberFormat GetCurrencyInstance(Java.Util.Locale locale) => new DecimalFormat(new DecimalFormatSymbols(), 2, 2, true);
		public abstract string Format(double number);
	}

	public class DecimalFormat : NumberFormat
	{
		DecimalFormatSymbols _Symbols;
		int _MinFraction;
		int _MaxFraction;
		readonly bool _Currency;

		internal DecimalFormat(DecimalFormatSymbols symbols, int minFraction, int maxFraction, bool currency)
		{
			this._Symbols = symbols;
			this._MinFraction = minFraction;
			this._MaxFraction = maxFraction;
			this._Currency = currency;
		}

		public DecimalFormatSymbols DecimalFormatSymbols
		{
			get { return (DecimalFormatSymbols)this._Symbols.Clone(); }
			set { this._Symbols = (DecimalFormatSymbols)value.Clone(); }
		}

		public int MinimumFractionDigits
		{
			get { return this._MinFraction; }
			set
			{
				this._MinFraction = value;
				this._MaxFraction = Math.Max(this._MaxFraction, value);
			}
		}

		public override string Format(double number)
		{
			var nfi = new NumberFormatInfo
			{
				NumberGroupSeparator = this._Symbols.GroupingSeparator.ToString(),
				NumberDecimalSeparator = this._Symbols.DecimalSeparator.ToString(),
				NegativeSign = "-",
			};
			var value = Math.Round((decimal)number, this._MaxFraction, MidpointRounding.ToEven);
			var pattern = "#,##0" + (this._MaxFraction > 0 ? "." + new string('0', this._MinFraction) + new string('#', this._MaxFraction - this._MinFraction) : "");
			var text = value.ToString(pattern, nfi);
			return this._Currency ? text + "\u00A0" + this._Symbols.CurrencySymbol : text;
		}
	}

	public class DecimalFormatSymbols : Java.Lang.Object
	{
		public string CurrencySymbol { get; set; } = "₽";
		public char DecimalSeparator { get; set; } = ',';
		internal char GroupingSeparator { get; set; } = '\u00A0';
		public Java.Lang.Object Clone() => (DecimalFormatSymbols)this.MemberwiseClone();
	}

	public abstract class DateFormat : Format
	{
		public const int Long = 1;
		public const int Short = 3;

		/// <summary>
		/// The locale is ignored and any style but Short gets the long Russian pattern; Java varies
		/// both by locale and also has Medium and Full styles.
		/// </summary>
		public static DateFormat GetDateInstance(int style, Java.Util.Locale aLocale) =>
			new SimpleDateFormat(style == Short ? "dd.MM.yy" : "d MMMM yyyy 'г.'");

		public abstract string Format(Java.Util.Date date);
	}

	public class SimpleDateFormat : DateFormat
	{
		readonly string _Pattern;

		/// <summary>Шаблон Java; используемые буквы (y M d H m s ') совпадают с .NET</summary>
		public SimpleDateFormat(string pattern) { this._Pattern = pattern; }
		public override string Format(Java.Util.Date date) => date.Value.ToString(this._Pattern, CultureInfo.GetCultureInfo("ru-RU"));
	}
}
