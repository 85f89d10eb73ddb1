// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.App
// (Application, Activity, the manifest attributes). AndroidStandIn.Host drives the lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidStandIn;

namespace Android.App
{
	public class Application : Context
	{
		public static Context Context { get; internal set; }
		protected Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
		public virtual void OnCreate() { }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1,
	}

	public class Activity : Context
	{
		internal enum State { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }
		internal State LifeState;
		internal Activity ResultTo;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		/// <summary>Результаты дочерних activity: отдаются в OnActivityResult перед OnResume</summary>
		internal readonly List<Action> PendingResults = new List<Action>();
		internal AndroidStandIn.Menu OptionsMenu;
		/// <summary>Состояние для OnCreate/OnRestoreInstanceState нового экземпляра (Host.Recreate); OutState - сохранённое при остановке</summary>
		internal Bundle SavedState, OutState;
		bool _MenuPosted;
		Window _Window;
		public Activity() { }
		public Intent Intent { get; set; }
		public bool IsFinishing { get; internal set; }
		public Window Window => this._Window ??= new Window(this);
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public View CurrentFocus => this.Window.DecorView.FindFocus();
		/// <summary>
		/// These lifecycle callbacks are empty in this stub, and nothing checks that an override
		/// calls the base method. Android throws SuperNotCalledException when an override of, for
		/// example, OnCreate, OnResume or OnDestroy skips the base call.
		/// </summary>
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
		public virtual void OnConfigurationChanged(Configuration newConfig) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

		/// <summary>Назад: по умолчанию закрыть activity</summary>
		public virtual void OnBackPressed() => this.Finish();
		public void SetContentView(int layoutResID) => this.Window.SetContentView(layoutResID);

		/// <summary>Заголовок: панели действий, если есть, иначе Label из [Activity]</summary>
		public string Title
		{
			get { return this.ActionBarTitle ?? this._Title ?? this.Label; }
			set
			{
				this._Title = value;
				this.ActionBarTitle = value;
			}
		}

		string _Title;
		internal virtual string ActionBarTitle { get => null; set { } }

		/// <summary>Label из [Activity]; "@string/x" - строка ресурса</summary>
		internal string Label
		{
			get
			{
				var label = (Attribute.GetCustomAttribute(this.GetType(), typeof(ActivityAttribute)) as ActivityAttribute)?.Label;
				return label != null && label.StartsWith("@string/") ? this.GetString(ResourceTable.IdOf("string", label.Substring(8))) : label;
			}
		}

		public View FindViewById(int id) => this.Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)this.FindViewById(id);
		public void Finish() => Host.Finish(this);

		public void SetResult(Result resultCode, Intent data)
		{
			this.ResultCode = resultCode;
			this.ResultData = data == null ? null : new Intent(data);
		}

		public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);
		public void StartActivityForResult(Type activityType, int requestCode) => this.StartActivityForResult(new Intent(this, activityType), requestCode);
		/// <summary>Прогресс в заголовке окна (устаревший API): только значение</summary>
		public void SetProgress(int progress) => this.Progress = progress;
		internal int Progress { get; private set; }
		public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, permissions, requestCode);

		/// <summary>Меню пересоздаётся следующим сообщением цикла</summary>
		public void InvalidateOptionsMenu()
		{
			if (this._MenuPosted)
				return;
			this._MenuPosted = true;
			UiLoop.Main.Post(this.CreateOptionsMenu);
		}

		void CreateOptionsMenu()
		{
			this._MenuPosted = false;
			if (this.LifeState == State.Destroyed)
				return;
			var menu = new AndroidStandIn.Menu(this);
			bool show = this.OnCreateOptionsMenu(menu);
			show |= this.CreateFragmentsMenu(menu);
			this.OptionsMenu = show ? menu : null;
		}

		internal virtual bool CreateFragmentsMenu(IMenu menu) => false;
		internal virtual bool FragmentsItemSelected(IMenuItem item) => false;

		/// <summary>Пункт меню: сначала activity, потом фрагменты</summary>
		internal bool PerformOptionsItemSelected(IMenuItem item) => this.OnOptionsItemSelected(item) || this.FragmentsItemSelected(item);

		/// <summary>Кнопка "вверх"/"гамбургер" на панели (AppCompatActivity)</summary>
		internal virtual bool PerformHome() => false;

		internal void PerformCreate()
		{
			this.LifeState = State.Created;
			this.OnCreate(this.SavedState);
		}

		internal void PerformStart()
		{
			if (this.LifeState == State.Stopped)
				this.OnRestart();
			this.LifeState = State.Started;
			this.OnStart();
			if (this.SavedState != null)
				this.OnRestoreInstanceState(this.SavedState);
			this.SavedState = null;
		}

		internal void PerformResume()
		{
			foreach (var result in this.PendingResults.ToArray())
				result();
			this.PendingResults.Clear();
			this.LifeState = State.Resumed;
			this.OnResume();
			this.PostResume();
			if (this.OptionsMenu == null)
				this.InvalidateOptionsMenu();
		}

		internal virtual void PostResume() { }

		internal void PerformPause()
		{
			this.LifeState = State.Paused;
			this.OnPause();
		}

		internal void PerformStop(bool saveState)
		{
			if (saveState)
				this.OnSaveInstanceState(this.OutState = new Bundle());
			this.LifeState = State.Stopped;
			this.OnStop();
		}

		internal void PerformDestroy()
		{
			this.LifeState = State.Destroyed;
			this.OnDestroy();
			this._Window?.Detach();
		}

		internal void DeliverResult(int requestCode, Result resultCode, Intent data) => this.OnActivityResult(requestCode, resultCode, data);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool NoHistory { get; set; }
		public string Name { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Logo { get; set; }
		public string Icon { get; set; }
		public string Name { get; set; }
		public bool Debuggable { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public string Permission { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { this.Actions = actions; }
		public string[] Actions { get; }
	}
}
