/*
 * Defines the SQLite row for table VDGORequestAdapter, keyed by account adapter id, keeping the
 * last and next VDGO dates as strings plus info text.
 */
namespace FenreLio
{
    [SQLite.Table("VDGORequestAdapter")]
    class VDGORequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public string LastVDGODateStr { get; set; }

        public string NextVDGODateStr { get; set; }

        public string VDGOInfoText { get; set; }
    }
}
