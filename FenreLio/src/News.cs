/*
 * News item whose date, caption and text are set once by the constructor and exposed only through
 * read-only properties.
 */
using System;

namespace FenreLio
{
    /// <summary>
    /// Новость
    /// </summary>
    public class News
    {
        private Guid _Guid;
        private string _Caption;
        private string _Text;
        private DateTime _Date;

        /// <summary> Конструкция новости</summary>
        /// <param name="date">Дата</param>
        /// <param name="caption">Заголовок</param>
        /// <param name="text">Текст</param>
        public News(DateTime date, string caption, string text)
        {
            _Caption = caption;
            _Text = text;
            _Date = date;
            // Each instance gets a new Guid, so two items built from the same date, caption and
            // text still have different identities, and the Guid differs on every run.
            _Guid = Guid.NewGuid();
        }

        /// <summary>Получить Guid</summary>
        public Guid Guid
        {
            get { return _Guid; }
        }
        /// <summary>Получить заголовок</summary>
        public string Caption
        {
            get { return _Caption; }
        }
        /// <summary>Получить текст</summary>
        public string Text
        {
            get { return _Text; }
        }
        /// <summary>Получить дату</summary>
        public DateTime Date
        {
            get { return _Date; }
        }
    }
}
