/*
 * Turns a flat list of dated items into RecyclerView rows: items sorted by month, newest first,
 * with a header row before each new month. The data rows are followed by an optional loading row
 * and two blank header rows. Binding the last row calls CheckNeedLoading, which posts a
 * NeedLoading request. A handler that returns true marks the adapter as loading until SetLoaded is
 * called. Item rows are created and filled by the supplied filler and headers by a fixed header
 * filler; taps on items are reported through ItemClick with the adapter position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;

namespace FenreLio.Droid
{
    /// <summary>
    /// Адаптер RecyclerView: элементы сгруппированы по месяцам (сначала новые), перед каждым месяцем заголовок.
    /// Когда показана последняя строка, просит догрузить данные (NeedLoading).
    /// </summary>
    class ListGroupByDateRecyclerAdapter<T> : RecyclerView.Adapter where T : class, IDate
    {
        /// <returns>true, если загрузка началась (до SetLoaded показывается строка загрузки)</returns>
        public delegate bool NeedLoadingHandler(ListGroupByDateRecyclerAdapter<T> adapter);

        const int TypeHeader = 0;
        const int TypeItem = 1;
        const int TypeLoading = 2;
        /// <summary>
        /// Number of blank rows appended after the data when AddPlaceInEnd is set.
        /// </summary>
        const int PlaceInEndCount = 2;

        class ItemData
        {
            public KeyDate Date;
            public T Info;
            public ItemData(KeyDate date, T info)
            {
                Date = date;
                Info = info;
            }
        }

        LayoutInflater inflater;
        RecyclerView recyclerView;
        int resHeader;
        int resItem;
        bool showLoadingItem;
        bool isLoading;
        /// <summary>
        /// Holds listData.Count at the last load request. A request is made only once per data
        /// size, so reaching the end again without new data does not ask again. It starts at -1 so
        /// the first check passes even for an empty list.
        /// </summary>
        int needLoadingCount = -1;
        List<ItemData> listData = new List<ItemData>();

        IListGroupViewRecyclerFiller<T> viewFiller;
        IListGroupViewRecyclerFiller<T> viewHeaderFiller = new ListGroupFillerRecyclerHeader<T>();

        public event NeedLoadingHandler NeedLoading;
        public event EventHandler<int> ItemClick;

        /// <param name="showLoadingItem">показывать строку загрузки, пока догружается страница</param>
        public ListGroupByDateRecyclerAdapter(Context context, RecyclerView recyclerView, int resHeader, int resItem,
                                              IListGroupViewRecyclerFiller<T> viewFiller, bool showLoadingItem)
        {
            this.inflater = LayoutInflater.From(context);
            this.recyclerView = recyclerView;
            this.resHeader = resHeader;
            this.resItem = resItem;
            this.viewFiller = viewFiller;
            this.showLoadingItem = showLoadingItem;
            AddPlaceInEnd = true;
        }

        /// <summary>Пустые строки в конце списка (чтобы кнопка не закрывала последний элемент)</summary>
        public bool AddPlaceInEnd { get; set; }

        bool LoadingItemVisible
        {
            get { return isLoading && showLoadingItem; }
        }

        public T this[int position]
        {
            // Returns null for header rows, whose Info is null, and for positions past the data
            // such as the loading and blank rows.
            get { return position >= 0 && position < listData.Count ? listData[position].Info : null; }
        }

        public void Refresh(IReadOnlyList<T> items)
        {
            listData.Clear();
            // OrderByDescending is a stable sort, so items of the same month keep their input
            // order.
            foreach (var item in items.OrderByDescending(i => new KeyDate(i.Month.Year, i.Month.Month)))
            {
                var keyDate = new KeyDate(item.Month.Year, item.Month.Month);
                // A header is added whenever the month changes. For example, items from March,
                // March and February give the rows [March header, item, item, February header,
                // item].
                if (listData.Count == 0 || listData[listData.Count - 1].Date.CompareTo(keyDate) != 0)
                    listData.Add(new ItemData(keyDate, null));
                listData.Add(new ItemData(keyDate, item));
            }
            NotifyDataSetChanged();
        }

        /// <summary>Догрузка закончена</summary>
        public void SetLoaded()
        {
            if (!isLoading)
                return;
            var visible = LoadingItemVisible;
            // Visibility is read before isLoading is cleared, because afterwards
            // LoadingItemVisible is false and the removal of the row at listData.Count would go
            // unreported.
            isLoading = false;
            if (visible)
                NotifyItemRemoved(listData.Count);
        }

        void CheckNeedLoading()
        {
            if (isLoading || needLoadingCount == listData.Count)
                return;
            needLoadingCount = listData.Count;
            // The handler and the notifications run later, outside the current bind pass.
            // isLoading is checked again because it may have changed before the posted code runs.
            recyclerView.Post(() =>
            {
                var handler = NeedLoading;
                if (isLoading || handler == null || !handler(this))
                    return;
                isLoading = true;
                if (showLoadingItem)
                    NotifyItemInserted(listData.Count);
            });
        }

        void OnItemClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        #region override

        public override int ItemCount
        {
            // For example, with 5 data rows, the loading row shown and blank rows on, the count is
            // 5 + 1 + 2 = 8.
            get { return listData.Count + (LoadingItemVisible ? 1 : 0) + (AddPlaceInEnd ? PlaceInEndCount : 0); }
        }

        public override int GetItemViewType(int position)
        {
            if (position < listData.Count)
                return listData[position].Info == null ? TypeHeader : TypeItem;
            if (position == listData.Count && LoadingItemVisible)
                return TypeLoading;
            // Positions past the data and the loading row are the blank rows, drawn as headers.
            return TypeHeader;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case TypeItem:
                    return viewFiller.GetViewHolder(inflater.Inflate(resItem, parent, false), OnItemClick);
                case TypeLoading:
                    return new LoadingViewHolder(inflater.Inflate(Resource.Layout.list_loading_item, parent, false));
                default:
                    return viewHeaderFiller.GetViewHolder(inflater.Inflate(resHeader, parent, false), null);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (position < listData.Count)
            {
                var data = listData[position];
                if (data.Info == null)
                    viewHeaderFiller.FillView(holder, null, data.Date, this);
                else
                    viewFiller.FillView(holder, data.Info, data.Date, this);
            }
            else if (!(holder is LoadingViewHolder))
            {
                // Blank rows are filled as headers with year Int32.MinValue, the KeyDate marker
                // for a row without a date.
                viewHeaderFiller.FillView(holder, null, new KeyDate(Int32.MinValue, 1), this);
            }

            // Binding the very last row, normally a blank row, is the signal that the user reached
            // the end.
            if (position == ItemCount - 1)
                CheckNeedLoading();
        }

        #endregion
    }

    /// <summary>Строка "загрузка..." в списках</summary>
    class LoadingViewHolder : RecyclerView.ViewHolder
    {
        public LoadingViewHolder(View view) : base(view) { }
    }
}
