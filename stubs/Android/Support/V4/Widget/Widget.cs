// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the widgets of
// Android.Support.V4.Widget — pull-to-refresh, the navigation drawer, GravityCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	/// <summary>GravityCompat (Android.Support.V4.View in the real library; here where MainActivity finds it).</summary>
	public static class GravityCompat
	{
		public const int Start = 0x00800003;
		public const int End = 0x00800005;
	}

	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public event EventHandler Refresh;
		bool refreshing;

		/// <summary>The spinner is shown; setting it in code raises no Refresh.</summary>
		public bool Refreshing
		{
			get => this.refreshing;
			set
			{
				this.refreshing = value;
				Invalidate();
			}
		}

		public int[] ColorScheme { get; private set; } = new int[0];
		public void SetColorSchemeResources(params int[] colorResIds) => this.ColorScheme = colorResIds.Select(id => (int)this.Resources.GetColor(id)).ToArray();

		/// <summary>What the user's pull does: the spinner shows and Refresh is raised (not while refreshing already).</summary>
		public void PerformRefresh()
		{
			if (this.refreshing || !this.Enabled)
				return;
			this.Refreshing = true;
			this.Refresh?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Content with drawers (children with layout_gravity start/end); a closed drawer lies off-screen.</summary>
	public class DrawerLayout : ViewGroup
	{
		readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
		readonly HashSet<View> open = new HashSet<View>();
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public interface IDrawerListener : Android.Runtime.IJavaObject
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
			void OnDrawerSlide(View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}

		public void AddDrawerListener(IDrawerListener listener) => this.listeners.Add(listener);
		static bool IsDrawer(View v) => ((int)v.lp.gravity & 7) is 3 or 5 && (int)v.lp.gravity != -1;

		View Drawer(int gravity)
		{
			for (int i = 0; i < this.ChildCount; i++)
			{
				var c = GetChildAt(i);
				if (IsDrawer(c) && ((int)c.lp.gravity & 7) == (gravity & 7))
					return c;
			}
			return null;
		}

		public bool IsDrawerOpen(int drawerGravity) => Drawer(drawerGravity) is View d && this.open.Contains(d);

		public void OpenDrawer(int gravity)
		{
			var d = Drawer(gravity);
			if (d == null || !this.open.Add(d))
				return;
			RequestLayout();
			foreach (var l in this.listeners.ToArray())
				l.OnDrawerOpened(d);
		}

		public void CloseDrawer(int gravity)
		{
			var d = Drawer(gravity);
			if (d == null || !this.open.Remove(d))
				return;
			RequestLayout();
			foreach (var l in this.listeners.ToArray())
				l.OnDrawerClosed(d);
		}

		public void CloseDrawers()
		{
			foreach (var d in this.open.ToArray())
				CloseDrawer((int)d.lp.gravity);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);
			for (int i = 0; i < this.ChildCount; i++)
			{
				var c = GetChildAt(i);
				if (IsDrawer(c) && !this.open.Contains(c))
				{
					int l = ((int)c.lp.gravity & 7) == 3 ? -c.MeasuredWidth : this.Width;
					c.Layout(l, c.Top, l + c.MeasuredWidth, c.Bottom);
				}
			}
		}
	}
}
