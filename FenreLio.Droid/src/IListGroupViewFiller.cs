using System;
using Android.Support.V7.Widget;
using Android.Views;

namespace FenreLio.Droid
{
    /// <summary>Месяц группы списка (year == Int32.MinValue - строка без даты)</summary>
    struct KeyDate : IComparable<KeyDate>
    {
        public int year;
        public int month;

        public KeyDate(int year, int month)
        {
            this.year = year;
            this.month = month;
        }

        /// <summary>больше нуля, если this позже other</summary>
        public int CompareTo(KeyDate other)
        {
            // Compares year first, then month. For example, (year 2, month 12) sorts before (year
            // 3, month 1).
            if (year != other.year)
                return year.CompareTo(other.year);
            return month.CompareTo(other.month);
        }
    }

    /// <summary>Заполнение строк ListView, сгруппированного по месяцам</summary>
    interface IListGroupViewFiller<T> where T : class
    {
        /// <summary>
        /// The holder is kept in View.Tag, so it must be a Java.Lang.Object.
        /// </summary>
        Java.Lang.Object GetViewHolder(View view);
        void FillView(Java.Lang.Object viewHolder, T data, KeyDate keyDate);
    }

    /// <summary>Заполнение строк RecyclerView, сгруппированного по месяцам</summary>
    interface IListGroupViewRecyclerFiller<T> where T : class, IDate
    {
        /// <param name="onClick">вызывается с позицией строки в адаптере при нажатии</param>
        RecyclerView.ViewHolder GetViewHolder(View view, Action<int> onClick);
        /// <summary>
        /// The adapter is passed so the filler can read ItemCount and AddPlaceInEnd.
        /// </summary>
        void FillView(RecyclerView.ViewHolder viewHolder, T data, KeyDate keyDate, ListGroupByDateRecyclerAdapter<T> adapter);
    }
}
