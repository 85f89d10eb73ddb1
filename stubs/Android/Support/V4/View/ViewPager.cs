// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the pager of
// Android.Support.V4.View — every page is instantiated (as children, in page order) once the pager is attached.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		internal ViewPager pager;
		public abstract int Count { get; }
		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
		public virtual void StartUpdate(ViewGroup container) { }
		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
		public virtual void FinishUpdate(ViewGroup container) { }
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

		public void NotifyDataSetChanged()
		{
			// Only the tail changes: items past the new count are destroyed and new ones added,
			// while Android asks the adapter where each existing item moved.
			if (this.pager?.IsAttachedToWindow == true)
				this.pager.Populate();
		}
	}

	/// <summary>Pages side by side, the current one on screen; all pages are children.</summary>
	public class ViewPager : ViewGroup
	{
		readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
		readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
		PagerAdapter adapter;
		int current;
		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public interface IOnPageChangeListener : Android.Runtime.IJavaObject
		{
			void OnPageScrollStateChanged(int state);
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => this.listeners.Add(listener);

		public PagerAdapter Adapter
		{
			get => this.adapter;
			set
			{
				if (this.adapter != null)
					this.adapter.pager = null;
				this.adapter = value;
				this.current = 0;
				// Old pages are dropped without DestroyItem or removing their views, where Android
				// destroys each one through the old adapter.
				this.items.Clear();
				if (value != null)
					value.pager = this;
				if (this.IsAttachedToWindow)
					Populate();
			}
		}

		public int CurrentItem { get => this.current; set => SetCurrentItem(value, true); }

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			// Out-of-range items are ignored here, where Android clamps them to the first or last
			// page; smoothScroll is also ignored.
			if (this.adapter == null || item < 0 || item >= this.adapter.Count || item == this.current)
				return;
			this.current = item;
			if (item < this.items.Count)
			{
				this.adapter.StartUpdate(this);
				this.adapter.SetPrimaryItem(this, item, this.items[item]);
				this.adapter.FinishUpdate(this);
			}
			RequestLayout();
			foreach (var l in this.listeners.ToArray())
				l.OnPageSelected(item);
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			if (this.adapter != null && this.items.Count == 0)
				Populate();
		}

		internal void Populate()
		{
			this.adapter.StartUpdate(this);
			for (int i = this.items.Count - 1; i >= this.adapter.Count; i--)
			{
				this.adapter.DestroyItem(this, i, this.items[i]);
				this.items.RemoveAt(i);
			}
			for (int i = this.items.Count; i < this.adapter.Count; i++)
				this.items.Add(this.adapter.InstantiateItem(this, i));
			if (this.current >= this.items.Count)
				this.current = Math.Max(0, this.items.Count - 1);
			if (this.items.Count > 0)
				this.adapter.SetPrimaryItem(this, this.current, this.items[this.current]);
			this.adapter.FinishUpdate(this);
		}

		int PageOf(Android.Views.View child)
		{
			for (int i = 0; i < this.items.Count; i++)
				if (this.adapter.IsViewFromObject(child, this.items[i]))
					return i;
			return -1;
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = MeasureSpec.GetSize(widthMeasureSpec), h = MeasureSpec.GetSize(heightMeasureSpec);
			SetMeasuredDimension(w, h);
			int ws = MeasureSpec.MakeMeasureSpec(w - this.PaddingLeft - this.PaddingRight, MeasureSpecMode.Exactly);
			int hs = MeasureSpec.MakeMeasureSpec(h - this.PaddingTop - this.PaddingBottom, MeasureSpecMode.Exactly);
			foreach (var c in this.Shown)
				c.Measure(ws, hs);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			foreach (var c in this.Shown)
			{
				int x = this.PaddingLeft + (PageOf(c) - this.current) * this.Width;
				c.Layout(x, this.PaddingTop, x + c.MeasuredWidth, this.PaddingTop + c.MeasuredHeight);
			}
		}
	}
}
