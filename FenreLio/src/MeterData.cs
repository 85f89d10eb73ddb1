using System;

namespace FenreLio
{
	/// <summary>
	/// показания счётчика
	/// </summary>
	public class MeterData : IDate, IEquatable<MeterData>
	{
		public MeterData(DateTime date, decimal value)
		{
			Period = date;
			Value = value;
		}

		/// <summary>
		/// Restores a stored record. Meter is not set here and stays null.
		/// </summary>
		internal MeterData(MeterDataSave save)
		{
            ChangeRegistationDate = save.ChangeRegistationDate;
            IsControlValue = save.IsControlValue;
            NotUseInAccount = save.NotUseInAccount;
            Period = save.Period;
            Status = save.Status;
            Value = save.Value;
            Volume = save.Volume;
		}

        public MeterInfo Meter { get; internal set; }

		internal MeterData()
		{
		}

		/// <summary>
		/// дата съёма показаний
		/// </summary>
		public DateTime Period { get; internal set; }

		/// <summary>
		/// значение
		/// </summary>
		public decimal Value { get; internal set; }

		/// <summary>
		/// объём за период
		/// </summary>
		public decimal? Volume { get; internal set; }

		/// <summary>
		/// дата регистрации изменений
		/// </summary>
		public DateTime ChangeRegistationDate { get; internal set; }

		/// <summary>
		/// показания контрольные
		/// </summary>
		public bool IsControlValue { get; internal set; }

		/// <summary>
		/// не учитывать в начислениях
		/// </summary>
		public bool NotUseInAccount { get; internal set; }

		/// <summary>
		/// статус записи
		/// </summary>
		public EStatus Status { get; internal set; }

		/// <summary>
		/// Месяц
		/// </summary>
		public DateTime Month
		{
			// Returns the full Period with day and time. It is not moved to the first of the
			// month.
			get
			{
				return Period;
			}
		}

		/// <summary>
		/// Состояние показаний
		/// </summary>
		public enum EStatus
		{
			inProcess,
			accepted,
			rejected,
		}


		/// <summary>
		/// Only Period, Value and Volume are compared. Status, the flags, the registration date and
		/// Meter are ignored.
		/// </summary>
		public bool Equals(MeterData other)
		{
			if (Period == other.Period && Value == other.Value && Volume == other.Volume)
				return true;

			return false;
		}

		public override int GetHashCode()
		{
			// Hashes the same three fields as Equals, so equal readings hash equal. Overflow
			// wraps, because arithmetic is unchecked by default.
			int hash = 17;

			hash = hash * 23 + Period.GetHashCode();
			hash = hash * 23 + Value.GetHashCode();
			hash = hash * 23 + ((Volume == null) ? 0 : Volume.GetHashCode());

			return hash;
		}
	}
}
