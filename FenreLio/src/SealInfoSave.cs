/*
 * SQLite row in table SealInfo holding one seal's number, month and active flag, tied to the
 * string IdAccountAdapterMeter; the second constructor copies a SealInfo.
 */
using System;
using SQLite;

namespace FenreLio
{
    [Table("SealInfo")]
    internal class SealInfoSave
    {
        /// <summary>
        /// Needed so SQLite can create rows when loading.
        /// </summary>
        public SealInfoSave()
        {
        }

        public SealInfoSave(SealInfo seal, string idAccountAdapterMeter)
        {
            IdAccountAdapterMeter = idAccountAdapterMeter;
            Number = seal.Number;
            Month = seal.Month;
            IsActive = seal.IsActive;
        }


        public string IdAccountAdapterMeter { get; set; }
        public string Number { get; set; }
        public DateTime Month { get; set; }
        public bool IsActive { get; set; }
    }
}
