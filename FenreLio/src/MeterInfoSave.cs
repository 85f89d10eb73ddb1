/*
 * Defines the SQLite row for table MeterInfo, with one row per meter of an account adapter, filled
 * by copying fields from a MeterInfo object.
 */
using SQLite;
using System;

namespace FenreLio
{
    [SQLite.Table("MeterInfo")]
    class MeterInfoSave
    {
        /// <summary>
        /// The parameterless constructor lets sqlite-net create instances when it reads rows back
        /// from the table.
        /// </summary>
        public MeterInfoSave()
        {
        }

        public MeterInfoSave(MeterInfo mi, string idAccountAdapter)
        {
            IdAccountAdapter = idAccountAdapter;
            // The key joins the adapter id and the meter id with a space, e.g. adapter A1 and
            // meter 7 give "A1 7", so the same meter id under different adapters gets separate
            // rows.
            IdAccountAdapterMeter = idAccountAdapter + " " + mi.Id;
            DateLastInspection = mi.DateLastInspection;
            DateNextInspection = mi.DateNextInspection;
            Id = mi.Id;
            InstallationPlace = mi.InstallationPlace;
            Name = mi.Name;
            SealsString = mi.SealsString;
            SerialNumber = mi.SerialNumber;
        }

        [PrimaryKey]
        public string IdAccountAdapterMeter { get; set; }

        public string IdAccountAdapter { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string InstallationPlace { get; set; }

        public DateTime? DateLastInspection { get; set; }

        public DateTime? DateNextInspection { get; set; }

        public string SealsString { get; set; }
    }
}
