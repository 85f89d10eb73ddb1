// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Views.ViewGroup,
// children, layout parameters, a frame-style measure/layout, and touch dispatch to the child under the finger.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using AndroidStandIn;

namespace Android.Views
{
	public abstract class ViewGroup : View, IViewParent
	{
		readonly List<View> children = new List<View>();
		View touchTarget;
		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// The defStyleAttr and defStyleRes arguments are ignored in this stub, so no default style
		/// is applied; in Android, View resolves its attributes against the default style these
		/// name.
		/// </summary>
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;
			internal GravityFlags gravity = (GravityFlags)(-1);
			internal float weight;

			public LayoutParams(int width, int height)
			{
				this.Width = width;
				this.Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }
		}

		public int ChildCount => this.children.Count;
		public View GetChildAt(int index) => index >= 0 && index < this.children.Count ? this.children[index] : null;
		public void AddView(View child) => AddView(child, -1);
		public void AddView(View child, int index) => AddView(child, index, child.lp ?? GenerateDefaultLayoutParams());
		public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			// The stub throws InvalidOperationException, whereas the real binding throws
			// Java.Lang.IllegalStateException here.
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.lp = @params ?? GenerateDefaultLayoutParams();
			// In this stub, an index past the end appends the child. Android throws
			// IndexOutOfBoundsException for an index greater than the child count.
			this.children.Insert(index < 0 || index > this.children.Count ? this.children.Count : index, child);
			child.Parent = this;
			if (this.window != null)
				child.DispatchAttach(this.window);
			RequestLayout();
			Invalidate();
		}

		public virtual void RemoveView(View child) => RemoveViewAt(this.children.IndexOf(child));

		public virtual void RemoveViewAt(int index)
		{
			if (index < 0 || index >= this.children.Count)
				return;
			var child = this.children[index];
			if (this.window != null)
				child.DispatchDetach();
			else if (child.IsFocused)
				child.ClearFocus();
			this.children.RemoveAt(index);
			child.Parent = null;
			if (this.touchTarget == child)
				this.touchTarget = null;
			RequestLayout();
			Invalidate();
		}

		public virtual void RemoveAllViews()
		{
			while (this.children.Count > 0)
				RemoveViewAt(this.children.Count - 1);
		}

		/// <summary>Layout parameters of this group's kind (LinearLayout.LayoutParams in a LinearLayout, ...).</summary>
		protected virtual LayoutParams NewLayoutParams(int width, int height) => new MarginLayoutParams(width, height);
		protected virtual LayoutParams GenerateDefaultLayoutParams() => NewLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		/// <summary>layout_* attributes of a child element of this group.</summary>
		public LayoutParams GenerateLayoutParams(IAttributeSet attrs)
		{
			var a = (XmlAttributes)attrs;
			int Size(string n)
			{
				var v = a.Get(n);
				// In this stub, a missing layout_width or layout_height becomes wrap_content.
				// Android's ViewGroup.LayoutParams throws a RuntimeException when either attribute
				// is missing.
				return v == null || v == "wrap_content" ? LayoutParams.WrapContent : v == "match_parent" || v == "fill_parent" ? LayoutParams.MatchParent : (int)ResourceTable.ResolveDimension(v);
			}
			var lp = NewLayoutParams(Size("layout_width"), Size("layout_height"));
			if (a.Get("layout_gravity") is string g)
				lp.gravity = (GravityFlags)ResourceTable.ResolveInt(g, null);
			if (a.Get("layout_weight") is string w)
				lp.weight = ResourceTable.ResolveFloat(w);
			if (lp is MarginLayoutParams m)
			{
				int D(string n, int def) => a.Get(n) is string s ? (int)ResourceTable.ResolveDimension(s) : def;
				// In this stub, a specific margin attribute overrides layout_margin. In Android, a
				// present layout_margin sets all four margins and the specific margin attributes
				// are ignored.
				int all = D("layout_margin", 0);
				int h = D("layout_marginHorizontal", all), v = D("layout_marginVertical", all);
				m.LeftMargin = D("layout_marginLeft", D("layout_marginStart", h));
				m.RightMargin = D("layout_marginRight", D("layout_marginEnd", h));
				m.TopMargin = D("layout_marginTop", v);
				m.BottomMargin = D("layout_marginBottom", v);
			}
			return lp;
		}

		internal override View FindViewTraversal(int id)
		{
			if (this.Id == id)
				return this;
			foreach (var c in this.children)
			{
				var v = c.FindViewTraversal(id);
				if (v != null)
					return v;
			}
			return null;
		}

		internal override void CollectViews(List<View> all)
		{
			all.Add(this);
			foreach (var c in this.children)
				c.CollectViews(all);
		}

		public override bool RequestFocus()
		{
			if (base.RequestFocus())
				return true;
			if (!this.Enabled || this.Visibility != ViewStates.Visible)
				return false;
			return this.children.Any(c => c.RequestFocus());
		}

		internal override void DispatchAttachChildren(Window w)
		{
			foreach (var c in this.children.ToArray())
				if (c.Parent == this)
					c.DispatchAttach(w);
		}

		internal override void DispatchDetachChildren()
		{
			foreach (var c in this.children.ToArray())
				c.DispatchDetach();
		}

		internal override void DispatchGlobalLayout()
		{
			base.DispatchGlobalLayout();
			foreach (var c in this.children.ToArray())
				c.DispatchGlobalLayout();
		}

		internal override void DispatchDraw(Canvas canvas)
		{
			if (this.Visibility != ViewStates.Visible)
				return;
			base.DispatchDraw(canvas);
			foreach (var c in this.children.ToArray())
				c.DispatchDraw(canvas);
		}

		protected override void DispatchSaveInstanceState(Android.Util.SparseArray container)
		{
			base.DispatchSaveInstanceState(container);
			foreach (var c in this.children)
				c.SaveHierarchyState(container);
		}

		protected override void DispatchRestoreInstanceState(Android.Util.SparseArray container)
		{
			base.DispatchRestoreInstanceState(container);
			foreach (var c in this.children)
				c.RestoreHierarchyState(container);
		}

		protected void DispatchFreezeSelfOnly(Android.Util.SparseArray container) => base.DispatchSaveInstanceState(container);
		protected void DispatchThawSelfOnly(Android.Util.SparseArray container) => base.DispatchRestoreInstanceState(container);

		// ---- measure and layout: children stacked in a frame (FrameLayout's rules) ----

		/// <summary>ViewGroup.getChildMeasureSpec.</summary>
		public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
		{
			var mode = MeasureSpec.GetMode(spec);
			int size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			if (childDimension >= 0)
				return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
			// In this stub, an unspecified parent always gives the child size 0. Android passes
			// the remaining size with the Unspecified mode for apps targeting Marshmallow or
			// later.
			if (mode == MeasureSpecMode.Unspecified)
				return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
			return MeasureSpec.MakeMeasureSpec(size, childDimension == LayoutParams.MatchParent && mode == MeasureSpecMode.Exactly ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
		}

		internal static (int L, int T, int R, int B) Margins(View c) => c.lp is MarginLayoutParams m ? (m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin) : (0, 0, 0, 0);

		protected void MeasureChildWithMargins(View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
		{
			var m = Margins(child);
			child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, this.PaddingLeft + this.PaddingRight + m.L + m.R + widthUsed, child.lp.Width),
				GetChildMeasureSpec(parentHeightMeasureSpec, this.PaddingTop + this.PaddingBottom + m.T + m.B + heightUsed, child.lp.Height));
		}

		internal IEnumerable<View> Shown => this.children.Where(c => c.Visibility != ViewStates.Gone).ToArray();

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = 0, h = 0;
			foreach (var c in this.Shown)
			{
				MeasureChildWithMargins(c, widthMeasureSpec, 0, heightMeasureSpec, 0);
				var m = Margins(c);
				w = Math.Max(w, c.MeasuredWidth + m.L + m.R);
				h = Math.Max(h, c.MeasuredHeight + m.T + m.B);
			}
			SetMeasuredDimension(ResolveSize(Math.Max(w + this.PaddingLeft + this.PaddingRight, this.MinimumWidth), widthMeasureSpec),
				ResolveSize(Math.Max(h + this.PaddingTop + this.PaddingBottom, this.MinimumHeight), heightMeasureSpec));
		}

		/// <summary>
		/// Android leaves ViewGroup.onLayout abstract and measures with View's default rules. In
		/// this stub, every group measures and places its shown children as FrameLayout does.
		/// </summary>
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			foreach (var c in this.Shown)
				LayoutInFrame(c, 0, 0, this.Width, this.Height);
		}

		/// <summary>Places a measured child in a box of this group by its layout_gravity (top-left by default).</summary>
		internal void LayoutInFrame(View c, int x0, int y0, int x1, int y1)
		{
			var m = Margins(c);
			int w = c.MeasuredWidth, h = c.MeasuredHeight;
			int g = (int)c.lp.gravity == -1 ? 0 : (int)c.lp.gravity;
			int l = x0 + this.PaddingLeft + m.L, t = y0 + this.PaddingTop + m.T;
			int free = x1 - x0 - this.PaddingLeft - this.PaddingRight - m.L - m.R - w;
			if ((g & 7) == 5) l += free;
			else if ((g & 7) == 1) l += free / 2;
			free = y1 - y0 - this.PaddingTop - this.PaddingBottom - m.T - m.B - h;
			if ((g & 0x70) == 0x50) t += free;
			else if ((g & 0x70) == 0x10) t += free / 2;
			c.Layout(l, t, l + w, t + h);
		}

		/// <summary>Lists: the children one under another, each as tall as it wants (nothing scrolls away).</summary>
		internal void MeasureColumn(int widthMeasureSpec, int heightMeasureSpec)
		{
			int h = 0, w = 0;
			foreach (var c in this.Shown)
			{
				var m = Margins(c);
				MeasureChildWithMargins(c, widthMeasureSpec, 0, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified), 0);
				h += c.MeasuredHeight + m.T + m.B;
				w = Math.Max(w, c.MeasuredWidth + m.L + m.R);
			}
			SetMeasuredDimension(ResolveSize(w + this.PaddingLeft + this.PaddingRight, widthMeasureSpec), ResolveSize(h + this.PaddingTop + this.PaddingBottom, heightMeasureSpec));
		}

		internal void LayoutColumn()
		{
			int y = 0;
			foreach (var c in this.Shown)
			{
				var m = Margins(c);
				LayoutInFrame(c, 0, y, this.Width, y + c.MeasuredHeight + m.T + m.B + this.PaddingTop + this.PaddingBottom);
				y += c.MeasuredHeight + m.T + m.B;
			}
		}

		// ---- touch ----

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				this.touchTarget = null;
				if (!OnInterceptTouchEvent(e))
				{
					for (int i = this.children.Count - 1; i >= 0; i--)
					{
						var c = this.children[i];
						float x = e.GetX() + this.ScrollX - c.Left - c.TranslationX, y = e.GetY() + this.ScrollY - c.Top - c.TranslationY;
						if (c.Visibility == ViewStates.Visible && x >= 0 && y >= 0 && x < c.Width && y < c.Height && c.DispatchTouchEvent(e.Offset(x, y)))
						{
							this.touchTarget = c;
							return true;
						}
					}
				}
				return OnTouchEvent(e);
			}
			var target = this.touchTarget;
			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
				this.touchTarget = null;
			if (target == null)
				return OnTouchEvent(e);
			if (OnInterceptTouchEvent(e))
			{
				target.DispatchTouchEvent(e.With(MotionEventActions.Cancel));
				this.touchTarget = null;
				return true;
			}
			return target.DispatchTouchEvent(e.Offset(e.GetX() + this.ScrollX - target.Left - target.TranslationX, e.GetY() + this.ScrollY - target.Top - target.TranslationY));
		}
	}
}
