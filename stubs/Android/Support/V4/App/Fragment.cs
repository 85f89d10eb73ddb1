// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Support.V4.App
// (fragments and their manager, FragmentActivity, FragmentPagerAdapter, NotificationCompat).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	public class Fragment : Java.Lang.Object
	{
		bool _HasOptionsMenu;
		FragmentManager _ChildFragmentManager;
		internal FragmentManager Manager;
		internal int ContainerId;
		internal ViewGroup Container;
		internal string Tag;
		internal bool Resumed;
		internal bool MenuVisible = true;
		internal bool MenuCreated;
		/// <summary>Состояние, сохранённое перед пересозданием activity (Host.Recreate)</summary>
		internal Bundle SavedState;
		public Fragment() { }
		public FragmentActivity Activity => this.Manager?.Activity;
		public Context Context => this.Activity;
		/// <summary>
		/// With no activity this throws NullReferenceException, whereas the support library's
		/// Fragment.Resources throws IllegalStateException when the fragment is not attached.
		/// </summary>
		public Resources Resources => this.Activity.Resources;
		public View View { get; private set; }
		public FragmentManager ChildFragmentManager => this._ChildFragmentManager ??= new FragmentManager(this.Manager.Activity, this);

		public bool HasOptionsMenu
		{
			get { return this._HasOptionsMenu; }
			set
			{
				this._HasOptionsMenu = value;
				this.Activity?.InvalidateOptionsMenu();
			}
		}

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnDestroy() { }
		public virtual void OnSaveInstanceState(Bundle outState) { }
		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnDestroyOptionsMenu() { }
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

		/// <summary>OnCreate, OnCreateView, сохранённые дочерние фрагменты (до страниц ViewPager: он находит их по тегу), view - в контейнер, OnViewStateRestored</summary>
		internal void PerformCreate()
		{
			var state = this.SavedState;
			this.SavedState = null;
			this.OnCreate(state);
			this.View = this.OnCreateView(LayoutInflater.From(this.Activity), this.Container, state);
			if (state != null && this.View != null)
			{
				this.ChildFragmentManager.RestoreState(state);
				this.ChildFragmentManager.ExecutePendingTransactions();
			}
			if (this.View != null)
				this.Container?.AddView(this.View);
			this.OnViewStateRestored(state);
		}

		internal void PerformResume()
		{
			this.Resumed = true;
			this.OnResume();
			this._ChildFragmentManager?.DispatchResume();
		}

		internal void PerformPause()
		{
			this._ChildFragmentManager?.DispatchPause();
			this.Resumed = false;
			this.OnPause();
		}

		internal void PerformSaveInstanceState(Bundle outState)
		{
			this.OnSaveInstanceState(outState);
			this._ChildFragmentManager?.SaveState(outState);
		}

		/// <summary>Снять: OnPause, OnDestroyOptionsMenu, view из контейнера, OnDestroy</summary>
		internal void PerformRemove()
		{
			if (this.Resumed)
				this.PerformPause();
			if (this.MenuCreated)
			{
				this.MenuCreated = false;
				this.OnDestroyOptionsMenu();
			}
			this._ChildFragmentManager?.DispatchDestroy();
			if (this.View != null)
				this.Container?.RemoveView(this.View);
			this.OnDestroy();
		}

		internal bool CreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			bool show = false;
			if (this._HasOptionsMenu && this.MenuVisible)
			{
				this.MenuCreated = show = true;
				this.OnCreateOptionsMenu(menu, inflater);
			}
			else if (this.MenuCreated)
			{
				this.MenuCreated = false;
				this.OnDestroyOptionsMenu();
			}
			return (this._ChildFragmentManager?.DispatchCreateOptionsMenu(menu, inflater) ?? false) | show;
		}

		internal bool OptionsItemSelected(IMenuItem item) =>
			this._HasOptionsMenu && this.MenuVisible && this.OnOptionsItemSelected(item) ||
			(this._ChildFragmentManager?.DispatchOptionsItemSelected(item) ?? false);
	}

	/// <summary>Фрагменты activity или родительского фрагмента; транзакции выполняются сообщением цикла</summary>
	public class FragmentManager : Java.Lang.Object
	{
		readonly Fragment _Parent;
		readonly List<Fragment> _Added = new List<Fragment>();
		readonly List<FragmentTransaction> _Pending = new List<FragmentTransaction>();
		bool _Resumed;
		bool _Destroyed;

		internal FragmentManager(FragmentActivity activity, Fragment parent)
		{
			this.Activity = activity;
			this._Parent = parent;
		}

		internal FragmentActivity Activity { get; }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
		public Fragment FindFragmentById(int id) => this._Added.LastOrDefault(f => f.ContainerId == id || f.View?.Id == id);
		public Fragment FindFragmentByTag(string tag) => this._Added.LastOrDefault(f => f.Tag == tag);

		internal void Enqueue(FragmentTransaction transaction)
		{
			this._Pending.Add(transaction);
			UiLoop.Main.Post(() => this.ExecutePendingTransactions());
		}

		public bool ExecutePendingTransactions()
		{
			bool any = this._Pending.Count > 0;
			while (this._Pending.Count > 0)
			{
				var t = this._Pending[0];
				this._Pending.RemoveAt(0);
				this.Execute(t);
			}
			return any;
		}

		internal void Execute(FragmentTransaction t)
		{
			// A transaction that arrives after DispatchDestroy is dropped without a word, whereas
			// the support library's commit throws IllegalStateException once the activity is
			// destroyed.
			if (this._Destroyed)
				return;
			foreach (var (add, fragment) in t.Ops)
			{
				if (add)
				{
					fragment.Manager = this;
					fragment.Container ??= (this._Parent?.View ?? this.Activity.Window.DecorView).FindViewById(fragment.ContainerId) as ViewGroup;
					this._Added.Add(fragment);
					fragment.PerformCreate();
					if (this._Resumed)
						fragment.PerformResume();
				}
				else if (this._Added.Remove(fragment))
					fragment.PerformRemove();
				if (fragment.HasOptionsMenu)
					this.Activity.InvalidateOptionsMenu();
			}
		}

		internal void DispatchResume()
		{
			this._Resumed = true;
			foreach (var f in this._Added.ToArray())
				if (!f.Resumed)
					f.PerformResume();
		}

		internal void DispatchPause()
		{
			this._Resumed = false;
			foreach (var f in this._Added.ToArray())
				if (f.Resumed)
					f.PerformPause();
		}

		/// <summary>Пересоздание activity: фрагменты запоминаются классом, контейнером, тегом и своим состоянием (с дочерними)</summary>
		internal void SaveState(Bundle outState)
		{
			var saved = new List<(Type, int, string, Bundle)>();
			foreach (var f in this._Added.ToArray())
			{
				var state = new Bundle();
				f.PerformSaveInstanceState(state);
				saved.Add((f.GetType(), f.ContainerId, f.Tag, state));
			}
			outState.Put(SavedFragments, saved);
		}

		/// <summary>Новые экземпляры сохранённых фрагментов добавляются со своим состоянием</summary>
		internal void RestoreState(Bundle savedState)
		{
			var saved = savedState.Get<List<(Type, int, string, Bundle)>>(SavedFragments, null);
			if (saved == null)
				return;
			var t = this.BeginTransaction();
			foreach (var (type, containerId, tag, state) in saved)
			{
				var f = (Fragment)Activator.CreateInstance(type);
				f.Tag = tag;
				f.SavedState = state;
				t.Add(containerId, f);
			}
			t.Commit();
		}

		const string SavedFragments = "android:support:fragments";

		internal void DispatchDestroy()
		{
			this._Destroyed = true;
			foreach (var f in this._Added.ToArray())
				f.PerformRemove();
			this._Added.Clear();
		}

		internal bool DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			bool show = false;
			foreach (var f in this._Added.ToArray())
				show |= f.CreateOptionsMenu(menu, inflater);
			return show;
		}

		internal bool DispatchOptionsItemSelected(IMenuItem item) => this._Added.ToArray().Any(f => f.OptionsItemSelected(item));
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager _Manager;
		internal readonly List<(bool Add, Fragment Fragment)> Ops = new List<(bool, Fragment)>();
		internal FragmentTransaction(FragmentManager manager) { this._Manager = manager; }
		internal int EnterAnimation { get; private set; }
		internal int ExitAnimation { get; private set; }
		public FragmentTransaction SetCustomAnimations(int enter, int exit) { this.EnterAnimation = enter; this.ExitAnimation = exit; return this; }
		public FragmentTransaction Add(int containerViewId, Fragment fragment) { fragment.ContainerId = containerViewId; this.Ops.Add((true, fragment)); return this; }

		/// <summary>Страница ViewPager: контейнер известен объектом (он ещё не в дереве окна)</summary>
		internal FragmentTransaction Add(ViewGroup container, Fragment fragment, string tag)
		{
			fragment.Container = container;
			fragment.Tag = tag;
			return this.Add(container.Id, fragment);
		}

		public FragmentTransaction Remove(Fragment fragment) { this.Ops.Add((false, fragment)); return this; }

		/// <summary>Выполнится следующим сообщением цикла (или раньше - в OnStart activity); не в back stack: -1</summary>
		public int Commit()
		{
			this._Manager.Enqueue(this);
			return -1;
		}

		public void CommitNow() => this._Manager.Execute(this);
	}

	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager _FragmentManager;
		public FragmentManager SupportFragmentManager => this._FragmentManager ??= new FragmentManager(this, null);

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			if (savedInstanceState != null)
				this.SupportFragmentManager.RestoreState(savedInstanceState);
		}
		protected virtual void OnResumeFragments() => this.SupportFragmentManager.DispatchResume();

		protected override void OnStart()
		{
			base.OnStart();
			this.SupportFragmentManager.ExecutePendingTransactions();
		}

		protected override void OnPause()
		{
			base.OnPause();
			this.SupportFragmentManager.DispatchPause();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			this.SupportFragmentManager.SaveState(outState);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.SupportFragmentManager.DispatchDestroy();
		}

		internal override void PostResume() => this.OnResumeFragments();
		internal override bool CreateFragmentsMenu(IMenu menu) => this.SupportFragmentManager.DispatchCreateOptionsMenu(menu, this.MenuInflater);
		internal override bool FragmentsItemSelected(IMenuItem item) => this.SupportFragmentManager.DispatchOptionsItemSelected(item);
	}

	/// <summary>Страницы ViewPager - фрагменты в его (дочернем) FragmentManager; меню - у текущей страницы</summary>
	public abstract class FragmentPagerAdapter : PagerAdapter
	{
		readonly FragmentManager _Manager;
		FragmentTransaction _Transaction;
		Fragment _Primary;
		protected FragmentPagerAdapter(FragmentManager fm) { this._Manager = fm; }
		public abstract Fragment GetItem(int position);

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var tag = "android:switcher:" + container.Id + ":" + position;
			// A fragment found by its tag is handed back as it stands, while the library's
			// FragmentPagerAdapter re-attaches it with its transaction.
			var fragment = this._Manager.FindFragmentByTag(tag);
			if (fragment == null)
			{
				fragment = this.GetItem(position);
				(this._Transaction ??= this._Manager.BeginTransaction()).Add(container, fragment, tag);
			}
			if (fragment != this._Primary)
				fragment.MenuVisible = false;
			return fragment;
		}

		/// <summary>
		/// The page's fragment is removed and destroyed, while the library's FragmentPagerAdapter
		/// only detaches it and keeps it in the manager.
		/// </summary>
		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) =>
			(this._Transaction ??= this._Manager.BeginTransaction()).Remove((Fragment)obj);

		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object obj)
		{
			var fragment = (Fragment)obj;
			if (fragment == this._Primary)
				return;
			if (this._Primary != null)
				this._Primary.MenuVisible = false;
			fragment.MenuVisible = true;
			this._Primary = fragment;
			this._Manager.Activity.InvalidateOptionsMenu();
		}

		public override void FinishUpdate(ViewGroup container)
		{
			var t = this._Transaction;
			this._Transaction = null;
			t?.CommitNow();
		}

		public override bool IsViewFromObject(View view, Java.Lang.Object obj) => ((Fragment)obj).View == view;
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Android.App.Notification _Notification;
			public Builder(Context context) : this(context, null) { }

			public Builder(Context context, string channelId)
			{
				this._Notification = new Android.App.Notification { ChannelId = channelId };
			}

			public Builder SetSmallIcon(int icon) { this._Notification.SmallIcon = icon; return this; }
			public Builder SetContentTitle(string title) { this._Notification.Title = title; return this; }
			public Builder SetContentText(string text) { this._Notification.Text = text; return this; }
			public Builder SetAutoCancel(bool autoCancel) { this._Notification.AutoCancel = autoCancel; return this; }
			public Builder SetColor(int argb) { this._Notification.Color = argb; return this; }
			public Builder SetContentIntent(Android.App.PendingIntent intent) { this._Notification.ContentIntent = intent; return this; }
			/// <summary>
			/// Each Build returns the same Notification object, so later setter calls also change
			/// notifications already built, whereas the real builder makes a new Notification on
			/// each Build.
			/// </summary>
			public Android.App.Notification Build() => this._Notification;
		}
	}
}
