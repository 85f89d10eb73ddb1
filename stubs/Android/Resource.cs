// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): namespace Android
// (the framework's R: Android.Resource ids with their real values, and Manifest.Permission).
namespace Android
{
	public sealed class Resource
	{
		public static class Id
		{
			public const int Content = 16908290;
			public const int Home = 16908332;
		}

		public static class Attribute
		{
			public const int StateEnabled = 16842910;
			public const int StateChecked = 16842912;
			public const int StatePressed = 16842919;
		}

		public static class Layout
		{
			public const int SimpleSpinnerDropDownItem = 17367049;
			public const int SimpleListItemSingleChoice = 17367055;
			public const int SimpleSelectableListItem = 17367061;
		}

		public static class String
		{
			public const int Cancel = 17039360;
			public const int Ok = 17039370;
		}

		public static class Drawable
		{
			public const int StatNotifyMissedCall = 17301631;
		}
	}

	public sealed class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
		}
	}
}
