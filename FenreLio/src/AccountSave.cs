/*
 * SQLite row in table Account, keyed by account Number, holding its Guid, miniature path and color
 * scheme.
 */
using System;
using SQLite;

namespace FenreLio
{
    [Table("Account")]
	internal class AccountSave
    {
		[PrimaryKey]
		public uint Number { get; set; }
		public Guid Guid { get; set; }
		public string MiniaturePath { get; set; }
		public int ColorScheme { get; set; }
    }
}
