// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Views.View,
// the base of every view: its state, the tree walk, measure/layout/draw, focus, touch and click.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.InputMethods;
using AndroidStandIn;

namespace Android.Views
{
	public interface IViewParent : Android.Runtime.IJavaObject
	{
		IViewParent Parent { get; }
	}

	public class View : Java.Lang.Object
	{
		internal ViewGroup.LayoutParams lp;
		internal Window window;
		internal bool dirty = true;
		ViewStates visibility;
		bool focusable, focusableInTouchMode;
		View focused;
		ViewTreeObserver observer;
		ViewPropertyAnimator animator;
		EventHandler click;
		float alpha = 1, translationX, translationY, scaleX = 1, scaleY = 1;

		public View(Context context) { this.Context = context; }

		public View(Context context, IAttributeSet attrs) : this(context)
		{
			var a = attrs as XmlAttributes;
			if (a == null)
				return;
			string v;
			if ((v = a.Get("id")) != null) this.Id = ResourceTable.ResolveId(v);
			if ((v = a.Get("visibility")) != null) this.visibility = (ViewStates)ResourceTable.ResolveInt(v, null);
			if ((v = a.Get("enabled")) != null) this.Enabled = ResourceTable.ResolveBool(v);
			if ((v = a.Get("clickable")) != null) this.Clickable = ResourceTable.ResolveBool(v);
			if ((v = a.Get("focusable")) != null) this.Focusable = ResourceTable.ResolveBool(v);
			if ((v = a.Get("focusableInTouchMode")) != null) this.FocusableInTouchMode = ResourceTable.ResolveBool(v);
			if ((v = a.Get("alpha")) != null) this.alpha = ResourceTable.ResolveFloat(v);
			if ((v = a.Get("nextFocusForward")) != null) this.NextFocusForwardId = ResourceTable.ResolveId(v);
			if ((v = a.Get("minHeight")) != null) this.MinimumHeight = (int)ResourceTable.ResolveDimension(v);
			if ((v = a.Get("minWidth")) != null) this.MinimumWidth = (int)ResourceTable.ResolveDimension(v);
			int D(string name, int def) => a.Get(name) is string s ? (int)ResourceTable.ResolveDimension(s) : def;
			int p = D("padding", 0);
			int h = D("paddingHorizontal", p), vert = D("paddingVertical", p);
			this.PaddingLeft = D("paddingLeft", D("paddingStart", h));
			this.PaddingRight = D("paddingRight", D("paddingEnd", h));
			this.PaddingTop = D("paddingTop", vert);
			this.PaddingBottom = D("paddingBottom", vert);
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Context Context { get; }
		public Resources Resources => this.Context.Resources;
		public int Id { get; set; } = -1;
		public IViewParent Parent { get; internal set; }

		public View RootView
		{
			get
			{
				var v = this;
				while (v.Parent is View p)
					v = p;
				return v;
			}
		}

		public Java.Lang.Object Tag { get; set; }

		public ViewGroup.LayoutParams LayoutParameters
		{
			get => this.lp;
			set
			{
				this.lp = value;
				RequestLayout();
			}
		}

		public ViewStates Visibility
		{
			get => this.visibility;
			set
			{
				if (this.visibility == value)
					return;
				this.visibility = value;
				RequestLayout();
				Invalidate();
			}
		}

		/// <summary>Shown on the screen: visible itself and all its parents, and in an attached window.</summary>
		public bool IsShown
		{
			get
			{
				for (var v = this; v != null; v = v.Parent as View)
					if (v.visibility != ViewStates.Visible)
						return false;
				return this.window != null;
			}
		}

		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool Selected { get; set; }

		public bool Focusable
		{
			get => this.focusable;
			set
			{
				this.focusable = value;
				if (!value)
					this.focusableInTouchMode = false;
			}
		}

		public bool FocusableInTouchMode
		{
			get => this.focusableInTouchMode;
			set
			{
				this.focusableInTouchMode = value;
				if (value)
					this.focusable = true;
			}
		}

		public int NextFocusForwardId { get; set; } = -1;

		public float Alpha { get => this.alpha; set { this.alpha = value; Invalidate(); } }

		public float TranslationX { get => this.translationX; set { this.translationX = value; Invalidate(); } }

		public float TranslationY { get => this.translationY; set { this.translationY = value; Invalidate(); } }

		public float ScaleX { get => this.scaleX; set { this.scaleX = value; Invalidate(); } }

		public float ScaleY { get => this.scaleY; set { this.scaleY = value; Invalidate(); } }

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public void SetPadding(int left, int top, int right, int bottom)
		{
			this.PaddingLeft = left;
			this.PaddingTop = top;
			this.PaddingRight = right;
			this.PaddingBottom = bottom;
			RequestLayout();
		}

		public int MinimumWidth { get; private set; }
		public int MinimumHeight { get; private set; }
		public void SetMinimumWidth(int minWidth) => this.MinimumWidth = minWidth;
		public void SetMinimumHeight(int minHeight) => this.MinimumHeight = minHeight;
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => this.Right - this.Left;
		public int Height => this.Bottom - this.Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public IBinder WindowToken => this.window?.Token;
		public bool IsAttachedToWindow => this.window != null;
		public ViewTreeObserver ViewTreeObserver => this.observer ?? (this.observer = new ViewTreeObserver());
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
		public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);
		internal virtual View FindViewTraversal(int id) => this.Id == id ? this : null;

		// ---- measure, layout, draw ----

		public static class MeasureSpec
		{
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
		}

		/// <summary>desired, limited by the spec (View.resolveSize).</summary>
		public static int ResolveSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(measureSpec);
				case MeasureSpecMode.AtMost: return Math.Min(size, MeasureSpec.GetSize(measureSpec));
				default: return size;
			}
		}

		/// <summary>
		/// Calls OnMeasure on every call and keeps no measure cache. It also does not check that
		/// OnMeasure set a measured size, which the library enforces by throwing.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int Size(int min, int spec) => MeasureSpec.GetMode(spec) == MeasureSpecMode.Unspecified ? min : MeasureSpec.GetSize(spec);
			SetMeasuredDimension(Size(this.MinimumWidth, widthMeasureSpec), Size(this.MinimumHeight, heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			this.MeasuredWidth = measuredWidth;
			this.MeasuredHeight = measuredHeight;
		}

		public void Layout(int l, int t, int r, int b)
		{
			int ow = this.Width, oh = this.Height;
			bool changed = l != this.Left || t != this.Top || r != this.Right || b != this.Bottom;
			this.Left = l;
			this.Top = t;
			this.Right = r;
			this.Bottom = b;
			if (ow != this.Width || oh != this.Height)
			{
				OnSizeChanged(this.Width, this.Height, ow, oh);
				this.dirty = true;
			}
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		/// <summary>Asks for a measure/layout pass of the window on the next loop turn.</summary>
		public void RequestLayout() => this.window?.ScheduleLayout();

		/// <summary>Asks for OnDraw on the next loop turn.</summary>
		public void Invalidate()
		{
			this.dirty = true;
			this.window?.ScheduleDraw();
		}

		protected virtual void OnDraw(Canvas canvas) { }

		/// <summary>Renders this view (its OnDraw) into a canvas.</summary>
		public void Draw(Canvas canvas) => OnDraw(canvas);

		internal virtual void DispatchDraw(Canvas canvas)
		{
			if (this.visibility != ViewStates.Visible || !this.dirty)
				return;
			this.dirty = false;
			OnDraw(canvas);
		}

		/// <summary>
		/// Lists only the enabled and checked states. The library also reports focused, pressed,
		/// selected and window-focused states, among others.
		/// </summary>
		public int[] GetDrawableState()
		{
			var s = new List<int>();
			if (this.Enabled) s.Add(Android.Resource.Attribute.StateEnabled);
			if (this is Android.Widget.ICheckable c && c.Checked) s.Add(Android.Resource.Attribute.StateChecked);
			return s.ToArray();
		}

		/// <summary>No drawing cache is kept (Canvas keeps no pixels).</summary>
		public void DestroyDrawingCache() { }

		/// <summary>Stops a view Animation (Android.Views.Animations.Animation); none is ever set on a view here, animators run apart.</summary>
		public void ClearAnimation() { }
		public ViewPropertyAnimator Animate() => this.animator ?? (this.animator = new ViewPropertyAnimator(this));

		public bool Post(Action action)
		{
			UiLoop.Main.Post(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			UiLoop.Main.PostDelayed(action, delayMillis);
			return true;
		}

		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }

		/// <summary>Scrolls the content (a ScrollView keeps it within its child).</summary>
		public virtual void ScrollTo(int x, int y)
		{
			this.ScrollX = x;
			this.ScrollY = y;
			Invalidate();
		}

		/// <summary>Position of the top-left corner in the window (translations and scrolling included).</summary>
		public void GetLocationInWindow(int[] location)
		{
			float x = 0, y = 0;
			for (var v = this; v != null; v = v.Parent as View)
			{
				x += v.Left + v.translationX - ((v.Parent as View)?.ScrollX ?? 0);
				y += v.Top + v.translationY - ((v.Parent as View)?.ScrollY ?? 0);
			}
			location[0] = (int)x;
			location[1] = (int)y;
		}

		// ---- window attach ----

		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		internal void DispatchAttach(Window w)
		{
			if (this.window == w)
				return;
			this.window = w;
			this.dirty = true;
			OnAttachedToWindow();
			DispatchAttachChildren(w);
		}

		internal void DispatchDetach()
		{
			if (this.window == null)
				return;
			DispatchDetachChildren();
			OnDetachedFromWindow();
			if (IsFocused)
				RootView.focused = null;
			this.window = null;
		}

		internal virtual void DispatchAttachChildren(Window w) { }
		internal virtual void DispatchDetachChildren() { }
		internal virtual void DispatchGlobalLayout() => this.observer?.DispatchOnGlobalLayout();

		// ---- click, touch, keys ----

		public event EventHandler Click
		{
			add
			{
				this.click += value;
				this.Clickable = true;
			}
			remove => this.click -= value;
		}

		public virtual bool PerformClick()
		{
			if (this.click == null)
				return false;
			this.click(this, EventArgs.Empty);
			return true;
		}

		/// <summary>Touch dispatch; coordinates of <paramref name="e"/> are relative to this view.</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!this.Clickable)
				return false;
			// An Up alone is enough to click. Unlike the library, nothing marks a press on Down,
			// nothing checks that the Up lies inside the view, and there is no long click.
			if (this.Enabled && e.Action == MotionEventActions.Up)
			{
				bool focusTaken = this.focusableInTouchMode && !IsFocused && RequestFocus();
				if (!focusTaken)
					PerformClick();
			}
			return true;
		}

		public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;
		public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => null;

		// ---- focus ----

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { this.HasFocus = hasFocus; }

			public bool HasFocus { get; }
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public bool IsFocused => RootView.focused == this;

		/// <summary>This view or one of its descendants has the focus.</summary>
		public bool HasFocus => FindFocus() != null;

		public View FindFocus()
		{
			var f = RootView.focused;
			for (var v = f; v != null; v = v.Parent as View)
				if (v == this)
					return f;
			return null;
		}

		/// <summary>
		/// Only views focusable in touch mode can take focus, as if the device were always in touch
		/// mode. The library also lets plain focusable views take focus outside touch mode, and it
		/// honours the ancestors' descendant-focusability setting.
		/// </summary>
		internal bool CanTakeFocus => this.focusableInTouchMode && this.Enabled && this.visibility == ViewStates.Visible;

		public virtual bool RequestFocus()
		{
			if (!CanTakeFocus)
				return false;
			var root = RootView;
			var old = root.focused;
			if (old != this)
			{
				root.focused = this;
				old?.OnFocusChanged(false);
				OnFocusChanged(true);
			}
			return true;
		}

		public void ClearFocus()
		{
			if (!IsFocused)
				return;
			RootView.focused = null;
			OnFocusChanged(false);
		}

		internal virtual void OnFocusChanged(bool gainFocus)
		{
			Invalidate();
			this.FocusChange?.Invoke(this, new FocusChangeEventArgs(gainFocus));
		}

		internal virtual void CollectViews(List<View> all) => all.Add(this);

		/// <summary>The next view that can take focus after this one (and its children) in the tree.</summary>
		public View FocusSearch(FocusSearchDirection direction)
		{
			// The direction is ignored, so every search moves forward in tree order. The library
			// looks for the nearest focusable view in the given direction.
			var all = new List<View>();
			RootView.CollectViews(all);
			int i = all.IndexOf(this) + 1;
			while (i < all.Count && all[i].IsDescendantOf(this))
				i++;
			for (; i < all.Count; i++)
				if (all[i].CanTakeFocus && all[i].IsShown)
					return all[i];
			return null;
		}

		bool IsDescendantOf(View v)
		{
			for (var x = this; x != null; x = x.Parent as View)
				if (x == v)
					return true;
			return false;
		}

		// ---- saved state ----

		public class BaseSavedState : Java.Lang.Object, IParcelable
		{
			public BaseSavedState(IParcelable superState) { this.SuperState = superState; }

			/// <summary>
			/// Reads nothing from the parcel, so SuperState stays null, and WriteToParcel writes
			/// nothing. The library's saved state reads and writes its super state.
			/// </summary>
			public BaseSavedState(Parcel source) { }
			public IParcelable SuperState { get; }
			public virtual void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags) { }
		}

		public void SaveHierarchyState(SparseArray container) => DispatchSaveInstanceState(container);
		public void RestoreHierarchyState(SparseArray container) => DispatchRestoreInstanceState(container);

		protected virtual void DispatchSaveInstanceState(SparseArray container)
		{
			if (this.Id != -1)
				container.Put(this.Id, OnSaveInstanceState() as Java.Lang.Object);
		}

		protected virtual void DispatchRestoreInstanceState(SparseArray container)
		{
			if (this.Id != -1 && container.Get(this.Id) is IParcelable state)
				OnRestoreInstanceState(state);
		}

		/// <summary>A plain view keeps no state of its own (Android's AbsSavedState.EMPTY_STATE).</summary>
		protected virtual IParcelable OnSaveInstanceState() => null;
		protected virtual void OnRestoreInstanceState(IParcelable state) { }
	}
}
