/*
 * Row of the SQLite table AccountManager; Login is the primary key, so there is one row per login.
 */
using SQLite;

namespace FenreLio
{
    [Table("AccountManager")]
    internal class AccountManagerSave
    {
        [PrimaryKey]
        public uint Login { get; set; }
        public string MD5_Secret { get; set; }
    }
}
