// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Util.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Util
{
	/// <summary>Атрибуты элемента разметки (реализация - в AndroidStandIn.Inflation)</summary>
	public interface IAttributeSet : IJavaObject { }

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2,
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip: return value * metrics.Density;
				case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
				default: return value;
			}
		}
	}

	/// <summary>Экран устройства: 1080x1920 px, плотность 3 (480 dpi)</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; } = AndroidStandIn.WindowManager.Density;
		/// <summary>
		/// Always equals Density, as if the font scale were 1. On a device it is Density times the
		/// user's font scale.
		/// </summary>
		public float ScaledDensity { get; } = AndroidStandIn.WindowManager.Density;
		public int DensityDpi { get; } = (int)(160 * AndroidStandIn.WindowManager.Density);
		public int WidthPixels { get; } = AndroidStandIn.WindowManager.Width;
		public int HeightPixels { get; } = AndroidStandIn.WindowManager.Height;
	}

	public class SparseArray : Java.Lang.Object
	{
		readonly Dictionary<int, Java.Lang.Object> _Map = new Dictionary<int, Java.Lang.Object>();
		public SparseArray() { }
		public void Put(int key, Java.Lang.Object value) => this._Map[key] = value;
		public Java.Lang.Object Get(int key) => this._Map.TryGetValue(key, out var v) ? v : null;
	}

	/// <summary>logcat: строки "E/tag: msg" в stderr</summary>
	public static class Log
	{
		static int Write(char level, string tag, string msg)
		{
			Console.Error.WriteLine(level + "/" + tag + ": " + msg);
			return msg?.Length ?? 0;
		}

		public static int Error(string tag, string msg) => Write('E', tag, msg);
		public static int Warn(string tag, string msg) => Write('W', tag, msg);
		public static int Debug(string tag, string msg) => Write('D', tag, msg);
		public static int Info(string tag, string msg) => Write('I', tag, msg);
	}
}
