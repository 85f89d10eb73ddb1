// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Net.
using Android.OS;

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, IParcelable
	{
		public static Uri Parse(string uriString) => new StringUri(uriString);
		public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

		/// <summary>"content", "file", "tel", "http"...</summary>
		public string Scheme
		{
			get
			{
				var s = this.ToString();
				int colon = s.IndexOf(':');
				return colon > 0 ? s.Substring(0, colon) : null;
			}
		}

		/// <summary>Путь после "scheme://authority" (для "tel:..." - null)</summary>
		public string Path
		{
			get
			{
				var s = this.ToString();
				int start = s.IndexOf("://");
				if (start < 0)
					return null;
				int slash = s.IndexOf('/', start + 3);
				return slash < 0 ? "" : System.Uri.UnescapeDataString(s.Substring(slash).Split('?', '#')[0]);
			}
		}
	}

	internal sealed class StringUri : Uri
	{
		readonly string _Text;
		public StringUri(string text) { this._Text = text; }
		public override string ToString() => this._Text;
	}
}
