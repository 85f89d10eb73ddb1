// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the widgets of
// Android.Support.Design.Widget — navigation drawer menu, tabs, snackbar, FAB, text input, coordinator layout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Support.Design.Widget
{
	/// <summary>The drawer's header views (app:headerLayout) then one row per visible item of its menu (app:menu);
	/// a row's Id is its menu item's id, the checked item's row is Selected.</summary>
	public class NavigationView : FrameLayout
	{
		readonly LinearLayout column;
		readonly AndroidStandIn.Menu menu;
		readonly List<View> headers = new List<View>();
		public NavigationView(Context context) : this(context, null) { }

		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.column = new LinearLayout(context) { Orientation = Orientation.Vertical };
			AddView(this.column, new MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			this.menu = new AndroidStandIn.Menu(context);
			var a = attrs as XmlAttributes;
			if (a?.Get("headerLayout", false) is string h)
				this.headers.Add(LayoutInflater.From(context).Inflate(ResourceTable.ResolveId(h), this.column, false));
			foreach (var v in this.headers)
				this.column.AddView(v);
			if (a?.Get("menu", false) is string m)
				new MenuInflater(context).Inflate(ResourceTable.ResolveId(m), this.menu);
			this.menu.Changed += (s, e) => ShowMenu();
			ShowMenu();
		}

		public IMenu Menu => this.menu;
		public View GetHeaderView(int index) => index >= 0 && index < this.headers.Count ? this.headers[index] : null;

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
			{
				this.Handled = handled;
				this.MenuItem = menuItem;
			}

			public bool Handled { get; set; }
			public IMenuItem MenuItem { get; }
		}

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		/// <summary>A tap on a menu row: NavigationItemSelected, and a handled checkable item becomes the checked one.</summary>
		public bool PerformItem(int id)
		{
			var item = this.menu.FindItem(id) as AndroidStandIn.MenuItem;
			if (item == null || !item.IsEnabled || this.NavigationItemSelected == null)
				return false;
			var e = new NavigationItemSelectedEventArgs(true, item);
			this.NavigationItemSelected(this, e);
			if (e.Handled && item.IsCheckable)
				item.SetChecked(true);
			return e.Handled;
		}

		void ShowMenu()
		{
			while (this.column.ChildCount > this.headers.Count)
				this.column.RemoveViewAt(this.column.ChildCount - 1);
			foreach (var item in this.menu.Items)
			{
				if (!item.IsVisible)
					continue;
				var row = new TextView(this.Context) { Id = item.ItemId, Text = item.Title, Selected = item.IsChecked, Enabled = item.IsEnabled };
				int id = item.ItemId;
				row.Click += (s, e) => PerformItem(id);
				this.column.AddView(row);
			}
		}
	}

	/// <summary>A round 56dp button.</summary>
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : this(context, null) { }

		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			SetMinimumWidth((int)(56 * WindowManager.Density));
			SetMinimumHeight((int)(56 * WindowManager.Density));
		}

		public void Show() => this.Visibility = ViewStates.Visible;
		public void Hide() => this.Visibility = ViewStates.Gone;
	}

	/// <summary>A message at the bottom of the screen with an optional action; kept in Host.Snackbars when shown.</summary>
	public class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
		readonly View view;
		Action<View> action;

		Snackbar(View view, string text, int duration)
		{
			this.view = view;
			this.Text = text;
			this.Duration = duration;
		}

		public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);
		public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view, view.Resources.GetString(resId), duration);
		public string Text { get; }
		public int Duration { get; }
		public string ActionText { get; private set; }
		public Color ActionTextColor { get; private set; }
		bool shown;
		/// <summary>Показан, пока не скрыт и его view в окне (snackbar закрытой activity уходит с ней)</summary>
		public bool IsShown { get => this.shown && this.view.IsAttachedToWindow; private set => this.shown = value; }

		public Snackbar SetAction(int resId, Action<View> clickHandler)
		{
			this.ActionText = this.view.Resources.GetString(resId);
			this.action = clickHandler;
			return this;
		}

		public Snackbar SetActionTextColor(Color color)
		{
			this.ActionTextColor = color;
			return this;
		}

		public void Show()
		{
			this.IsShown = true;
			Host.Snackbars.Add(this);
		}

		public void Dismiss() => this.IsShown = false;

		/// <summary>A tap on the action: its handler runs and the snackbar goes.</summary>
		public void PerformAction()
		{
			if (!this.IsShown || this.action == null)
				return;
			this.action(this.view);
			Dismiss();
		}
	}

	/// <summary>One tab (a child TextView) per page of the pager's adapter; a tap selects the page.</summary>
	public class TabLayout : LinearLayout
	{
		ViewPager pager;
		public TabLayout(Context context) : base(context) { }
		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		sealed class PageListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
		{
			readonly TabLayout tabs;

			public PageListener(TabLayout tabs) { this.tabs = tabs; }

			public void OnPageScrollStateChanged(int state) { }
			public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
			public void OnPageSelected(int position) => this.tabs.Select(position);
		}

		public void SetupWithViewPager(ViewPager viewPager)
		{
			this.pager = viewPager;
			RemoveAllViews();
			var adapter = viewPager.Adapter;
			for (int i = 0; i < (adapter?.Count ?? 0); i++)
			{
				int page = i;
				var tab = new TextView(this.Context) { Text = adapter.GetPageTitleFormatted(i)?.ToString(), Gravity = GravityFlags.Center };
				tab.Click += (s, e) => this.pager.CurrentItem = page;
				AddView(tab, new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1));
			}
			viewPager.AddOnPageChangeListener(new PageListener(this));
			Select(viewPager.CurrentItem);
		}

		void Select(int position)
		{
			for (int i = 0; i < this.ChildCount; i++)
				GetChildAt(i).Selected = i == position;
		}
	}

	/// <summary>Holds an edit field and its floating hint (its own, or the field's android:hint).</summary>
	public class TextInputLayout : LinearLayout
	{
		string hint;

		public TextInputLayout(Context context) : base(context) { this.Orientation = Orientation.Vertical; }

		public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.Orientation = Orientation.Vertical;
			if ((attrs as XmlAttributes)?.Get("hint") is string h)
				this.hint = ResourceTable.ResolveString(h);
		}

		public string Hint
		{
			get
			{
				if (this.hint != null)
					return this.hint;
				for (int i = 0; i < this.ChildCount; i++)
					if (GetChildAt(i) is EditText e)
						return e.Hint;
				return null;
			}
			set => this.hint = value;
		}
	}

	public class TextInputEditText : EditText
	{
		public TextInputEditText(Context context) : base(context) { }
		public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	/// <summary>Children placed as in a frame, by their layout_gravity.</summary>
	public class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context) { }
		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public GravityFlags Gravity { get => this.gravity; set => this.gravity = value; }
		}

		protected override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);
	}
}
