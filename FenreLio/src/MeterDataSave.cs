/*
 * SQLite row in table MeterData holding one meter reading tied to the string
 * IdAccountAdapterMeter; the second constructor copies the reading fields of a MeterData.
 */
using System;
using SQLite;

namespace FenreLio
{
    [Table("MeterData")]
    internal class MeterDataSave
    {
        /// <summary>
        /// The parameterless constructor lets SQLite create rows when loading.
        /// </summary>
        public MeterDataSave()
        {
        }

        public MeterDataSave(MeterData md, string idAccountAdapterMeter)
        {
            IdAccountAdapterMeter = idAccountAdapterMeter;
            ChangeRegistationDate = md.ChangeRegistationDate;
            IsControlValue = md.IsControlValue;
            NotUseInAccount = md.NotUseInAccount;
            Period = md.Period;
            Status = md.Status;
            Value = md.Value;
            Volume = md.Volume;
        }

        public string IdAccountAdapterMeter { get; set; }
        public DateTime Period { get; set; }
        public decimal Value { get; set; }
        public decimal? Volume { get; set; }
        public DateTime ChangeRegistationDate { get; set; }
        public bool IsControlValue { get; set; }
        public bool NotUseInAccount { get; set; }
        public MeterData.EStatus Status { get; set; }
    }
}
