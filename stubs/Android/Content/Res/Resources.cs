// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Content.Res
// (Resources reads through AndroidStandIn.ResourceTable; TypedArray is in TypedArray.cs).
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using AndroidStandIn;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		Resources() { }

		public sealed class Theme : Java.Lang.Object
		{
			Theme() { }
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string name) : base(name) { }
		}

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();

		/// <summary>Строки; две строки платформы (ОК/Отмена) - как на русском телефоне</summary>
		public string GetString(int id)
		{
			switch (id)
			{
				case Android.Resource.String.Ok: return "ОК";
				case Android.Resource.String.Cancel: return "Отмена";
				default: return ResourceTable.GetString(id);
			}
		}

		public Color GetColor(int id) => new Color(ResourceTable.GetColor(id));

		public Drawable GetDrawable(int id)
		{
			if (ResourceTable.NameOf(id) == null)
				throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return new ResourceDrawable(id);
		}

		/// <summary>name, или "pkg:type/name" целиком (тогда defType/defPackage не нужны)</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			int colon = name.IndexOf(':'), slash = name.IndexOf('/');
			if (colon >= 0 && slash > colon)
			{
				defPackage = name.Substring(0, colon);
				defType = name.Substring(colon + 1, slash - colon - 1);
				name = name.Substring(slash + 1);
			}
			return ResourceTable.IdOf(defType, defPackage == "android" ? "android:" + name : name);
		}
	}

	[Flags]
	public enum ScreenLayout
	{
		SizeNormal = 2,
		SizeLarge = 3,
		SizeMask = 15,
	}

	public class Configuration : Java.Lang.Object
	{
		/// <summary>Телефон: обычный размер экрана</summary>
		public ScreenLayout ScreenLayout { get; } = ScreenLayout.SizeNormal;
	}

	/// <summary>Папка Assets приложения (рядом с Resources)</summary>
	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		AssetManager() { }

		internal string Root => System.IO.Path.Combine(Host.ResourcesDir ?? "", "..", "Assets");
	}
}
