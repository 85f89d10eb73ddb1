/*
 * Defines the SQLite row for table CalculationStateRequestAdapter, keyed by account adapter id,
 * with one month's required opening and closing balances and nullable charged, paid and
 * recalculated amounts.
 */
using System;

namespace FenreLio
{
    [SQLite.Table("CalculationStateRequestAdapter")]
    class CalculationStateRequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public DateTime? CalculationMonth { get; set; }

        public decimal InitialBalance { get; set; }

        public decimal? Charged { get; set; }

        public decimal? Paid { get; set; }

        public decimal? Recalculated { get; set; }

        public decimal FinalBalance { get; set; }
    }
}
