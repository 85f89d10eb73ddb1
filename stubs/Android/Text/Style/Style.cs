// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Text.Style
// (imported by the app; this span makes the namespace exist).
namespace Android.Text.Style
{
	/// <summary>
	/// Only keeps the URL; Android's URLSpan also opens it when clicked.
	/// </summary>
	public class URLSpan : Java.Lang.Object
	{
		public URLSpan(string url) { this.URL = url; }

		public string URL { get; }
	}
}
