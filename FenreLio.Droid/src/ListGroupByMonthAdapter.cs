/*
 * Lists items grouped under month headers in one flat sequence that a ListView shows with two row
 * types. Each entry pairs a year-month key with an item, or with null for a header, and AddSilent
 * inserts a header whenever an item's month has none yet. GetView picks the header or item layout
 * by that null test. It lets the matching filler build a view holder, keeps the holder in the
 * view's Tag, and has the filler fill it.
 */
using Android.App;
using Android.Widget;
using Android.Views;
using System.Collections.Generic;
using System;

namespace FenreLio.Droid
{
    class ListGroupByMonthAdapter<T> : BaseAdapter<T> where T : class
    {
   
        #region fields
        /// <summary>
        /// One entry of listData. Info == null marks a header, so an added item must not be null or
        /// it would be shown as a header.
        /// </summary>
        class ItemData
        {
            public KeyDate Date;
            public T Info;
            public ItemData( T info , DateTime date)
            {
                Date = new KeyDate(date.Year, date.Month);
                Info = info;
            }

            public ItemData(KeyDate date)
            {
                Date = date;
                Info = null;
            }
        }

        Activity activity;
        int resHeader;
        int resItem;
        List<ItemData> listData = new List<ItemData>();

        IListGroupViewFiller<T> viewFiller;
        IListGroupViewFiller<T> viewHeaderFiller;

        #endregion
        #region constructs
        public ListGroupByMonthAdapter(Activity activity, int resHeader, int resItem, IListGroupViewFiller<T> viewFiller) 
        {
            this.activity = activity;
            this.resHeader = resHeader;
            this.resItem = resItem;
            this.viewFiller = viewFiller;
            this.viewHeaderFiller = new ListGroupFillerHeader<T>();
        }

        public ListGroupByMonthAdapter(Activity activity, int resHeader, int resItem, IListGroupViewFiller<T> viewFiller,
                                       IListGroupViewFiller<T> viewHeaderFiller )
        {
            this.activity = activity;
            this.resHeader = resHeader;
            this.resItem = resItem;
            this.viewFiller = viewFiller;
            this.viewHeaderFiller = viewHeaderFiller;
        }
        #endregion

        /// <summary>
        /// Pass false during a batch of adds and call NotifyDataSetChanged once at the end.
        /// </summary>
        public void Add(T item, DateTime date, bool notifyDataChanged = true)
        {
            AddSilent(item, date);
            if (notifyDataChanged)
                NotifyDataSetChanged();
        }

        /// <summary>
        /// Keeps groups in descending KeyDate.CompareTo order, with each item appended at the end
        /// of its group; the scan runs from the end, so the first equal entry found is the last one
        /// of that group. With [May header, May item], adding a March item finds May greater, so a
        /// March header and item follow it. Adding a July item finds nothing greater or equal, so
        /// it goes to the front with its header.
        /// </summary>
        void AddSilent( T item , DateTime date)
        {
            var keyDate = new KeyDate(date.Year, date.Month);

            
            for (int i = listData.Count -1; i >= 0; i--)
            {
                int res = listData[i].Date.CompareTo(keyDate);
                if (res == 0)
                {
                    listData.Insert(i + 1, new ItemData(item, date));
                    return;
                }

                if (res > 0)
                {
                    listData.Insert(i + 1, new ItemData(item, date));
                    // Inserting at the same index twice puts the header before the item.
                    listData.Insert(i + 1, new ItemData(keyDate));
                    return;
                }
            }

            listData.Insert(0, new ItemData(item, date));
            listData.Insert(0, new ItemData(keyDate));
        }

        #region override

        public override long GetItemId(int position)
        {
            return position;
        }

        public override T this[int position]
        {
            get { return listData[position].Info; }
        }

        public override int GetItemViewType(int position)
        {
            if (listData[position].Info != null)
                return 1;
            return 0;
        }

        /// <summary>
        /// Two types let the ListView hand GetView only a convertView of the same kind, so view.Tag
        /// holds the holder made by the matching filler.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 2;
            }
        }

        public override int Count
        {
            get
            {
                return listData.Count;
            }
        }
        #endregion
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            var data = this[position];
            if (data == null)
            {
                Java.Lang.Object holder = null;
                if (view == null)
                {
                    view = activity.LayoutInflater.Inflate(resHeader, null);
                    holder = viewHeaderFiller.GetViewHolder(view);
                    view.Tag = holder;
                }
                else
                    holder = view.Tag;

                viewHeaderFiller.FillView(holder, data, listData[position].Date);
            }
            else
            {
                Java.Lang.Object holder = null;
                if (view == null)
                {
                    view = activity.LayoutInflater.Inflate(resItem, null);
                    holder = viewFiller.GetViewHolder(view);
                    view.Tag = holder;
                }
                else
                    holder = view.Tag;

                viewFiller.FillView(holder, data, listData[position].Date);
            }

            return view;
        }
    }
}
