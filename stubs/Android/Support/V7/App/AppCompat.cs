// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Support.V7.App
// (AppCompatActivity with the toolbar as action bar, the drawer toggle, the support AlertDialog).
using System;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V7.App
{
	using Toolbar = Android.Support.V7.Widget.Toolbar;

	public class AppCompatActivity : FragmentActivity
	{
		public ActionBar SupportActionBar { get; private set; }
		internal ActionBarDrawerToggle DrawerToggle;

		/// <summary>Toolbar становится панелью; заголовок - Label activity</summary>
		public void SetSupportActionBar(Toolbar toolbar)
		{
			this.SupportActionBar = toolbar == null ? null : new ToolbarActionBar(toolbar);
			if (toolbar != null)
				toolbar.Title = this.Title;
		}

		internal override string ActionBarTitle
		{
			get => this.SupportActionBar?.Title;
			set
			{
				if (this.SupportActionBar != null)
					this.SupportActionBar.Title = value;
			}
		}

		/// <summary>Кнопка навигации панели: переключатель шторки, иначе "вверх" (Home) в OnOptionsItemSelected</summary>
		internal override bool PerformHome()
		{
			if (this.DrawerToggle != null)
			{
				this.DrawerToggle.Toggle();
				return true;
			}
			if ((this.SupportActionBar as ToolbarActionBar)?.HomeAsUp != true)
				return false;
			this.PerformOptionsItemSelected(new AndroidStandIn.MenuItem(null, Android.Resource.Id.Home, ""));
			return true;
		}
	}

	public abstract class ActionBar : Java.Lang.Object
	{
		public abstract string Title { get; set; }
		public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
	}

	sealed class ToolbarActionBar : ActionBar
	{
		readonly Toolbar _Toolbar;
		public ToolbarActionBar(Toolbar toolbar) { this._Toolbar = toolbar; }
		public bool HomeAsUp { get; private set; }

		public override string Title
		{
			get { return this._Toolbar.Title; }
			set { this._Toolbar.Title = value; }
		}

		public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => this.HomeAsUp = showHomeAsUp;
	}

	public abstract class AppCompatDelegate : Java.Lang.Object
	{
		public static bool CompatVectorFromResourcesEnabled { get; set; }
	}

	/// <summary>Кнопка-гамбургер: открывает/закрывает шторку</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		readonly DrawerLayout _Drawer;
		bool _Open;

		/// <summary>
		/// The toolbar and both description resources are ignored here. The library sets the
		/// toolbar's navigation icon and a click listener on it; this stub instead registers itself
		/// with an AppCompatActivity, whose PerformHome calls Toggle.
		/// </summary>
		public ActionBarDrawerToggle(Android.App.Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			this._Drawer = drawerLayout;
			if (activity is AppCompatActivity a)
				a.DrawerToggle = this;
		}

		public void SyncState() => this._Open = this._Drawer.IsDrawerOpen(GravityCompat.Start);

		internal void Toggle()
		{
			// When the start drawer is open, CloseDrawers closes every open drawer, the end drawer
			// too. The library's toggle closes only the start drawer.
			if (this._Drawer.IsDrawerOpen(GravityCompat.Start))
				this._Drawer.CloseDrawers();
			else
				this._Drawer.OpenDrawer(GravityCompat.Start);
		}

		public void OnDrawerOpened(View drawerView) => this._Open = true;
		public void OnDrawerClosed(View drawerView) => this._Open = false;
		public void OnDrawerSlide(View drawerView, float slideOffset) { }
		public void OnDrawerStateChanged(int newState) { }
	}

	public class AlertDialog : Android.App.Dialog
	{
		protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _Dialog;
			public Builder(Context context, int themeResId) { this._Dialog = new AlertDialog(context, themeResId); }
			public Builder SetTitle(int titleId) => this.SetTitle(this._Dialog.Context.GetString(titleId));
			public Builder SetTitle(string title) { this._Dialog.SetTitle(title); return this; }
			public Builder SetView(View view) { this._Dialog.ContentView = view; return this; }
			public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => this.SetButton(Android.App.DialogButtonType.Positive, textId, handler);
			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => this.SetButton(Android.App.DialogButtonType.Negative, textId, handler);

			Builder SetButton(Android.App.DialogButtonType which, int textId, EventHandler<DialogClickEventArgs> handler)
			{
				this._Dialog.SetAlertButton((int)which, this._Dialog.Context.GetString(textId), () => handler?.Invoke(this._Dialog, new DialogClickEventArgs((int)which)));
				return this;
			}

			/// <summary>
			/// Every call returns the one dialog built in the Builder's constructor. The library
			/// builds a new dialog on each Create.
			/// </summary>
			public AlertDialog Create() => this._Dialog;

			public AlertDialog Show()
			{
				this._Dialog.Show();
				return this._Dialog;
			}
		}
	}
}
