/*
 * Base for list adapters fed by an IRequestAdapter. GetLoadingTask starts the request, and when
 * the request reports OnRefresh the subclass's FillResults rebuilds the full item list. Rows come
 * only from a second, filtered list, which the nested Filter builds by case-insensitive substring
 * match and swaps in, so nothing appears until a filter has run. The full list is locked both
 * while it is refilled and while it is filtered, since Android runs filtering on a worker thread.
 */
using FenreLio.RequestAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Log = System.Diagnostics.Debug;


namespace FenreLio.Droid
{
    /// <summary>
    ///  Абстракный класс для загрузки ресурсовы в адаптеры(в основании RequestAdapter)   
    /// </summary>
    /// <typeparam name="R">тип RequestAdapter</typeparam>
    /// <typeparam name="E">тип елементов, которые игрегируют IFilterableItem</typeparam>
    public abstract class LoadingRequestAdapter<R, E> : BaseAdapter<E>, IFilterable, ILoadingAdapter
        where R : IRequestAdapter where E: IFilterableItem
    {
      
        public LoadingRequestAdapter(Activity activity, R request)
        {
            Activity = activity;
            RequestAdapter = request;
            RequestAdapter.OnRefresh += Request_OnRefresh;
            filterItem = new FilterItem(this);
        }

        void Request_OnRefresh(IRequestAdapter ra)
        {
            // Under the lock a filtering pass sees either the old or the new contents, never a
            // half-filled list; the visible rows change only on the next filter run.
            lock (list)
            {
                list.Clear();
                FillResults(list, RequestAdapter);
            }
        }

        protected Activity Activity { private set; get; }
        public R RequestAdapter { private set; get; }
        #region CustomAdapter

        List<E> list = new List<E>();
        List<E> listFiltered = new List<E>();
        #endregion
        #region override

        public override E this[int position]
        {
            get
            {
                return listFiltered[position];
            }
        }
        public override int Count
        {
            get
            {
                return listFiltered.Count;
            }
        }

        public Filter Filter
        {
            get
            {
                return filterItem;
            }
        }
        #endregion

        public override long GetItemId(int position)
        {
            return position;
        }

        #region ILoadingAdapter

        public virtual Task GetLoadingTask(string filter)
        {
            // The filter argument is not used, and the request is refreshed with null.
            return RequestAdapter.Refresh(null);
        }
        public virtual void CancelLoadingTask()
        {
            RequestAdapter.Cancel();
        }
        #endregion

        /// <summary>
        /// для переопределения файльтра
        /// </summary>
        /// <param name="list"></param>
        protected abstract void FillResults(List<E> list, R adapter);

        /// <summary>
        /// Out-of-range indexes give null instead of throwing, unlike the indexer.
        /// </summary>
        public object GetItemByIdx(int index)
        {
            if (index >= 0 && index < listFiltered.Count)
                return listFiltered[index];
            return null;
        }

        #region Filter

        LoadingRequestAdapter<R, E>.FilterItem filterItem;

        private class FilterItem : Filter
        {
            LoadingRequestAdapter<R, E> parent;
            public FilterItem(LoadingRequestAdapter<R, E> parent)
            {
                this.parent = parent;
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                FilterResults returnObj = new FilterResults();
                // A null constraint yields no values, so PublishResults shows an empty list; an
                // empty string instead matches every item.
                if (constraint == null)
                {
                    returnObj.Count = 0;
                    return returnObj;
                }

                // Both sides are lowercased, so "Ab" matches an item whose string is "Cab".
                String filterString = constraint.ToString().ToLower();
                var filtered = new List<E>();

                lock (parent.list)
                {
                    foreach (var item in parent.list)
                    {
                        if (item.GetFilterableString().ToLower().Contains(filterString))
                            filtered.Add(item);
                    }
                }

                returnObj.Count = filtered.Count;
                // The managed list is wrapped so it can travel in the Java-side
                // FilterResults.Values.
                returnObj.Values = new JavaObjectWrapper<List<E>>(filtered);
                return returnObj;
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                if (results.Values != null)
                {
                    // The reference is replaced rather than mutated, on the UI thread where
                    // Android publishes results, and a redraw follows.
                    parent.listFiltered = ((JavaObjectWrapper<List<E>>)results.Values).Obj;
                }
                else
                {
                    parent.listFiltered = new List<E>();
                }
                parent.NotifyDataSetChanged();
            }
        }
        #endregion
    }
}
