/*
 * Binds a list of dictionaries to rows of a list view. Each row is inflated from one layout, and
 * every string value whose key appears in the from array is written into the TextView whose id
 * sits at the same index in the to array. GetView clears all mapped TextViews before filling them,
 * and GetResource translates a key to its view id.
 */
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FenreLio.RequestAdapter;

namespace FenreLio.Droid
{
    /// <summary>
    /// Список словарей: строковые значения выводятся в TextView, id которых сопоставлены ключам
    /// </summary>
    public class CustomSimpleAdapter : BaseAdapter<IDictionary<string, object>>
    {
        IList<IDictionary<string, object>> data;
        Activity activity;
        int resource;
        /// <summary>
        /// Parallel arrays: from[i] is a dictionary key and to[i] is the TextView id it fills, and
        /// GetResource relies on them lining up index by index.
        /// </summary>
        string[] from;
        int[] to;

        public CustomSimpleAdapter(Activity activity, IList<IDictionary<string, object>> data, int resource, string[] from, int[] to)
        {
            this.activity = activity;
            this.data = data;
            this.resource = resource;
            this.from = from;
            this.to = to;
        }
        #region override

        public override long GetItemId(int position)
        {
            return position;
        }

        public override IDictionary<string, object> this[int position]
        {
            get { return data[position]; }
        }

        public override int Count
        {
            get
            {
                return data.Count;
            }
        }
        #endregion
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = activity.LayoutInflater.Inflate(resource, null);
            }

            // A recycled convertView still shows the previous row's text; clearing first means
            // keys absent from this row, or holding non-string values, leave their fields empty.
            foreach (int res in to)
            {
                var tv = view.FindViewById<TextView>(res);
                if (tv != null)
                    tv.Text = "";
            }

            foreach (var pair in data[position])
            {
                int res = GetResource(pair.Key);
                if (pair.Value is string)
                {
                    var tv = view.FindViewById<TextView>(res);
                    if (tv != null)
                        tv.Text = (string)pair.Value;
                }
            }
            return view;
        }

        /// <summary>
        /// Returns -1 when the key is not in from, e.g. from = {"name"} and key "count" gives -1;
        /// FindViewById then finds no view for it and GetView's null check skips it.
        /// </summary>
        int GetResource(string name)
        {
            for (int i = 0; i < from.Length; i++)
            {
                if (from[i] == name)
                    return to[i];
            }
            return -1;
        }
    }
}
