/*
 * Defines the SQLite row for table AccountOneCRequestAdapter, keyed by account adapter id. It
 * holds nullable main gas meter inspection dates, the last indication value and date, and the last
 * inventory date.
 */
using System;

namespace FenreLio
{
    [SQLite.Table("AccountOneCRequestAdapter")]
    class AccountOneCRequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public DateTime? MainGasMeterLastInspectionDate { get; set; }

        public DateTime? MainGasMeterNextInspectionDate { get; set; }

        public decimal? MainGasMeterLastIndicationValue { get; set; }

        public DateTime? MainGasMeterLastIndicationDate { get; set; }

        public DateTime? LastInventoryDate { get; set; }
    }
}
