// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the rest of
// Android.Views — inflaters, menus, the window with its layout/draw passes, events, animators, enums.
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidStandIn;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		protected LayoutInflater(Context context) { this.Context = context; }

		public Context Context { get; }
		/// <summary>
		/// In this stub, each call builds a new inflater. Android returns the inflater system
		/// service of the context.
		/// </summary>
		public static LayoutInflater From(Context context) => new LayoutInflater(context);
		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
		public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflation.Inflate(this.Context, ResourceTable.Layout(resource), root, attachToRoot);
	}

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message) { }
	}

	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context) { }
		public void Inflate(int menuRes, IMenu menu) => Inflation.InflateMenu(ResourceTable.Menu(menuRes), (AndroidStandIn.Menu)menu);
	}

	public interface IMenu : Android.Runtime.IJavaObject
	{
		IMenuItem FindItem(int id);
	}

	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		bool IsChecked { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		IMenuItem SetChecked(bool check);
	}

	/// <summary>An activity's or dialog's window: the decor view holding the content frame (Android.Resource.Id.Content),
	/// and the layout pass (measure at the screen size, layout, GlobalLayout) and draw pass, each run on the next loop turn.</summary>
	public class Window : Java.Lang.Object
	{
		readonly FrameLayout decor, content;
		bool attached, layoutPosted, drawPosted;

		public Window(Context context)
		{
			this.Context = context;
			this.decor = new FrameLayout(context);
			this.content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
			this.decor.AddView(this.content, new ViewGroup.MarginLayoutParams(-1, -1));
		}

		public Context Context { get; }
		public View DecorView => this.decor;

		/// <summary>The content frame (id Android.Resource.Id.Content) that SetContentView fills.</summary>
		public ViewGroup ContentParent => this.content;
		public View CurrentFocus => this.decor.FindFocus();
		public Color TitleColor { get; private set; }
		internal IBinder Token { get; } = new Binder();
		public View FindViewById(int id) => this.decor.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)this.decor.FindViewById(id);

		public void SetContentView(View view)
		{
			this.content.RemoveAllViews();
			// In this stub, the view's own layout parameters are used when it has them. Android's
			// PhoneWindow always wraps the view in match_parent parameters.
			this.content.AddView(view, view.LayoutParameters ?? new ViewGroup.MarginLayoutParams(-1, -1));
		}

		public void SetContentView(int layoutResID)
		{
			this.content.RemoveAllViews();
			LayoutInflater.From(this.Context).Inflate(layoutResID, this.content, true);
		}

		public void SetTitleColor(Color textColor)
		{
			this.TitleColor = textColor;
			(FindViewById(ResourceTable.IdOf("id", "android:alertTitle")) as TextView)?.SetTextColor(textColor);
		}

		/// <summary>The window is shown: views get OnAttachedToWindow, then a layout pass and a draw pass follow.</summary>
		public void Attach()
		{
			if (this.attached)
				return;
			this.attached = true;
			this.decor.DispatchAttach(this);
			ScheduleLayout();
		}

		public void Detach()
		{
			if (!this.attached)
				return;
			this.attached = false;
			this.decor.DispatchDetach();
		}

		internal void ScheduleLayout()
		{
			if (this.layoutPosted || !this.attached)
				return;
			this.layoutPosted = true;
			UiLoop.Main.Post(() =>
			{
				this.layoutPosted = false;
				if (!this.attached)
					return;
				this.decor.Measure(View.MeasureSpec.MakeMeasureSpec(WindowManager.Width, MeasureSpecMode.Exactly),
					View.MeasureSpec.MakeMeasureSpec(WindowManager.Height, MeasureSpecMode.Exactly));
				this.decor.Layout(0, 0, WindowManager.Width, WindowManager.Height);
				this.decor.DispatchGlobalLayout();
				ScheduleDraw();
			});
		}

		internal void ScheduleDraw()
		{
			if (this.drawPosted || !this.attached)
				return;
			this.drawPosted = true;
			UiLoop.Main.Post(() =>
			{
				this.drawPosted = false;
				if (this.attached)
					this.decor.DispatchDraw(new Canvas());
			});
		}
	}

	public sealed class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();

		public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject
		{
			void OnGlobalLayout();
		}

		/// <summary>
		/// The stub always reports true. In Android, an observer turns dead once its view is
		/// attached and the observer is merged into the window's observer.
		/// </summary>
		public bool IsAlive => true;
		public event EventHandler GlobalLayout;
		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => this.listeners.Add(listener);
		public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener victim) => this.listeners.Remove(victim);
		public void RemoveGlobalOnLayoutListener(IOnGlobalLayoutListener victim) => this.listeners.Remove(victim);

		public void DispatchOnGlobalLayout()
		{
			foreach (var l in this.listeners.ToArray())
				l.OnGlobalLayout();
			this.GlobalLayout?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>View.Animate(): moves TranslationY over time on the UI loop's clock.</summary>
	public class ViewPropertyAnimator : Java.Lang.Object
	{
		readonly View view;
		long duration = 300, startDelay;
		ITimeInterpolator interpolator;
		Animator.IAnimatorListener listener;
		Java.Lang.IRunnable endAction;
		float? translationY;
		int generation;

		internal ViewPropertyAnimator(View view) { this.view = view; }

		public ViewPropertyAnimator TranslationY(float value)
		{
			this.translationY = value;
			return this;
		}

		public ViewPropertyAnimator SetDuration(long duration)
		{
			this.duration = duration;
			return this;
		}

		public ViewPropertyAnimator SetStartDelay(long startDelay)
		{
			this.startDelay = startDelay;
			return this;
		}

		public ViewPropertyAnimator SetInterpolator(ITimeInterpolator interpolator)
		{
			this.interpolator = interpolator;
			return this;
		}

		public ViewPropertyAnimator SetListener(Animator.IAnimatorListener listener)
		{
			this.listener = listener;
			return this;
		}

		public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable)
		{
			this.endAction = runnable;
			return this;
		}

		public void Start()
		{
			int run = ++this.generation;
			var target = this.translationY;
			var l = this.listener;
			var end = this.endAction;
			var interp = this.interpolator;
			long dur = this.duration;
			this.translationY = null;
			this.endAction = null;
			float from = 0;
			long t0 = 0;
			Action frame = null;
			frame = () =>
			{
				if (run != this.generation)
					return;
				float t = dur <= 0 ? 1 : Math.Min(1f, (UiLoop.Main.UptimeMillis - t0) / (float)dur);
				float f = interp != null ? interp.GetInterpolation(t) : (float)(Math.Cos((t + 1) * Math.PI) / 2 + 0.5);
				if (target.HasValue)
					this.view.TranslationY = from + (target.Value - from) * f;
				if (t < 1)
					UiLoop.Main.PostDelayed(frame, 16);
				else
				{
					// In this stub, the listeners receive null where Android passes the running
					// animator. Only TranslationY is animated.
					l?.OnAnimationEnd(null);
					end?.Run();
				}
			};
			UiLoop.Main.PostDelayed(() =>
			{
				if (run != this.generation)
					return;
				from = this.view.TranslationY;
				t0 = UiLoop.Main.UptimeMillis;
				l?.OnAnimationStart(null);
				frame();
			}, this.startDelay);
		}
	}

	/// <summary>A one-finger touch at (x, y), relative to the view it is handed to.</summary>
	public class MotionEvent : Java.Lang.Object
	{
		readonly float x, y;

		MotionEvent(MotionEventActions action, float x, float y)
		{
			this.Action = action;
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// In this stub, downTime, eventTime and metaState are dropped, and only one pointer is
		/// carried. Android keeps them on the event.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
		public MotionEventActions Action { get; }
		public float GetX() => this.x;
		public float GetY() => this.y;
		public float GetAxisValue(Axis axis) => axis == Axis.X ? this.x : axis == Axis.Y ? this.y : 0;
		internal MotionEvent Offset(float newX, float newY) => new MotionEvent(this.Action, newX, newY);
		internal MotionEvent With(MotionEventActions action) => new MotionEvent(action, this.x, this.y);
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			this.Action = action;
			this.KeyCode = code;
		}

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	/// <summary>Single-pointer gestures: down, scroll (drag), single tap, fling-free.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		readonly IOnGestureListener listener;
		MotionEvent down, last;
		bool moved;

		public interface IOnGestureListener : Android.Runtime.IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }

		public bool OnTouchEvent(MotionEvent ev)
		{
			switch (ev.Action)
			{
				case MotionEventActions.Down:
					this.down = this.last = ev;
					this.moved = false;
					return this.listener.OnDown(ev);
				case MotionEventActions.Move:
					if (this.down == null)
						return false;
					float dx = this.last.GetX() - ev.GetX(), dy = this.last.GetY() - ev.GetY();
					this.last = ev;
					// In this stub, any nonzero movement cancels the tap, and Cancel does not
					// reset the gesture. Android ignores movement within the touch slop, and it
					// also raises long press, show press and fling, which this stub never calls.
					this.moved |= dx != 0 || dy != 0;
					return this.listener.OnScroll(this.down, ev, dx, dy);
				case MotionEventActions.Up:
					bool tap = this.down != null && !this.moved && this.listener.OnSingleTapUp(ev);
					this.down = null;
					return tap;
			}
			return false;
		}
	}

	/// <summary>Two-finger scaling; the stand-in's touch events carry one pointer, so no scale gesture begins.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener : Android.Runtime.IJavaObject
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		/// <summary>
		/// In this stub, the listener is dropped, so its callbacks never run.
		/// </summary>
		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }
		public float ScaleFactor => 1f;
		public bool OnTouchEvent(MotionEvent ev) => true;
	}

	public interface IWindowManager : Android.Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	public class Display : Java.Lang.Object
	{
		internal Display() { }

		public void GetSize(Point outSize)
		{
			outSize.X = WindowManager.Width;
			outSize.Y = WindowManager.Height;
		}
	}

	public class Gravity : Java.Lang.Object
	{
		public static bool IsVertical(GravityFlags gravity) => (int)gravity > 0 && (gravity & GravityFlags.VerticalGravityMask) != 0;
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, FillHorizontal = 7, HorizontalGravityMask = 7,
		CenterVertical = 0x10, Top = 0x30, Bottom = 0x50, FillVertical = 0x70, VerticalGravityMask = 0x70,
		Center = 0x11, Fill = 0x77, Start = 0x00800003, End = 0x00800005,
	}

	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

	public enum KeyEventActions { Down = 0, Up = 1 }

	public enum Axis { X = 0, Y = 1 }

	public enum Keycode { Back = 4, Enter = 66, Del = 67 }

	public enum FocusSearchDirection { Backward = 1, Forward = 2, Left = 17, Up = 33, Right = 66, Down = 130 }

	[Flags]
	public enum SoftInput { StateUnspecified = 0, StateHidden = 2, AdjustResize = 0x10, AdjustNothing = 0x30 }
}
