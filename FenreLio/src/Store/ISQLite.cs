using SQLite;

namespace FenreLio.Store
{
    /// <summary>
    /// соединения с базой sqlite (реализация платформы)
    /// </summary>
    public interface ISQLite
    {
        /// <summary>
        /// Connections for a file path. Storage gets one per call and disposes the synchronous
        /// ones.
        /// </summary>
        SQLiteConnection GetConnection(string dbPath);
        SQLiteAsyncConnection GetAsyncConnection(string dbPath);
    }
}
