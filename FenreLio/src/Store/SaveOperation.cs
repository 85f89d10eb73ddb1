/*
 * Wraps single SQLite writes that a caller runs one after another on one connection. Each
 * operation first creates its table if needed, then writes a row by primary key, replaces a
 * filtered set of rows, or rewrites a single-row table.
 */
using System;
using System.Collections;

using SQLite;

namespace FenreLio.Store
{
    /// <summary>
    /// операция записи, выполняется внутри транзакции Storage.SaveAllAsync
    /// </summary>
    public abstract class SaveOperation
    {
        public abstract void Save(SQLiteConnection db);
    }

    /// <summary>
    /// запись одной строки по первичному ключу (вставка или замена)
    /// </summary>
    public class SaveElementOperation : SaveOperation
    {
        private object element;
        private Type type;

        public SaveElementOperation(object element, Type type)
        {
            this.element = element;
            this.type = type;
        }

        public override void Save(SQLiteConnection db)
        {
            // CreateTable comes first so that the write never fails for lack of a table.
            db.CreateTable(type);
            db.InsertOrReplace(element, type);
        }
    }

    /// <summary>
    /// замена набора строк: удаление по условию и вставка списка
    /// </summary>
    public class SaveListOperation : SaveOperation
    {
        private IEnumerable list;
        private Type type;
        private string deleteCondition;

        public SaveListOperation(IEnumerable list, Type type, string deleteCondition)
        {
            this.list = list;
            this.type = type;
            this.deleteCondition = deleteCondition;
        }

        public override void Save(SQLiteConnection db)
        {
            db.CreateTable(type);
            string tableName = db.GetMapping(type).TableName;
            // The condition is placed after the qualified table name. For example, the condition
            // IdAccount = 'a' on table T gives "delete from T where T.IdAccount = 'a';", so it
            // must begin with a column name of that table.
            db.Execute(string.Format("delete from {0} where {0}.{1};", tableName, deleteCondition));
            db.InsertAll(list, type);
        }
    }

    /// <summary>
    /// таблица из одной строки
    /// </summary>
    public class SaveSingleOperation<T> : SaveOperation
        where T : new()
    {
        private T element;

        public SaveSingleOperation(T element)
        {
            this.element = element;
        }

        public override void Save(SQLiteConnection db)
        {
            db.CreateTable<T>();
            // Deleting every row before the insert keeps the table at exactly one row.
            db.DeleteAll<T>();
            db.Insert(element);
        }
    }
}
