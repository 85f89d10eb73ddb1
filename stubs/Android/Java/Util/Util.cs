// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.Util.
using System;

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		static Locale _Default = new Locale("ru", "RU");

		public Locale(string language, string country)
		{
			this.Language = language;
			this.Country = country;
		}

		public string Language { get; }
		public string Country { get; }

		public static Locale Default
		{
			get { return _Default; }
			set { _Default = value; }
		}

		public override string ToString() => this.Language + "_" + this.Country;
	}

	/// <summary>Момент времени (местное время устройства)</summary>
	public sealed class Date : Java.Lang.Object
	{
		public Date() { this.Value = DateTime.Now; }

		/// <summary>Устаревший конструктор Java: год от 1900, месяц с нуля</summary>
		public Date(int year, int month, int day) { this.Value = new DateTime(year + 1900, 1, 1).AddMonths(month).AddDays(day - 1); }
		internal DateTime Value { get; }
	}
}
