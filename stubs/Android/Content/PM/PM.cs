// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Content.PM.
using System;
using AndroidStandIn;

namespace Android.Content.PM
{
	[Flags]
	public enum PackageInfoFlags
	{
	}

	public enum Permission
	{
		Granted = 0,
		Denied = -1,
	}

	[Flags]
	public enum ConfigChanges
	{
		Keyboard = 0x10,
		KeyboardHidden = 0x20,
	}

	public class PackageInfo : Java.Lang.Object
	{
		internal PackageInfo() { }
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}

	/// <summary>Знает только само приложение (пакет и версия - из AndroidManifest.xml)</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		PackageManager() { }

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// Only the app's own package is known and the flags are ignored, while Android answers
			// for every installed package.
			if (packageName != Host.PackageName)
				throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = Host.PackageName, VersionName = Host.VersionName, VersionCode = Host.VersionCode };
		}
	}
}
