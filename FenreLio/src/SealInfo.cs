using System;

namespace FenreLio
{
	/// <summary>
	/// информация о пломбе
	/// </summary>
	public class SealInfo : IDate, IEquatable<SealInfo>
	{
		public SealInfo(string number, DateTime date, bool isActive)
		{
			Number = number;
			Month = date;
			IsActive = isActive;
		}

		internal SealInfo(SealInfoSave save)
		{
			IsActive = save.IsActive;
			Month = save.Month;
			Number = save.Number;
		}

		internal SealInfo()
		{
		}

		/// <summary>
		/// номер пломбы
		/// </summary>
		public string Number { get; internal set; }

		/// <summary>
		/// дата
		/// </summary>
		public DateTime Month { get; internal set; }

		/// <summary>
		/// признак действия пломбы в данный момент
		/// </summary>
		public bool IsActive { get; internal set; }


		/// <summary>
		/// Equality uses date and number only. IsActive is ignored, so the same seal in another
		/// state counts as equal.
		/// </summary>
		public bool Equals(SealInfo other)
		{
			return Month == other.Month && Number == other.Number;
		}

		/// <summary>
		/// The hash is built from the same two fields as Equals, using 17/23 mixing; large values
		/// wrap on overflow.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 17;

			hash = hash * 23 + Month.GetHashCode();
			hash = hash * 23 + Number.GetHashCode();

			return hash;
		}
	}
}
