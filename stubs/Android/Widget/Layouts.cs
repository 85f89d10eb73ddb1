// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the layouts and
// plain widgets of Android.Widget (LinearLayout, FrameLayout, ScrollView, ImageView, NumberPicker, Toast...).
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	/// <summary>Children in a row or a column; layout_weight shares the space left.</summary>
	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if ((attrs as XmlAttributes)?.Get("orientation") == "vertical")
				this.Orientation = Orientation.Vertical;
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(int width, int height, float weight) : base(width, height) { this.weight = weight; }

			public float Weight { get => this.weight; set => this.weight = value; }

			public GravityFlags Gravity { get => this.gravity; set => this.gravity = value; }
		}

		protected override ViewGroup.LayoutParams NewLayoutParams(int width, int height) => new LayoutParams(width, height);

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
			=> NewLayoutParams(this.Orientation == Orientation.Vertical ? ViewGroup.LayoutParams.MatchParent : ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			bool v = this.Orientation == Orientation.Vertical;
			int mainSpec = v ? heightMeasureSpec : widthMeasureSpec;
			int used = 0, cross = 0;
			float weights = 0;
			var shown = this.Shown.ToArray();
			foreach (var c in shown)
			{
				var m = Margins(c);
				used += v ? m.T + m.B : m.L + m.R;
				if (c.lp.weight > 0 && (v ? c.lp.Height : c.lp.Width) == 0 && MeasureSpec.GetMode(mainSpec) != MeasureSpecMode.Unspecified)
				{
					weights += c.lp.weight;
					continue;
				}
				MeasureChildWithMargins(c, widthMeasureSpec, v ? 0 : used - m.L - m.R, heightMeasureSpec, v ? used - m.T - m.B : 0);
				used += v ? c.MeasuredHeight : c.MeasuredWidth;
				cross = Math.Max(cross, v ? c.MeasuredWidth + m.L + m.R : c.MeasuredHeight + m.T + m.B);
			}
			int pad = v ? this.PaddingTop + this.PaddingBottom : this.PaddingLeft + this.PaddingRight;
			int free = Math.Max(0, MeasureSpec.GetSize(mainSpec) - pad - used);
			// Only weighted children whose main-axis size is 0 share the free space here.
			// Android's LinearLayout also gives weighted children with a non-zero size their share
			// of what is left. For example, 300 free pixels with weights 1 and 2 give shares of
			// 100 and 200, truncated to whole pixels.
			foreach (var c in shown.Where(c => c.lp.weight > 0 && (v ? c.lp.Height : c.lp.Width) == 0) .ToArray())
			{
				if (weights == 0)
					break;
				var m = Margins(c);
				int share = (int)(free * c.lp.weight / weights);
				int exact = MeasureSpec.MakeMeasureSpec(share, MeasureSpecMode.Exactly);
				if (v)
					c.Measure(GetChildMeasureSpec(widthMeasureSpec, this.PaddingLeft + this.PaddingRight + m.L + m.R, c.lp.Width), exact);
				else
					c.Measure(exact, GetChildMeasureSpec(heightMeasureSpec, this.PaddingTop + this.PaddingBottom + m.T + m.B, c.lp.Height));
				used += share;
				cross = Math.Max(cross, v ? c.MeasuredWidth + m.L + m.R : c.MeasuredHeight + m.T + m.B);
			}
			int crossPad = v ? this.PaddingLeft + this.PaddingRight : this.PaddingTop + this.PaddingBottom;
			if (v)
				SetMeasuredDimension(ResolveSize(Math.Max(cross + crossPad, this.MinimumWidth), widthMeasureSpec), ResolveSize(Math.Max(used + pad, this.MinimumHeight), heightMeasureSpec));
			else
				SetMeasuredDimension(ResolveSize(Math.Max(used + pad, this.MinimumWidth), widthMeasureSpec), ResolveSize(Math.Max(cross + crossPad, this.MinimumHeight), heightMeasureSpec));
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			bool v = this.Orientation == Orientation.Vertical;
			int pos = 0;
			foreach (var c in this.Shown)
			{
				var m = Margins(c);
				if (v)
				{
					LayoutInFrame(c, 0, pos, this.Width, pos + c.MeasuredHeight + m.T + m.B + this.PaddingTop + this.PaddingBottom);
					pos += c.MeasuredHeight + m.T + m.B;
				}
				else
				{
					LayoutInFrame(c, pos, 0, pos + c.MeasuredWidth + m.L + m.R + this.PaddingLeft + this.PaddingRight, this.Height);
					pos += c.MeasuredWidth + m.L + m.R;
				}
			}
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	/// <summary>Children placed as in a frame (the relative rules are not applied).</summary>
	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	/// <summary>Holds one child laid out whole, however tall; ScrollTo moves it (touches and window positions follow).</summary>
	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>Its child is measured without a height limit (laid out whole); the view itself keeps its parent's height.</summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var child = GetChildAt(0);
			child?.Measure(GetChildMeasureSpec(widthMeasureSpec, this.PaddingLeft + this.PaddingRight, child.lp.Width), MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
			int h = (child?.MeasuredHeight ?? 0) + this.PaddingTop + this.PaddingBottom;
			SetMeasuredDimension(ResolveSize(Math.Max(child?.MeasuredWidth ?? 0, this.MinimumWidth), widthMeasureSpec), ResolveSize(h, heightMeasureSpec));
		}

		public override void ScrollTo(int x, int y)
			=> base.ScrollTo(0, Math.Max(0, Math.Min(y, (GetChildAt(0)?.Height ?? 0) + this.PaddingTop + this.PaddingBottom - this.Height)));
	}

	public class ImageView : View
	{
		Drawable drawable;
		public ImageView(Context context) : base(context) { }

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as XmlAttributes;
			var src = a?.Get("src") ?? a?.Get("srcCompat", false);
			if (src != null)
				SetImageResource(ResourceTable.ResolveId(src));
		}

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public Drawable Drawable => this.drawable;

		public void SetImageDrawable(Drawable drawable)
		{
			this.drawable = drawable;
			if (this.colorFilter.HasValue)
				drawable?.SetColorFilter(this.colorFilter.Value, this.colorFilterMode);
			RequestLayout();
			Invalidate();
		}

		public void SetImageResource(int resId)
		{
			Drawable d = null;
			try
			{
				d = resId == 0 ? null : this.Context.Resources.GetDrawable(resId);
			}
			catch (Android.Content.Res.Resources.NotFoundException)
			{
				Android.Util.Log.Warn("ImageView", "Unable to find resource: " + resId);
			}
			SetImageDrawable(d);
		}

		public void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(this.Resources, bm));
		Color? colorFilter;
		PorterDuff.Mode colorFilterMode;

		/// <summary>Tints the image (kept for the drawables set later too).</summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
			this.colorFilter = color;
			this.colorFilterMode = mode;
			this.drawable?.SetColorFilter(color, mode);
			Invalidate();
		}

		/// <summary>The drawable scaled to fit and centred in the view (scale type FIT_CENTER).</summary>
		public Matrix ImageMatrix
		{
			get
			{
				var m = new Matrix();
				int iw = this.drawable?.IntrinsicWidth ?? 0, ih = this.drawable?.IntrinsicHeight ?? 0;
				if (iw > 0 && ih > 0 && this.Width > 0 && this.Height > 0)
				{
					float s = Math.Min(this.Width / (float)iw, this.Height / (float)ih);
					m.SetScale(s, s);
					m.PostTranslate((this.Width - iw * s) / 2, (this.Height - ih * s) / 2);
				}
				return m;
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int w = Math.Max(0, this.drawable?.IntrinsicWidth ?? 0) + this.PaddingLeft + this.PaddingRight;
			int h = Math.Max(0, this.drawable?.IntrinsicHeight ?? 0) + this.PaddingTop + this.PaddingBottom;
			SetMeasuredDimension(ResolveSize(Math.Max(w, this.MinimumWidth), widthMeasureSpec), ResolveSize(Math.Max(h, this.MinimumHeight), heightMeasureSpec));
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { this.Clickable = true; }

		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { this.Clickable = true; }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// Any value is stored as given. Android clamps progress to the range 0 through max, and
		/// this stub has no Max.
		/// </summary>
		public int Progress { get; set; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int size = (int)(48 * WindowManager.Density);
			SetMeasuredDimension(ResolveSize(size, widthMeasureSpec), ResolveSize(size, heightMeasureSpec));
		}
	}

	/// <summary>A date (month 0-11), shown as dd.MM.yyyy in a child TextView; the user's pick is UpdateDate.</summary>
	public class DatePicker : FrameLayout
	{
		readonly TextView text;
		public DatePicker(Context context) : this(context, null) { }

		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.text = new TextView(context);
			AddView(this.text);
			var now = DateTime.Today;
			UpdateDate(now.Year, now.Month - 1, now.Day);
		}

		public int Year { get; private set; }
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			this.Year = year;
			this.Month = month;
			this.DayOfMonth = dayOfMonth;
			this.text.Text = new DateTime(year, month + 1, dayOfMonth).ToString("dd.MM.yyyy");
		}
	}

	/// <summary>A number from MinValue to MaxValue (or its displayed value), shown in a child TextView.</summary>
	public class NumberPicker : LinearLayout
	{
		readonly TextView input;
		int min, max, value;
		string[] displayed;

		public NumberPicker(Context context) : base(context)
		{
			this.input = new TextView(context);
			AddView(this.input);
			Show();
		}

		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.input = new TextView(context);
			AddView(this.input);
			Show();
		}

		public class ValueChangeEventArgs : EventArgs
		{
			/// <summary>
			/// The picker argument is dropped; Xamarin's event args expose it as Picker, which this
			/// class lacks.
			/// </summary>
			public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal)
			{
				this.OldVal = oldVal;
				this.NewVal = newVal;
			}

			public int OldVal { get; }
			public int NewVal { get; }
		}

		/// <summary>Raised when the user picks a value (not when Value is set in code).</summary>
		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		public int MinValue
		{
			get => this.min;
			set
			{
				// Negative values are accepted here, where Android's setMinValue throws
				// IllegalArgumentException. A minimum above the maximum raises the maximum, and
				// the value is clamped into the new range. For example, min 5 with max 3 and value
				// 1 gives max 5 and value 5.
				this.min = value;
				this.max = Math.Max(this.max, value);
				this.Value = this.value;
			}
		}

		public int MaxValue
		{
			get => this.max;
			set
			{
				// Negative values are accepted here, where Android's setMaxValue throws
				// IllegalArgumentException. A maximum below the minimum lowers the minimum to
				// match before the value is clamped.
				this.max = value;
				this.min = Math.Min(this.min, value);
				this.Value = this.value;
			}
		}

		public int Value
		{
			get => this.value;
			set
			{
				this.value = Math.Max(this.min, Math.Min(this.max, value));
				Show();
			}
		}

		public void SetDisplayedValues(string[] displayedValues)
		{
			this.displayed = displayedValues;
			Show();
		}

		/// <summary>What the user's scroll does: the value changes and ValueChanged is raised.</summary>
		public void PickValue(int value)
		{
			int old = this.value;
			this.Value = value;
			if (old != this.value)
				this.ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, this.value));
		}

		void Show()
		{
			int i = this.value - this.min;
			this.input.Text = this.displayed != null && i >= 0 && i < this.displayed.Length ? this.displayed[i] : this.value.ToString();
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>A toast: Show records it in Host.Toasts (everything shown, in order); Cancel hides it.</summary>
	public class Toast : Java.Lang.Object
	{
		Toast(string text, ToastLength duration)
		{
			this.Text = text;
			this.Duration = duration;
		}

		public string Text { get; }
		public ToastLength Duration { get; }
		public bool IsShown { get; private set; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId), duration);

		public void Show()
		{
			this.IsShown = true;
			Host.Toasts.Add(this.Text);
		}

		public void Cancel() => this.IsShown = false;
	}
}
