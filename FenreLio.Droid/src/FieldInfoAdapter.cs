/*
 * Backs a ListView with an in-memory list of FieldInfoItem values, each shown as a FieldInfo view
 * with a caption, a text and an icon.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    /// <summary>Адаптер списка строк FieldInfo (заголовок, текст, иконка)</summary>
    class FieldInfoAdapter : BaseAdapter<FieldInfoItem>
    {
        Activity activity;
        int resItem;
        List<FieldInfoItem> listData = new List<FieldInfoItem>();

        /// <param name="resItem">разметка строки, корень - FieldInfo</param>
        public FieldInfoAdapter(Activity activity, int resItem)
        {
            this.activity = activity;
            this.resItem = resItem;
        }

        /// <summary>
        /// Does not notify the list, so items must be added before the adapter is assigned, or the
        /// view must be refreshed some other way.
        /// </summary>
        public void Add(FieldInfoItem item)
        {
            listData.Add(item);
        }

        public override FieldInfoItem this[int position]
        {
            get { return listData[position]; }
        }

        public override int Count
        {
            get { return listData.Count; }
        }

        public override long GetItemId(int position)
        {
            // Positions double as ids, so ids are not stable across changes to the list.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused only if it is a FieldInfo. The inflated layout's root must
            // also be a FieldInfo, or the cast throws.
            var field = convertView as FieldInfo;
            if (field == null)
            {
                field = (FieldInfo)activity.LayoutInflater.Inflate(resItem, parent, false);
                // нажатие обрабатывает ListView (ItemClick)
                field.ClickableContainer = false;
            }

            var item = listData[position];
            field.Caption = item.Caption;
            field.Text = item.Text;
            field.Img = item.Icon;
            return field;
        }
    }
}
