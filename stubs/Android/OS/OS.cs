// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.OS.
using System.Collections.Generic;
using Android.Runtime;
using Android.Util;

namespace Android.OS
{
	public interface IParcelable : IJavaObject { }
	public interface IBinder : IJavaObject { }

	public class Binder : Java.Lang.Object, IBinder
	{
		public Binder() { }
	}

	public sealed class Looper : Java.Lang.Object
	{
		Looper() { }

		/// <summary>Цикл UI-потока (AndroidStandIn.UiLoop.Main)</summary>
		public static Looper MainLooper { get; } = new Looper();
	}

	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// The looper argument is ignored; Post always queues on the UI loop and returns true,
		/// where Android returns false if the looper is quitting.
		/// </summary>
		public Handler(Looper looper) { }

		public bool Post(System.Action action)
		{
			AndroidStandIn.UiLoop.Main.Post(action);
			return true;
		}
	}

	/// <summary>Часы UI-цикла (AndroidStandIn.UiLoop.Main.UptimeMillis)</summary>
	public static class SystemClock
	{
		public static long UptimeMillis() => AndroidStandIn.UiLoop.Main.UptimeMillis;
	}

	/// <summary>Именованные значения (extras, сохранённое состояние)</summary>
	public sealed class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> _Map;
		public Bundle() { this._Map = new Dictionary<string, object>(); }
		public Bundle(Bundle b) { this._Map = new Dictionary<string, object>(b._Map); }
		internal void Put(string key, object value) => this._Map[key] = value;
		internal T Get<T>(string key, T defaultValue) => this._Map.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		public void PutInt(string key, int value) => this.Put(key, value);
		public void PutBoolean(string key, bool value) => this.Put(key, value);
		public void PutLong(string key, long value) => this.Put(key, value);
		public void PutIntArray(string key, int[] value) => this.Put(key, value);
		public void PutString(string key, string value) => this.Put(key, value);
		public void PutFloatArray(string key, float[] value) => this.Put(key, value);
		public float[] GetFloatArray(string key) => this.Get<float[]>(key, null);
		public string GetString(string key) => this.Get<string>(key, null);
		public int GetInt(string key) => this.Get(key, 0);
		public bool GetBoolean(string key) => this.Get(key, false);
		public long GetLong(string key) => this.Get(key, 0L);
		public int[] GetIntArray(string key) => this.Get<int[]>(key, null);
		public IParcelable GetParcelable(string key) => this.Get<IParcelable>(key, null);
	}

	public enum BuildVersionCodes
	{
		JellyBean = 16,
		P = 28,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>Устройство - Android 9 (API 28)</summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}

	public enum ParcelableWriteFlags
	{
		None = 0,
		ReturnValue = 1,
	}

	/// <summary>Посылка: значения читаются в порядке записи</summary>
	public sealed class Parcel : Java.Lang.Object
	{
		readonly Queue<object> _Values = new Queue<object>();
		public void WriteLong(long val) => this._Values.Enqueue(val);
		public void WriteInt(int val) => this._Values.Enqueue(val);
		public void WriteString(string val) => this._Values.Enqueue(val);
		public void WriteSparseArray(SparseArray val) => this._Values.Enqueue(val);
		/// <summary>
		/// Reading past the end throws here, where Android returns zero or null; reading a
		/// different type than was written throws InvalidCastException.
		/// </summary>
		public long ReadLong() => (long)this._Values.Dequeue();
		public int ReadInt() => (int)this._Values.Dequeue();
		public string ReadString() => (string)this._Values.Dequeue();
		public SparseArray ReadSparseArray(Java.Lang.ClassLoader loader) => (SparseArray)this._Values.Dequeue();
	}

	public interface IParcelableClassLoaderCreator : IJavaObject
	{
		Java.Lang.Object CreateFromParcel(Parcel source);
		Java.Lang.Object CreateFromParcel(Parcel source, Java.Lang.ClassLoader loader);
		Java.Lang.Object[] NewArray(int size);
	}

	public class Environment : Java.Lang.Object
	{
		public static string DirectoryPictures = "Pictures";
	}
}
