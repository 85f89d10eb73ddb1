// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Support.V4.Content.Res.
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content.Res
{
	public class ResourcesCompat : Java.Lang.Object
	{
		public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme) => res.GetDrawable(id);
	}
}
