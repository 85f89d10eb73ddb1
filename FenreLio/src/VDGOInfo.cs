/*
 * Plain data holders: inspection dates kept as preformatted strings with a text, and one month's
 * balance calculation whose charged, paid and recalculated amounts may be absent.
 */
using System;

namespace FenreLio
{
    public class VDGOInfo
    {
        public string LastVDGODateStr;
        public string NextVDGODateStr;
        public string VDGOInfoText;
    }

    public class CalculationStateInfo
    {
        public DateTime? CalculationMonth;
        public decimal InitialBalance;
        public decimal? Charged;
        public decimal? Paid;
        public decimal? Recalculated;
        public decimal FinalBalance;
    }
}
