/*
 * View fillers for the month header rows of the two grouped adapters. One builds RecyclerView view
 * holders and blanks the trailing rows; the other wraps a plain holder in a Java object so it can
 * live in a View's Tag. Both write the month and year of a KeyDate, using day 1 to build the
 * DateTime.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;

namespace FenreLio.Droid
{
    class ListGroupFillerRecyclerHeader<T> : IListGroupViewRecyclerFiller<T> where T : class, IDate
    {
        static int[] colorsRes = { Resource.Color.month_0, Resource.Color.month_1, Resource.Color.month_2,
                                    Resource.Color.month_3, Resource.Color.month_4, Resource.Color.month_5,
                                    Resource.Color.month_6, Resource.Color.month_7, Resource.Color.month_8,
                                    Resource.Color.month_9, Resource.Color.month_10, Resource.Color.month_11,
                                    Resource.Color.month_12, Resource.Color.month_13, Resource.Color.month_14,
                                    Resource.Color.month_15};

        private class ViewHolderHeader : RecyclerView.ViewHolder
        {
            public TextView tvMonth;
            public ViewHolderHeader(View itemView) : base(itemView) { }
        }

        /// <summary>
        /// The click callback is not used for headers.
        /// </summary>
        public RecyclerView.ViewHolder GetViewHolder(View view, Action<int> onClick)
        {
            return new ViewHolderHeader(view) { tvMonth = view.FindViewById<TextView>(Resource.Id.tvMonth), };
        }

        /// <summary>
        /// Cycles through the sixteen colors: position 17 gives 17 % 16 = 1, which is month_1.
        /// </summary>
        int GetColorRes(int pos)
        {
            return colorsRes[pos % colorsRes.Length];
        }

        public void FillView(RecyclerView.ViewHolder viewHolder, T data, KeyDate keyDate, ListGroupByDateRecyclerAdapter<T> adapter)
        {
            ViewHolderHeader viewHolderHeader = viewHolder as ViewHolderHeader;
            // With AddPlaceInEnd set, the last two positions get an empty header, e.g. ItemCount
            // 10 blanks positions 8 and 9. A year of Int32.MinValue also yields empty text.
            int posAdd = 2;
            if (!adapter.AddPlaceInEnd)
                posAdd = 0;
            if (viewHolderHeader.AdapterPosition < adapter.ItemCount - posAdd)
            {
                if (keyDate.year != Int32.MinValue)
                {
                    viewHolderHeader.tvMonth.Text = new DateTime(keyDate.year, keyDate.month, 1).GetMonthYearText();
                    return;
                }
            }
            viewHolderHeader.tvMonth.Text = string.Empty;
        }
    }


    class ListGroupFillerHeader<T> : IListGroupViewFiller<T> where T : class
    {
        class ViewHolderHeader
        {
            public TextView tvMonth;
        }

        public Java.Lang.Object GetViewHolder(View view)
        {
            return new JavaObjectWrapper<ViewHolderHeader>( new ViewHolderHeader() { tvMonth = view.FindViewById<TextView>(Resource.Id.tvMonth) });
        }

        /// <summary>
        /// The data argument is ignored; only the key's month and year are shown.
        /// </summary>
        public void FillView(Java.Lang.Object viewHolder, T data, KeyDate keyDate)
        {
            (viewHolder as JavaObjectWrapper<ViewHolderHeader>).Obj.tvMonth.Text = new DateTime(keyDate.year , keyDate.month, 1).GetMonthYearText();
        }
    }
}
