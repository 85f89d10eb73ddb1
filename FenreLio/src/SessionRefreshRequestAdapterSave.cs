/*
 * Defines the SQLite row for table SessionRefreshRequestAdapter, keyed by account adapter id,
 * storing the last status together with an error code and message.
 */
namespace FenreLio
{
    [SQLite.Table("SessionRefreshRequestAdapter")]
    class SessionRefreshRequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public RequestAdapter.EDataStatus Status { get; set; }
    }
}
