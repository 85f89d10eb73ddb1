/*
 * Defines the SQLite row for table DeliverySettingsRequestAdapter, keyed by account adapter id,
 * with a required hard-copy flag and a nullable soft-copy flag.
 */
namespace FenreLio
{
    [SQLite.Table("DeliverySettingsRequestAdapter")]
    class DeliverySettingsRequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public bool SendHardCopy { get; set; }

        public bool? SendSoftCopy { get; set; }
    }
}
