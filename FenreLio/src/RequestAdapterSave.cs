/*
 * Defines the SQLite row for table RequestAdapter, keyed by account adapter id, recording a
 * request's loaded flag, status, last refresh and attempt times, success value, and last error
 * message and code.
 */
using System;

namespace FenreLio
{
    [SQLite.Table("RequestAdapter")]
    class RequestAdapterSave
    {
        [SQLite.PrimaryKey]
        public string IdAccountAdapter { get; set; }

        public bool IsDataLoaded { get; set; }

        public RequestAdapter.EDataStatus Status { get; set; }

        public DateTime LastRefreshTime { get; set; }

        public DateTime LastTryTime { get; set; }

        public int IsSuccessful { get; set; }

        public string ErrorMessage { get; set; }

        public int ErrorCode { get; set; }
    }
}
