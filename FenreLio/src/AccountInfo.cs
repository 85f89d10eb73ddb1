/*
 * Plain data holders with public fields. One carries an account's contact, housing and main gas
 * meter details. The other carries meter inspection, last reading and inventory values; these may
 * be absent, so they are nullable.
 */
using System;

namespace FenreLio
{
    public class AccountInfo
    {
        public string Name;
        public string Address;
        public string Phone;
        public string Email;
        public string AccountingType;
        public int TenantCount;
        public float HeatedSquare;
        public int MainGasMeterId;
        public string MainGasMeterName;
        public uint[] AnotherAccountNumbers;
    }

    public class AccountOneCInfo
    {
        public DateTime? MainGasMeterLastInspectionDate;
        public DateTime? MainGasMeterNextInspectionDate;
        public decimal? MainGasMeterLastIndicationValue;
        public DateTime? MainGasMeterLastIndicationDate;
        public DateTime? LastInventoryDate;
    }
}
