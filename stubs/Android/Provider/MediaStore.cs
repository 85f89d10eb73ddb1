// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Provider.
namespace Android.Provider
{
	public sealed class MediaStore : Java.Lang.Object
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		public const string ExtraOutput = "output";

		public static class MediaColumns
		{
			public const string Data = "_data";
		}

		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
			}
		}
	}
}
