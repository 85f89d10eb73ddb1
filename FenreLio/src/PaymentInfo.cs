using System;

namespace FenreLio
{
	/// <summary>
	/// информация о произведённом платеже
	/// </summary>
	public class PaymentInfo : IDate, IEquatable<PaymentInfo>
	{
		public PaymentInfo(DateTime date, string location, decimal amount)
		{
			// The full date is kept in Month, the IDate property.
			Month = date;
			Location = location;
			Amount = amount;
		}

		internal PaymentInfo()
		{
		}

		/// <summary>
		/// дата
		/// </summary>
		public DateTime Month { get; internal set; }

		/// <summary>
		/// место оплаты
		/// </summary>
		public string Location { get; internal set; }

		/// <summary>
		/// сумма
		/// </summary>
		public decimal Amount { get; internal set; }

		/// <summary>
		/// Two payments match when date, place and amount are all equal; Location is compared by
		/// string value.
		/// </summary>
		public bool Equals(PaymentInfo other)
		{
			return Month == other.Month && Location == other.Location && Amount == other.Amount;
		}
	}
}
