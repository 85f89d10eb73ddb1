// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the text widgets of
// Android.Widget — TextView, EditText, Button, the compound buttons and AutoCompleteTextView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidStandIn;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";
		int selection;
		IInputFilter[] filters = new IInputFilter[0];
		public TextView(Context context) : base(context) { }

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as XmlAttributes;
			if (a == null)
				return;
			string v;
			if ((v = a.Get("textSize")) != null) this.TextSize = ResourceTable.ResolveDimension(v);
			if ((v = a.Get("textColor")) != null) this.CurrentTextColor = ResourceTable.ResolveColor(v);
			if ((v = a.Get("gravity")) != null) this.Gravity = (GravityFlags)ResourceTable.ResolveInt(v, null);
			if ((v = a.Get("hint")) != null) this.Hint = ResourceTable.ResolveString(v);
			if ((v = a.Get("inputType")) != null) this.InputType = (InputTypes)ResourceTable.ResolveInt(v, null);
			if ((v = a.Get("imeOptions")) != null) this.ImeOptions = (ImeAction)(ResourceTable.ResolveInt(v, null) & 0xff);
			if ((v = a.Get("maxLength")) != null) this.filters = new IInputFilter[] { new InputFilterLengthFilter(ResourceTable.ResolveInt(v, null)) };
			if ((v = a.Get("singleLine")) == "true") this.MaxLines = 1;
			if ((v = a.Get("maxLines")) != null) this.MaxLines = ResourceTable.ResolveInt(v, null);
			if ((v = a.Get("minLines")) != null) this.MinLines = ResourceTable.ResolveInt(v, null);
			if ((v = a.Get("lines")) != null) this.MinLines = this.MaxLines = ResourceTable.ResolveInt(v, null);
			if ((v = a.Get("text")) != null) this.Text = ResourceTable.ResolveString(v);
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>Setting it runs the input filters, moves the caret to the end and raises TextChanged, then AfterTextChanged.</summary>
		public string Text
		{
			get => this.text;
			set
			{
				value = value ?? "";
				// Only length filters are applied when text is set; any other IInputFilter passed
				// to SetFilters is kept but never run. Android's TextView runs every filter on
				// setText. For example, maxLength 5 with "abcdefg" stores "abcde".
				foreach (var f in this.filters.OfType<InputFilterLengthFilter>())
					if (value.Length > f.Max)
						value = value.Substring(0, f.Max);
				var before = this.text.Length;
				this.text = value;
				// The caret goes to the end after every set. Android's EditText puts it at the
				// start after setText, which is why callers there follow with
				// SetSelection(Text.Length).
				this.selection = value.Length;
				this.TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(value), 0, before, value.Length));
				this.AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(this.text)));
				RequestLayout();
				Invalidate();
			}
		}

		public Java.Lang.ICharSequence TextFormatted { get => new SpannedString(this.text); set => this.Text = value?.ToString(); }

		public void SetText(int resid) => this.Text = this.Context.Resources.GetString(resid);
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public string Hint { get; set; }
		public int SelectionStart => this.selection;

		protected void SetSelectionInternal(int index)
		{
			if (index < 0 || index > this.text.Length)
				throw new ArgumentOutOfRangeException(nameof(index), "setSelection(" + index + ") out of bounds, length " + this.text.Length);
			this.selection = index;
		}

		public void SetFilters(IInputFilter[] filters) => this.filters = filters ?? new IInputFilter[0];
		public InputTypes InputType { get; set; }
		public ImeAction ImeOptions { get; set; }
		public int CurrentTextColor { get; private set; } = unchecked((int)0xDE000000);

		public void SetTextColor(Color color)
		{
			this.CurrentTextColor = color;
			Invalidate();
		}

		public float TextSize { get; private set; } = 14 * WindowManager.Density;

		public void SetTextSize([GeneratedEnum] ComplexUnitType unit, float size)
		{
			this.TextSize = unit == ComplexUnitType.Px ? size : size * WindowManager.Density;
			RequestLayout();
		}

		public PaintFlags PaintFlags { get; set; } = PaintFlags.AntiAlias;
		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
		public Typeface Typeface { get; set; }
		public void SetTypeface(Typeface tf, TypefaceStyle style) => this.Typeface = Typeface.Create(tf ?? Typeface.Default, style);
		public int MinLines { get; private set; }
		public int MaxLines { get; private set; } = int.MaxValue;

		public void SetMinLines(int minLines)
		{
			this.MinLines = minLines;
			RequestLayout();
		}

		public void SetMaxLines(int maxLines)
		{
			this.MaxLines = maxLines;
			RequestLayout();
		}

		public TextPaint Paint { get; } = new TextPaint();
		public Layout Layout => new Layout(this);
		public int CompoundPaddingLeft => this.PaddingLeft;
		public int CompoundPaddingTop => this.PaddingTop;
		public IMovementMethod MovementMethod { get; set; }
		public bool LinksClickable { get; set; }

		/// <summary>The text broken into lines of the view's width (about half the text size per character).</summary>
		internal IEnumerable<string> Lines(int width = -1)
		{
			if (width < 0)
				width = this.Width - this.PaddingLeft - this.PaddingRight;
			// Width per character is taken as half the text size, with no font metrics as
			// Android's Paint would use. At TextSize 28 with 140 px of room, 10 characters fit per
			// line, so a 25-character line breaks into 10, 10 and 5. With no known width each
			// paragraph stays one line.
			int per = width > 0 ? Math.Max(1, (int)(width / (this.TextSize * 0.5f))) : int.MaxValue;
			foreach (var line in this.text.Split('\n'))
				for (int i = 0; i == 0 || i < line.Length; i += per)
					yield return line.Substring(i, Math.Min(per, line.Length - i));
		}

		public int LineCount => Lines().Count();

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var shown = this.text.Length > 0 ? this.text : this.Hint ?? "";
			// The same half-size estimate sets the wanted width. Height is lines times 1.2 times
			// TextSize: for example, 3 lines at 28 give 100 px plus padding, rather than Android's
			// font-based line height.
			int want = (int)Math.Ceiling(shown.Split('\n').Max(l => l.Length) * this.TextSize * 0.5f) + this.PaddingLeft + this.PaddingRight;
			int w = ResolveSize(Math.Max(want, this.MinimumWidth), widthMeasureSpec);
			int lines = Math.Min(this.MaxLines, Math.Max(this.MinLines, Lines(w - this.PaddingLeft - this.PaddingRight).Count()));
			int h = ResolveSize(Math.Max((int)(lines * this.TextSize * 1.2f) + this.PaddingTop + this.PaddingBottom, this.MinimumHeight), heightMeasureSpec);
			SetMeasuredDimension(w, h);
		}

		// ---- keyboard ----

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, TextView v, ImeAction actionId, KeyEvent e)
			{
				this.Handled = handled;
				this.ActionId = actionId;
				this.Event = e;
			}

			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}

		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>The keyboard's action key (Done, Next...): EditorAction first; unhandled, Next moves the focus on, Done closes the keyboard.</summary>
		public virtual void OnEditorAction([GeneratedEnum] ImeAction actionCode)
		{
			var h = this.EditorAction;
			if (h != null)
			{
				var e = new EditorActionEventArgs(true, this, actionCode, null);
				h(this, e);
				if (e.Handled)
					return;
			}
			if (actionCode == ImeAction.Next)
				FocusSearch(FocusSearchDirection.Forward)?.RequestFocus();
			else if (actionCode == ImeAction.Done)
				InputMethodManager.Shown = false;
		}

		public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
		{
			if (!(this is EditText))
				return null;
			outAttrs.ImeOptions = (ImeFlags)(int)this.ImeOptions;
			outAttrs.HintText = this.Hint == null ? null : new Java.Lang.String(this.Hint);
			return new BaseInputConnection(this, true);
		}

		internal override void OnFocusChanged(bool gainFocus)
		{
			if (gainFocus && this is EditText)
				InputMethodManager.Shown = true;
			base.OnFocusChanged(gainFocus);
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Init(); }

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }

		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Init(); }

		public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { Init(); }

		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		void Init()
		{
			this.Clickable = true;
			this.FocusableInTouchMode = true;
		}

		public void SetSelection(int index) => SetSelectionInternal(index);
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { this.Clickable = true; }

		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { this.Clickable = true; }

		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public interface ICheckable : Android.Runtime.IJavaObject
	{
		bool Checked { get; set; }
		void Toggle();
	}

	public abstract class CompoundButton : Button, ICheckable
	{
		bool isChecked;
		public CompoundButton(Context context) : base(context) { }

		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			if ((attrs as XmlAttributes)?.Get("checked") is string v)
				this.isChecked = ResourceTable.ResolveBool(v);
		}

		protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { this.IsChecked = isChecked; }

			public bool IsChecked { get; }
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => this.isChecked;
			set
			{
				if (this.isChecked == value)
					return;
				this.isChecked = value;
				Invalidate();
				this.CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public virtual void Toggle() => this.Checked = !this.Checked;

		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>A radio button is only checked by a tap, never unchecked.</summary>
		public override void Toggle()
		{
			if (!this.Checked)
				this.Checked = true;
		}
	}

	/// <summary>An edit field that filters its adapter as the user types (Threshold characters and more) and shows
	/// the results in a drop-down; the filter runs on a worker, its results are published on the UI thread.</summary>
	public class AutoCompleteTextView : EditText, Filter.IFilterListener
	{
		int listSelection = -1;
		bool completing;

		public AutoCompleteTextView(Context context) : base(context) { Init(); }

		public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init();
			if ((attrs as XmlAttributes)?.Get("completionThreshold") is string v)
				this.Threshold = ResourceTable.ResolveInt(v, null);
		}

		public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
		protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		void Init() => this.AfterTextChanged += (s, e) =>
		{
			if (this.completing)
				return;
			if (this.Text.Length >= this.Threshold && this.Adapter is IFilterable)
				PerformFiltering(new Java.Lang.String(this.Text), 0);
			else
				DismissDropDown();
		};
		public IListAdapter Adapter { get; set; }
		public int Threshold { get; set; } = 2;
		public bool IsPopupShowing { get; private set; }
		public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
		protected virtual void PerformFiltering(Java.Lang.ICharSequence text, int keyCode) => ((IFilterable)this.Adapter).Filter.InvokeFilter(text, this);

		public virtual void OnFilterComplete(int count)
		{
			this.listSelection = -1;
			this.IsPopupShowing = count > 0;
		}

		public void DismissDropDown() => this.IsPopupShowing = false;
		public void SetListSelection(int position) => this.listSelection = position;

		/// <summary>Takes the selected drop-down item: its text into the field, then ItemClick.</summary>
		public void PerformCompletion()
		{
			if (!this.IsPopupShowing || this.Adapter == null || this.listSelection < 0 || this.listSelection >= this.Adapter.Count)
				return;
			int pos = this.listSelection;
			this.completing = true;
			this.Text = this.Adapter.GetItem(pos)?.ToString();
			this.completing = false;
			DismissDropDown();
			// The parent is null and the view is the field itself. Android passes the drop-down's
			// list as parent and the tapped row as the view.
			this.ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, this, pos, this.Adapter.GetItemId(pos)));
		}
	}
}
