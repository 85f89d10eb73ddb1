// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): TypedArray, the
// values of a layout element's attributes picked by a styleable (Context.ObtainStyledAttributes).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidStandIn;

namespace Android.Content.Res
{
	public class TypedArray : Java.Lang.Object
	{
		readonly Context context;
		readonly string[] raw;
		readonly string[] names;
		readonly List<int> present = new List<int>();

		internal TypedArray(Context context, XmlAttributes set, int[] attrs)
		{
			this.context = context;
			this.names = ResourceTable.StyleableNames(attrs) ?? new string[attrs.Length];
			this.raw = new string[attrs.Length];
			for (int i = 0; i < attrs.Length; i++)
			{
				var n = this.names[i];
				if (set == null || n == null)
					continue;
				this.raw[i] = n.StartsWith("android:") ? set.Get(n.Substring(8)) : set.Get(n, false);
				// A value starting with ? counts as absent here, so getters give their default,
				// while Android resolves such references through the current theme.
				if (this.raw[i] != null && !this.raw[i].StartsWith("?"))
					this.present.Add(i);
				else
					this.raw[i] = null;
			}
		}

		public int IndexCount => this.present.Count;
		public int GetIndex(int at) => this.present[at];
		string Raw(int index) => index >= 0 && index < this.raw.Length ? this.raw[index] : null;
		public string GetString(int index) => ResourceTable.ResolveString(Raw(index));
		public int GetInt(int index, int defValue) => Raw(index) == null ? defValue : ResourceTable.ResolveInt(Raw(index), this.names[index]);
		public int GetInteger(int index, int defValue) => GetInt(index, defValue);
		public float GetFloat(int index, float defValue) => Raw(index) == null ? defValue : ResourceTable.ResolveFloat(Raw(index));
		public bool GetBoolean(int index, bool defValue) => Raw(index) == null ? defValue : ResourceTable.ResolveBool(Raw(index));
		public float GetDimension(int index, float defValue) => Raw(index) == null ? defValue : ResourceTable.ResolveDimension(Raw(index));

		public int GetLayoutDimension(int index, int defValue)
		{
			switch (Raw(index))
			{
				case null: return defValue;
				case "match_parent": case "fill_parent": return -1;
				case "wrap_content": return -2;
				default: return (int)ResourceTable.ResolveDimension(Raw(index));
			}
		}

		public Color GetColor(int index, int defValue) => new Color(Raw(index) == null ? defValue : ResourceTable.ResolveColor(Raw(index)));

		public int GetResourceId(int index, int defValue)
		{
			var id = ResourceTable.ResolveId(Raw(index));
			return id == 0 ? defValue : id;
		}

		public Drawable GetDrawable(int index)
		{
			var id = ResourceTable.ResolveId(Raw(index));
			return id == 0 ? null : this.context.Resources.GetDrawable(id);
		}

		/// <summary>Gives the array back; this stand-in holds no pooled native memory, so there is nothing to release.</summary>
		public void Recycle() { }
	}
}
