/*
 * Plain holder for one displayed field: a caption and text set at construction, plus an optional
 * tag and icon.
 */
using Android.Graphics.Drawables;

namespace FenreLio.Droid
{
    class FieldInfoItem
    {
        public string Caption;
        public string Text;
        public object Tag;
        public Drawable Icon;
        public FieldInfoItem( string caption,string text)
        {
            Caption = caption;
            Text = text;
        }
    }
}
