// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Content
// (Context, Intent, receivers, dialog interfaces). Starting activities and services goes to AndroidStandIn.Host.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string LayoutInflaterService = "layout_inflater";
		public const string WindowService = "window";
		public const string InputMethodService = "input_method";
		public const string NotificationService = "notification";
		public const string JobSchedulerService = "jobscheduler";
		protected Context() { }
		protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case LayoutInflaterService: return LayoutInflater.From(this);
				case WindowService: return Host.WindowManager;
				case InputMethodService: return Host.InputMethodManager;
				case NotificationService: return Host.NotificationManager;
				case JobSchedulerService: return Host.JobScheduler;
				// Names other than these five give null in this stub. Android also returns
				// managers for many other services, such as connectivity, alarm or clipboard.
				default: return null;
			}
		}

		public Resources Resources => Resources.Instance;
		public Context ApplicationContext => Android.App.Application.Context;
		public string PackageName => Host.PackageName;
		public PackageManager PackageManager => PackageManager.Instance;
		public ContentResolver ContentResolver => ContentResolver.Instance;
		public AssetManager Assets => AssetManager.Instance;
		public string GetString(int resId) => this.Resources.GetString(resId);
		public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
		public void StartActivity(Type type) => this.StartActivity(new Intent(this, type));
		public ComponentName StartService(Intent service) => Host.StartService(service);
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => Inflation.ObtainStyledAttributes(this, set, attrs);
		/// <summary>
		/// The default style attribute and default style resource are ignored in this stub. Android
		/// applies them when an attribute is not set in the XML.
		/// </summary>
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => Inflation.ObtainStyledAttributes(this, set, attrs);

		/// <summary>Внешняя папка приложения: $HOME/external/&lt;type&gt;</summary>
		public Java.IO.File GetExternalFilesDir(string type)
		{
			var dir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "external", type ?? "");
			System.IO.Directory.CreateDirectory(dir);
			return new Java.IO.File(dir);
		}
	}

	[Flags]
	public enum ActivityFlags
	{
		ClearTop = 0x04000000,
		NewTask = 0x10000000,
	}

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		Bundle _Extras;
		public Intent(Context packageContext, Type type) { this.ComponentType = type; }
		public Intent() { }
		public Intent(string action) { this.Action = action; }

		public Intent(string action, Android.Net.Uri uri)
		{
			this.Action = action;
			this.Data = uri;
		}

		/// <summary>Копия (Host копирует intent при старте: приложение может сразу сделать Dispose)</summary>
		public Intent(Intent o)
		{
			this.ComponentType = o.ComponentType;
			this.Action = o.Action;
			this.Data = o.Data;
			this.Flags = o.Flags;
			this.Type = o.Type;
			this._Extras = o._Extras == null ? null : new Bundle(o._Extras);
		}

		/// <summary>Класс получателя (Activity/Service), или null для чужих приложений</summary>
		internal Type ComponentType { get; }
		public string Action { get; }
		public Android.Net.Uri Data { get; private set; }
		public ActivityFlags Flags { get; private set; }
		public string Type { get; private set; }
		public Bundle Extras => this._Extras == null ? null : new Bundle(this._Extras);

		Intent Put(string name, object value)
		{
			(this._Extras ??= new Bundle()).Put(name, value);
			return this;
		}

		public Intent PutExtra(string name, string value) => this.Put(name, value);
		public Intent PutExtra(string name, int value) => this.Put(name, value);
		public Intent PutExtra(string name, float value) => this.Put(name, value);
		public Intent PutExtra(string name, double value) => this.Put(name, value);
		public Intent PutExtra(string name, bool value) => this.Put(name, value);
		public Intent PutExtra(string name, IParcelable value) => this.Put(name, value);
		public string GetStringExtra(string name) => this._Extras?.Get<string>(name, null);
		public bool GetBooleanExtra(string name, bool defaultValue) => this._Extras == null ? defaultValue : this._Extras.Get(name, defaultValue);
		public int GetIntExtra(string name, int defaultValue) => this._Extras == null ? defaultValue : this._Extras.Get(name, defaultValue);
		public float GetFloatExtra(string name, float defaultValue) => this._Extras == null ? defaultValue : this._Extras.Get(name, defaultValue);
		public Intent SetData(Android.Net.Uri data) { this.Data = data; return this; }
		public Intent SetType(string type) { this.Type = type; return this; }
		public Intent AddFlags(ActivityFlags flags) { this.Flags |= flags; return this; }

		/// <summary>Кто откроет intent: класс приложения или "чужое" приложение по действию (браузер, звонилка, галерея, камера)</summary>
		public ComponentName ResolveActivity(PackageManager pm) =>
			this.ComponentType != null ? new ComponentName(this.ComponentType) : this.Action != null ? new ComponentName(this.Action) : null;

		public override string ToString() =>
			"Intent { " + (this.Action != null ? "act=" + this.Action + " " : "") + (this.Data != null ? "dat=" + this.Data + " " : "") +
			(this.ComponentType != null ? "cmp=" + this.ComponentType.Name + " " : "") + (this._Extras != null ? "(has extras) " : "") + "}";
	}

	public class ComponentName : Java.Lang.Object
	{
		/// <summary>
		/// The package context is ignored and no package name is recorded. Android's ComponentName
		/// keeps the package of pkg along with the class name.
		/// </summary>
		public ComponentName(Context pkg, Java.Lang.Class cls) { this.Type = cls.Type; }
		internal ComponentName(Type type) { this.Type = type; }
		internal ComponentName(string outsideAction) { this.OutsideAction = outsideAction; }
		internal Type Type { get; }
		internal string OutsideAction { get; }
	}

	/// <summary>Поставщики данных телефона: галерея (MediaStore) - файлы, добавленные Host.AddGalleryImage</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();

		ContentResolver() { }

		/// <summary>
		/// Selection, its arguments and the sort order are ignored. The stub answers only gallery
		/// URIs known to Host, with one row in which only the MediaColumns.Data column is filled.
		/// Android passes the query to the content provider behind the URI.
		/// </summary>
		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var path = Host.GalleryFile(uri);
			if (path == null)
				return null;
			var columns = projection ?? new[] { Android.Provider.MediaStore.MediaColumns.Data };
			return new Android.Database.RowCursor(columns, Array.ConvertAll(columns, c => c == Android.Provider.MediaStore.MediaColumns.Data ? path : null));
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute { }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { this.Which = which; }
		public int Which { get; }
	}

	public interface IDialogInterface : IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public interface IDialogInterfaceOnClickListener : IJavaObject
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}
}
