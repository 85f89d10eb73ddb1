/*
 * Saves and loads records in a local SQLite file under the personal folder, through a connection
 * source resolved from the IoC container. Each save creates the record's table if needed, then
 * removes the matching rows and inserts the new ones in one transaction. A save therefore replaces
 * rows rather than duplicating them. Loads first check sqlite_master for the table, and return
 * null when the table is missing or empty or a step fails. Errors inside these methods are logged
 * under the Storage tag rather than thrown. DropAllExceptRegistration empties and drops every
 * table except the registration table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;

namespace FenreLio.Store
{
    internal class Storage
    {
        const string LOG_TAG = "Storage";

        private string dbFileName;
        private string dbPath;
        private ISQLite sqlite;
        private object locker = new object();

        /// <summary>
        /// The path is fixed here, so every method of an instance opens the same file.
        /// </summary>
        public Storage(string dbFileName = "stor.db")
        {
            this.dbFileName = dbFileName;
            dbPath = System.IO.Path.Combine(Utils.GetPersonalFolder(), dbFileName);

            sqlite = Ioc.Curr.GetInstance<ISQLite>();
        }

        /// <summary>
        /// The delete and the insert share one transaction, so the record's old row is replaced in
        /// a single step. Nothing is written unless Commit is reached.
        /// </summary>
        public void Save<T>(T record)
        where T : new()
        {
            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    conn.BeginTransaction();

                    // Creates the table on first use, so the Delete below has a table to run
                    // against.
                    conn.CreateTable<T>();
                    conn.Delete(record);
                    conn.InsertOrReplace(record);

                    conn.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }
        }

        /// <summary>
        /// Returns the transaction's task. An exception inside the lambda is logged and not
        /// rethrown, so the task still completes normally.
        /// </summary>
        public Task SaveAsync<T>(T record)
        where T : new()
        {
            try
            {
                var connection = sqlite.GetAsyncConnection(dbPath);

                return connection.RunInTransactionAsync((db) =>
                {
                    try
                    {
                        db.CreateTable<T>();
                        db.Delete(record);
                        db.InsertOrReplace(record);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LOG_TAG, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            // Reached only when getting the connection throws. Callers then receive null instead
            // of a task.
            return null;
        }

        /// <summary>
        /// records is enumerated twice, once for the deletes and once for the insert, so it must
        /// yield the same items both times.
        /// </summary>
        public void SaveAll<T>(IEnumerable<T> records)
            where T : class, new()
        {
            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    conn.BeginTransaction();

                    conn.CreateTable<T>();

                    foreach (var record in records)
                        conn.Delete(record);

                    conn.InsertAll(records, true);

                    conn.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }
        }

        public Task SaveAllAsync<T>(IEnumerable<T> records)
            where T : class ,new()
        {
            try
            {
                var connection = sqlite.GetAsyncConnection(dbPath);

                return connection.RunInTransactionAsync((db) =>
                {
                    try
                    {
                        db.CreateTable<T>();

                        foreach (var record in records)
                            db.Delete(record);

                        db.InsertAll(records, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LOG_TAG, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        /// <summary>
        /// deleteCondition is appended after the table name and a dot. For example, "Id &gt; 5" on
        /// table Item gives "delete from Item where Item.Id &gt; 5;". All matching rows are removed
        /// before the new ones are inserted.
        /// </summary>
        public Task SaveAllAsync<T>(IEnumerable<T> records, string deleteCondition)
            where T : class, new()
        {
            try
            {
                var connection = sqlite.GetAsyncConnection(dbPath);

                return connection.RunInTransactionAsync((db) =>
                {
                    try
                    {
                        var table = new TableMapping(typeof(T));
                        db.CreateTable<T>();
                        string delStr = string.Format("delete from {0} where {0}.{1};", table.TableName, deleteCondition);
                        db.Execute(delStr);
                        db.InsertAll(records, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LOG_TAG, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        /// <summary>
        /// Runs every SaveOperation against one connection inside one transaction. Because the
        /// exception is caught here, the explicit Rollback is what undoes the operations that
        /// already ran.
        /// </summary>
        public Task SaveAllAsync(IEnumerable<SaveOperation> saveOpers)
        {
            try
            {
                var connection = sqlite.GetAsyncConnection(dbPath);

                return connection.RunInTransactionAsync((db) =>
                {
                    try
                    {
                        foreach (var op in saveOpers)
                        {
                            op.Save(db);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LOG_TAG, ex);
                        db.Rollback();
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the first row, or null when the table is missing or empty or the query fails.
        /// Count and First run as two separate queries.
        /// </summary>
        public T Load<T>()
            where T : class, new()
        {
            if (!IsTableExists<T>())
                return null;

            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    var query = conn.Table<T>();
                    if (query.Count() > 0)
                        return query.First();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        public async Task<T> LoadAsync<T>()
            where T : class, new()
        {
            if (!await IsTableExistsAsync<T>())
                return null;

            try
            {
                var connection = sqlite.GetAsyncConnection(dbPath);

                T retVal = null;
                // retVal is set inside the transaction lambda and read only after the await, once
                // the lambda has finished.
                await connection.RunInTransactionAsync((db) =>
                {
                    try
                    {
                        var query = db.Table<T>();
                        if (query.Count() > 0)
                            retVal = query.First();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LOG_TAG, ex);
                    }
                });
                return retVal;
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        /// <summary>
        /// The predicate expression is translated by the SQLite library into a query filter. Only
        /// the first match is returned.
        /// </summary>
        public T Load<T>(System.Linq.Expressions.Expression<Func<T,bool>> predExpr)
            where T : class, new()
        {
            if (!IsTableExists<T>())
                return null;

            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    var query = conn.Table<T>().Where(predExpr);
                    if (query.Count() > 0)
                        return query.First();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        /// <summary>
        /// The array is sized from Count and filled by position. With no rows, the result is null,
        /// not an empty array.
        /// </summary>
        public T[] LoadAll<T>()
            where T : new()
        {
            if (!IsTableExists<T>())
                return null;

            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    var query = conn.Table<T>();
                    var count = query.Count();
                    if (count > 0)
                    {
                        var list = new T[count];
                        for (int i = 0; i < count; i++)
                            list[i] = query.ElementAt(i);
                        return list;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        public T[] LoadAll<T>(System.Linq.Expressions.Expression<Func<T, bool>> predExpr)
            where T : new()
        {
            if (!IsTableExists<T>())
                return null;

            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    var query = conn.Table<T>().Where(predExpr);
                    var count = query.Count();
                    if (count > 0)
                    {
                        var list = new T[count];
                        for (int i = 0; i < count; i++)
                            list[i] = query.ElementAt(i);
                        return list;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return null;
        }

        /// <summary>
        /// Looks up the mapped table name in sqlite_master, passed as a bound parameter.
        /// ExecuteScalar yields null when no row matches, which makes the result false. Any error
        /// also gives false.
        /// </summary>
        public bool IsTableExists<T>()
        {
            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    var tableMap = new TableMapping(typeof (T));
                    var cmd = conn.CreateCommand(string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name=?"), tableMap.TableName);
                    return cmd.ExecuteScalar<string>() != null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return false;
        }

        /// <summary>
        /// The same check as IsTableExists, run inside a transaction on the async connection. The
        /// flag captured by the lambda is read after the await.
        /// </summary>
        public async Task<bool> IsTableExistsAsync<T>()
        {
            try
            {
                var connection = sqlite.GetAsyncConnection(dbPath);
                bool exist = false;
                await connection.RunInTransactionAsync((db) =>
                {
                    try
                    {
                        var tableMap = new TableMapping(typeof (T));
                        var cmd = db.CreateCommand(string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name=?"), tableMap.TableName);
                        exist = cmd.ExecuteScalar<string>() != null;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LOG_TAG, ex);
                    }
                });
                return exist;
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            return false;
        }

        /// <summary>
        /// Compares names case-insensitively with the registration table. Every other table is
        /// emptied and dropped inside one transaction. Embedded double quotes are doubled, so a
        /// name a"b is used as "a""b".
        /// </summary>
        public void DropAllExceptRegistration()
        {
            try
            {
                using (var conn = sqlite.GetConnection(dbPath))
                {
                    var tableArr = conn.Query<SqliteMaster>("SELECT name FROM sqlite_master WHERE type='table'");

                    int len = tableArr.Count;
                    var registrationTable = new TableMapping(typeof (Registration.RegistrationInfo));
                    conn.BeginTransaction();
                    for (var i = 0; i < len; i++)
                    {
                        if (tableArr.ElementAt(i).Name.ToLower() != registrationTable.TableName.ToLower())
                        {
                            var quotedName = tableArr.ElementAt(i).Name.Replace("\"", "\"\"");
                            conn.Execute(string.Format("delete from \"{0}\"", quotedName));
                            conn.Execute(string.Format("drop table \"{0}\"", quotedName));
                        }
                    }
                    conn.Commit();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }
        }

        #region private

        /// <summary>
        /// Maps only the name column of sqlite_master, which is all the table listing in
        /// DropAllExceptRegistration reads.
        /// </summary>
        [Table("sqlite_master")]
        private class SqliteMaster
        {
            [Column("name")]
            public string Name { get; set; }
        }

        #endregion
    }

}
