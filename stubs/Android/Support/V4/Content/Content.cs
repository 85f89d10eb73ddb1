// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Support.V4.Content.
using Android.Content;
using Android.Content.PM;
using AndroidStandIn;

namespace Android.Support.V4.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		/// <summary>Разрешение даётся только через RequestPermissions (ответ - Host.AllowPermissions)</summary>
		public static Permission CheckSelfPermission(Context context, string permission) => Host.CheckPermission(permission);
	}

	public class FileProvider : Java.Lang.Object
	{
		/// <summary>content://authority/root/&lt;абсолютный путь&gt; (как root-path в file_paths)</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.Parse("content://" + authority + "/root" + file.AbsolutePath);
	}
}
