// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the host, i.e. what
// Android's system server does for the app - starts it, keeps the activity back stack and drives the lifecycle,
// keeps dialogs, toasts, snackbars, notifications, services, jobs and the intents sent to other apps.
//
// API for the device and the tests (all calls may come from any thread; they run on UiLoop.Main):
//   Start(Type applicationType, string resourcesDir)  load resources, create the [Application] through its
//       (IntPtr, JniHandleOwnership) ctor (Application.Context is set before it runs), OnCreate, start the
//       MainLauncher activity, then UiLoop.Main.RunUntilIdle. Package/version come from ../Properties/AndroidManifest.xml.
//   Launch()                      the launcher icon: starts the MainLauncher activity again (after the app was left)
//   CurrentActivity, Activities (back stack, bottom first); OptionsMenu (the current activity's options menu)
//   Back()                        dialog (if cancelable) first, then a pending outside activity, then OnBackPressed
//   PerformMenuItem(int id)       options menu item (activity, then its fragments); Android.Resource.Id.Home = the
//                                 toolbar's up/drawer button. False if there is no such item (or no up button);
//                                 true once dispatched, whatever the handlers return.
//   Dialogs, CurrentDialog        shown dialogs (topmost last); tap their buttons through Dialog.Window.DecorView
//   Toasts, Snackbars             every toast text and snackbar shown, in order
//   OutsideIntents                intents for other apps (browser, dialer, gallery, camera), in order
//   SetOutsideResult(Result, Intent)  answer the outside activity started for a result (camera, gallery);
//                                 until then the caller is stopped; Back() answers Canceled
//   AddGalleryImage(string path)  put a picture into the phone's gallery; its content:// Uri is what the
//                                 gallery answers to ACTION_PICK (SetOutsideResult(Ok, new Intent().SetData(uri)))
//   AllowPermissions              the user's answer to permission requests (default true)
//   Notifications, TapNotification(int n)  posted notifications; tapping sends its PendingIntent
//   SendBoot()                    BOOT_COMPLETED to the app's receivers; RunJobs() starts every scheduled job
//                                 that is not running (periodic jobs stay scheduled)
// Activity transitions (start, finish) are posted to the loop like on Android: run UiLoop.Main.RunUntilIdle after
// a command to see their effect. An exception thrown on the UI thread is rethrown by RunUntilIdle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;

namespace AndroidStandIn
{
	public static class Host
	{
		static Assembly _App;
		static readonly List<Activity> _Activities = new List<Activity>();
		static readonly List<Dialog> _Dialogs = new List<Dialog>();
		static readonly List<Service> _Services = new List<Service>();
		static readonly Dictionary<int, JobService> _RunningJobs = new Dictionary<int, JobService>();
		static readonly HashSet<string> _Granted = new HashSet<string>();
		static readonly Dictionary<string, string> _Gallery = new Dictionary<string, string>();
		static Activity _OutsideCaller;
		static int _OutsideRequest;
		static int _StartId;
		static Java.Lang.Object _InputMethodManager;
		public static string ResourcesDir { get; private set; }
		public static string PackageName { get; private set; }
		internal static string VersionName { get; private set; }
		internal static int VersionCode { get; private set; }
		public static IReadOnlyList<Activity> Activities => _Activities;
		public static Activity CurrentActivity => _Activities.LastOrDefault();
		public static IMenu OptionsMenu => CurrentActivity?.OptionsMenu;
		public static IReadOnlyList<Dialog> Dialogs => _Dialogs;
		public static Dialog CurrentDialog => _Dialogs.LastOrDefault();
		public static List<string> Toasts { get; } = new List<string>();
		public static List<Android.Support.Design.Widget.Snackbar> Snackbars { get; } = new List<Android.Support.Design.Widget.Snackbar>();
		public static List<Intent> OutsideIntents { get; } = new List<Intent>();
		public static List<Notification> Notifications { get; } = new List<Notification>();
		public static bool AllowPermissions { get; set; } = true;
		internal static NotificationManager NotificationManager { get; } = new NotificationManager();
		internal static JobScheduler JobScheduler { get; } = new JobScheduler();
		internal static Java.Lang.Object WindowManager => AndroidStandIn.WindowManager.Instance;
		internal static Java.Lang.Object InputMethodManager => _InputMethodManager ??= new Android.Views.InputMethods.InputMethodManager();

		public static void Start(Type applicationType, string resourcesDir)
		{
			UiLoop.Main.Invoke(() =>
			{
				_Activities.Clear(); _Dialogs.Clear(); _Services.Clear(); _RunningJobs.Clear(); _Granted.Clear();
				Toasts.Clear(); Snackbars.Clear(); OutsideIntents.Clear(); Notifications.Clear();
				_OutsideCaller = null;
				_App = applicationType.Assembly;
				ResourcesDir = resourcesDir;
				ResourceTable.Load(_App, resourcesDir);
				ReadManifest(applicationType);

				var app = (Application)RuntimeHelpers.GetUninitializedObject(applicationType);
				Application.Context = app;
				try
				{
					applicationType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
						new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null).Invoke(app, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer });
				}
				catch (TargetInvocationException ex)
				{
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
				app.OnCreate();
			});
			Launch();
		}

		/// <summary>The launcher icon: starts the MainLauncher activity of the running app</summary>
		public static void Launch()
		{
			UiLoop.Main.Invoke(() =>
			{
				var main = _App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				StartActivity(Application.Context, new Intent(Application.Context, main), -1);
			});
			UiLoop.Main.RunUntilIdle(TimeSpan.FromSeconds(30));
		}

		static void ReadManifest(Type applicationType)
		{
			var path = Path.Combine(ResourcesDir, "..", "Properties", "AndroidManifest.xml");
			var manifest = File.Exists(path) ? XDocument.Load(path).Root : null;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var appName = applicationType.GetCustomAttribute<ApplicationAttribute>()?.Name;
			var version = _App.GetName().Version;
			PackageName = (string)manifest?.Attribute("package") ?? (appName != null ? appName.Substring(0, appName.LastIndexOf('.')) : applicationType.Namespace);
			VersionName = (string)manifest?.Attribute(android + "versionName") ?? version.Major + "." + version.Minor;
			VersionCode = (int?)manifest?.Attribute(android + "versionCode") ?? version.Major;
		}

		/// <summary>Activity приложения - следующим сообщением цикла; чужое приложение - записать intent</summary>
		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			var copy = new Intent(intent);
			if (copy.ComponentType == null)
			{
				if (copy.Action == null)
					throw new ActivityNotFoundException("No Activity found to handle " + copy);
				OutsideIntents.Add(copy);
				if (requestCode >= 0 && from is Activity caller)
					UiLoop.Main.Post(() =>
					{
						_OutsideCaller = caller;
						_OutsideRequest = requestCode;
						caller.PerformPause();
						caller.PerformStop(true);
					});
				return;
			}
			UiLoop.Main.Post(() => Launch(copy, from as Activity, requestCode));
		}

		/// <summary>Порядок Android: prev.OnPause, new OnCreate/OnStart/OnResume, prev.OnStop (+OnDestroy если закрывается)</summary>
		static void Launch(Intent intent, Activity caller, int requestCode)
		{
			var prev = CurrentActivity;
			var cleared = new List<Activity>();
			if ((intent.Flags & ActivityFlags.ClearTop) != 0)
			{
				int i = _Activities.FindLastIndex(x => x.GetType() == intent.ComponentType);
				if (i >= 0)
					cleared.AddRange(_Activities.Skip(i).Reverse());
			}
			foreach (var c in cleared)
				c.IsFinishing = true;
			if (prev != null && prev.LifeState == Activity.State.Resumed)
				prev.PerformPause();
			foreach (var c in cleared.Where(c => c != prev))
				Destroy(c);

			var a = (Activity)Activator.CreateInstance(intent.ComponentType);
			a.Intent = intent;
			if (requestCode >= 0)
			{
				a.ResultTo = caller;
				a.RequestCode = requestCode;
			}
			_Activities.Add(a);
			a.PerformCreate();
			if (a.IsFinishing)
			{
				Destroy(a);
				ResumeTop();
				return;
			}
			a.PerformStart();
			a.PerformResume();
			a.Window.Attach();
			if (prev != null && prev.LifeState != Activity.State.Destroyed)
			{
				prev.IsFinishing |= prev.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
				if (prev.IsFinishing)
					Destroy(prev);
				else
					prev.PerformStop(true);
			}
		}

		/// <summary>Поворот экрана: верхняя activity сохраняет состояние, уничтожается, и новый её экземпляр создаётся с ним</summary>
		public static void Recreate() => UiLoop.Main.Invoke(() =>
		{
			var old = CurrentActivity ?? throw new InvalidOperationException("No activity on the screen");
			if (old.LifeState == Activity.State.Resumed)
				old.PerformPause();
			old.PerformStop(true);
			_Dialogs.RemoveAll(d => d.Context == old);
			old.PerformDestroy();
			var a = (Activity)Activator.CreateInstance(old.GetType());
			a.Intent = old.Intent;
			a.ResultTo = old.ResultTo;
			a.RequestCode = old.RequestCode;
			a.SavedState = old.OutState;
			a.PendingResults.AddRange(old.PendingResults);
			_Activities[_Activities.IndexOf(old)] = a;
			a.PerformCreate();
			a.PerformStart();
			a.PerformResume();
			a.Window.Attach();
		});

		internal static void Finish(Activity a)
		{
			if (a.IsFinishing)
				return;
			a.IsFinishing = true;
			if (a.LifeState == Activity.State.Created)
				return;
			UiLoop.Main.Post(() =>
			{
				if (a.LifeState == Activity.State.Destroyed)
					return;
				bool top = a == CurrentActivity;
				if (a.LifeState == Activity.State.Resumed)
					a.PerformPause();
				QueueResult(a);
				_Activities.Remove(a);
				if (top)
					ResumeTop();
				Destroy(a);
			});
		}

		static void QueueResult(Activity a)
		{
			var to = a.ResultTo;
			if (to == null || to.LifeState == Activity.State.Destroyed)
				return;
			a.ResultTo = null;
			int code = a.RequestCode;
			var resultCode = a.ResultCode;
			var data = a.ResultData;
			to.PendingResults.Add(() => to.DeliverResult(code, resultCode, data));
		}

		/// <summary>Закрыть: OnPause/OnStop если нужно, OnDestroy; результат - вызвавшей activity; её диалоги уходят</summary>
		static void Destroy(Activity a)
		{
			QueueResult(a);
			_Activities.Remove(a);
			if (a.LifeState == Activity.State.Resumed)
				a.PerformPause();
			if (a.LifeState == Activity.State.Started || a.LifeState == Activity.State.Paused)
				a.PerformStop(false);
			_Dialogs.RemoveAll(d => d.Context == a);
			a.PerformDestroy();
		}

		/// <summary>Верхняя activity снова на экране: OnRestart/OnStart, отложенные OnActivityResult, OnResume</summary>
		static void ResumeTop()
		{
			var top = CurrentActivity;
			if (top == null || top.LifeState == Activity.State.Resumed)
				return;
			if (top.LifeState == Activity.State.Stopped)
				top.PerformStart();
			top.PerformResume();
		}

		public static void SetOutsideResult(Result resultCode, Intent data) => UiLoop.Main.Invoke(() =>
		{
			var caller = _OutsideCaller ?? throw new InvalidOperationException("No activity waits for an outside result");
			_OutsideCaller = null;
			int code = _OutsideRequest;
			var copy = data == null ? null : new Intent(data);
			caller.PendingResults.Add(() => caller.DeliverResult(code, resultCode, copy));
			ResumeTop();
		});

		public static void Back() => UiLoop.Main.Invoke(() =>
		{
			if (CurrentDialog != null)
				CurrentDialog.OnBack();
			else if (_OutsideCaller != null)
				SetOutsideResult(Result.Canceled, null);
			else
				CurrentActivity?.OnBackPressed();
		});

		public static bool PerformMenuItem(int id) => UiLoop.Main.Invoke(() =>
		{
			var a = CurrentActivity;
			if (a == null)
				return false;
			if (id == Android.Resource.Id.Home)
				return a.PerformHome();
			var item = a.OptionsMenu?.FindItem(id);
			if (item == null)
				return false;
			a.PerformOptionsItemSelected(item);
			return true;
		});

		/// <summary>Положить картинку в галерею телефона: её content:// Uri (ответ галереи на ACTION_PICK)</summary>
		public static Android.Net.Uri AddGalleryImage(string path)
		{
			var uri = Android.Provider.MediaStore.Images.Media.ExternalContentUri + "/" + (_Gallery.Count + 1);
			_Gallery[uri] = path;
			return Android.Net.Uri.Parse(uri);
		}

		public static string GalleryFile(Android.Net.Uri uri) => _Gallery.TryGetValue(uri.ToString(), out var path) ? path : null;
		internal static void DialogShown(Dialog d) => _Dialogs.Add(d);
		internal static void DialogGone(Dialog d) => _Dialogs.Remove(d);

		internal static void RequestPermissions(Activity a, string[] permissions, int requestCode) => UiLoop.Main.Post(() =>
		{
			if (AllowPermissions)
				_Granted.UnionWith(permissions);
			a.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => _Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
		});

		internal static Permission CheckPermission(string permission) => _Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

		internal static ComponentName StartService(Intent service)
		{
			var copy = new Intent(service);
			UiLoop.Main.Post(() =>
			{
				var s = _Services.FirstOrDefault(x => x.GetType() == copy.ComponentType);
				if (s == null)
				{
					s = (Service)Activator.CreateInstance(copy.ComponentType);
					_Services.Add(s);
					s.OnCreate();
				}
				s.OnStartCommand(copy, 0, ++_StartId);
			});
			return new ComponentName(copy.ComponentType);
		}

		public static void SendBoot() => UiLoop.Main.Invoke(() =>
		{
			var intent = new Intent(Intent.ActionBootCompleted);
			foreach (var t in _App.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract &&
				t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionBootCompleted))))
				((BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(Application.Context, intent);
		});

		public static void RunJobs() => UiLoop.Main.Invoke(() =>
		{
			foreach (var job in JobScheduler.AllPendingJobs.ToList())
			{
				if (_RunningJobs.ContainsKey(job.Id))
					continue;
				var service = (JobService)Activator.CreateInstance(job.Service.Type);
				var parameters = new JobParameters(job.Id);
				_RunningJobs[job.Id] = service;
				service.OnCreate();
				if (!service.OnStartJob(parameters))
					JobFinished(parameters, false);
			}
		});

		internal static void JobFinished(JobParameters parameters, bool wantsReschedule)
		{
			if (!_RunningJobs.Remove(parameters.JobId, out var service))
				return;
			if (!wantsReschedule)
				JobScheduler.Finished(parameters.JobId);
			service.OnDestroy();
		}

		public static void TapNotification(int n) => UiLoop.Main.Invoke(() =>
		{
			var notification = Notifications[n];
			if (notification.AutoCancel)
				Notifications.Remove(notification);
			notification.ContentIntent?.Send();
		});
	}
}
