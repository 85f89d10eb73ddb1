/*
 * A base Android field control that inflates a layout supplied by a subclass, holding a
 * description label, an icon and a text input, and reformats the input as the user types according
 * to a chosen validation mode. Text changes and focus changes both run ValidateInner, which
 * rewrites the EditText in place and puts the cursor back by counting digits and separators. A
 * reentrancy flag stops that rewrite from validating itself again. Date and file modes disable
 * typing and instead open a date picker, or raise an event for an outside file chooser whose
 * result comes back through FileChoseActivityFinished. SetAttrs writes to the views that
 * InitFields looks up, so Init has to run first. Saved state bundles the children's state, the
 * last date, the file path, the focus and whether the date dialog was open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Interop;
using Java.Lang;
using Android.Support.Design.Widget;
using StringBuilder = System.Text.StringBuilder;

namespace FenreLio.Droid
{
    public abstract class FieldInputBase : LinearLayout
    {
        private TextView tvDescription;
        private EditText tiMain;
        private ImageView ivIcon;
        private TextInputLayout tiLayout;
        private LinearLayout container;
        private LinearLayout imgContView;

        /// <summary>
        /// Touch-tracking state for OnInterceptTouchEvent: whether a press is in progress and where
        /// it started, in this view's coordinates.
        /// </summary>
        private bool isDown = false;
        private float dawnX = 0;
        private float dawnY = 0;
        /// <summary>
        /// Non-null while a date picker opened by ShowDateDialog is alive. It serves as the guard
        /// against opening a second one and as the flag saved in instance state.
        /// </summary>
        private Android.App.DatePickerDialog datePickerDialog = null;

        /// <summary>
        /// Set by DatePicked, and by passport-date validation on blur or an explicit Validate call.
        /// Typing in other modes leaves it unchanged.
        /// </summary>
        private DateTime? _LastSetDate = null;
        public DateTime? LastSetDate
        {
            get { return _LastSetDate; }
        }

        /// <summary>
        /// Full path accepted by FileChoseActivityFinished. It is reset to null when the path is
        /// null, not found or rejected.
        /// </summary>
        public string LastFilePath { get; private set; }

        const string LOG_TAG = "FieldInput";

        private EValidationType _Validation = EValidationType.none;
        /// <summary>
        /// Guards ValidateInner against reentry. Each validator assigns tiMain.Text, which fires
        /// AfterTextChanged; without this flag that would call ValidateInner again from inside
        /// itself.
        /// </summary>
        private bool isRecur = false;

        /// <summary>
        /// Icon tint for the unfocused and the focused editor. UpdateIconColor picks between them.
        /// </summary>
        private Color iconColor = Color.Black, iconColorActive = Color.Black;
        private bool _HideDescription;

        /// <summary>
        /// Layout resource that Init inflates into this view.
        /// </summary>
        protected abstract int GetResourceId();
        /// <summary>
        /// Called after inflation, so it can look up the EditText from the inflated layout.
        /// </summary>
        protected abstract EditText GetMainTextView();
        /// <summary>
        /// Receives the disableEnterAction attribute value read in SetAttrs.
        /// </summary>
        protected abstract void SetDisableEnterAction(bool disable);

        /// <summary>
        /// Selects the formatter ValidateInner runs. SetAttrs produces a value by casting the
        /// integer from the fiValidation attribute, so the numbers here must match that attribute's
        /// values.
        /// </summary>
        public enum EValidationType
        {
            none = 0,
            text = 1,
            currency = 2,
            currencyWithoutSymb = 3,
            integerPositive = 4,
            dateDialog = 5,
            file = 6,
            /// <summary>
            /// Любая цифра оставляет как есть (ведущий ноль сохраняется)
            /// </summary>
            integerPositiveAllowLeadingNull = 7,
            datePassport = 8,
        }

        /// <summary>
        /// None of the constructors calls Init, so the child views and handlers exist only once a
        /// subclass calls it.
        /// </summary>
        public FieldInputBase(Context context) : base(context)
        {
        }

        public FieldInputBase(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FieldInputBase(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public FieldInputBase(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// Used by the runtime when wrapping an existing Java instance; no fields are set up here.
        /// </summary>
        protected FieldInputBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected virtual void Init()
        {
            // Inflating with this as the root attaches the layout's views as children, which is
            // what lets FindViewById in InitFields find them.
            var inf = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
            inf.Inflate(GetResourceId(), this);
            InitFields();
        }

        protected virtual void InitFields()
        {
            tvDescription = FindViewById<TextView>(Resource.Id.tv_description);
            tiMain = GetMainTextView();
            ivIcon = FindViewById<ImageView>(Resource.Id.iv_icon);
            tiLayout = FindViewById<TextInputLayout>(Resource.Id.ti_layout);
            container = FindViewById<LinearLayout>(Resource.Id.container);
            imgContView = FindViewById<LinearLayout>(Resource.Id.iv_icon_cont);
            
            // SetFont uses tiMain, so it has to come after the lookups above.
            SetFont();

            // Focus changes recolor the icon and revalidate, and text changes revalidate. Editor
            // actions are re-raised as this view's EditorAction event.
            tiMain.FocusChange += TextFocusChange;
            tiMain.AfterTextChanged += TiMain_AfterTextChanged;
            tiMain.EditorAction += TiMain_EditorAction;
            container.Click += Container_Click;
        }

        /// <summary>
        /// Sees every touch before the children do, so a tap on the text area can open the date or
        /// file picker even though those modes disable the EditText. The event is never consumed:
        /// the base result is returned in every case.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if(ev.Action == MotionEventActions.Down)
            {
                this.isDown = true;
                // Start point of the press, relative to this view.
                this.dawnX = ev.GetX();
                this.dawnY = ev.GetY();
            }
            else if(ev.Action == MotionEventActions.Cancel)
            {
                this.isDown = false;
            }
            else if(ev.Action == MotionEventActions.Up && this.isDown)
            {
                this.isDown = false;
                // Counts as a tap only if the press ends to the right of the icon container and
                // moved little. The squared offset in pixels is compared with DpToPx(100f), so a
                // release 3 px right and 4 px down from the start gives 9 + 16 = 25, which passes
                // whenever that conversion is above 25.
                if (ev.GetAxisValue(Axis.X) > imgContView.Width && ((dawnX - ev.GetX()) * (dawnX - ev.GetX()) + (dawnY - ev.GetY()) * (dawnY - ev.GetY()) < Convert.DpToPx(100f)))
                {
                    // Asks for focus on this view before any picker opens.
                    this.RequestFocus();
                    this.NeedShowIfNeedDialog();
                }
            }

            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Opens the picker that matches the current mode; every other mode does nothing.
        /// </summary>
        void NeedShowIfNeedDialog()
        {
            if (this.Validation == EValidationType.dateDialog)
            {
                this.ShowDateDialog();
            }
            else if (this.Validation == EValidationType.file)
            {
                this.ShowChoseFileDialog();
            }
        }

        private void Container_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs both on gaining and on losing focus. Losing it lets the validators apply the fuller
        /// formatting they skip while focused. Gaining it in date or file mode opens the picker.
        /// </summary>
        void TextFocusChange(object sender, FocusChangeEventArgs arg)
        {
            this.UpdateIconColor();
            this.ValidateInner();

            if (arg.HasFocus)
            {
                this.NeedShowIfNeedDialog();
            }
        }

        private void ShowDateDialog()
        {
            // Prevents a second picker when both a tap and a focus change ask for one.
            if (this.datePickerDialog != null)
                return;

            DateTime dt;
            // Seeds the picker from the current text, parsed with the current culture. Unparsable
            // or empty text starts the picker at today.
            if(!DateTime.TryParse(tiMain.Text, out dt))
                dt = DateTime.Now;

            int theme = 0;
            theme = Resource.Style.datePicker;

            // Android's date picker counts months from zero, hence Month - 1.
            datePickerDialog = new DatePickerDialog(this.Context, theme, DatePicked
                , dt.Year, dt.Month - 1, dt.Day);

            // The dialog title reuses the input's hint.
            datePickerDialog.SetTitle(this.tiMain.Hint);

            var accent = Context.Resources.GetColor(Resource.Color.styleAccentThemeColor);

            // GetButton can return null, so each button is checked before it is tinted.
            using (var btn = datePickerDialog.GetButton((int) DialogButtonType.Negative))
            {
                if (btn != null)
                    btn.SetTextColor(accent);
            }
            using (var btn = datePickerDialog.GetButton((int) DialogButtonType.Positive))
            {
                if (btn != null)
                    btn.SetTextColor(accent);
            }
            datePickerDialog.Window.SetTitleColor(accent);
            // Dismiss and cancel share one handler, and ReleaseDateDialog detaches both, so that
            // handler runs at most once per dialog.
            datePickerDialog.DismissEvent += this.DismissDateDialog;
            datePickerDialog.CancelEvent += this.DismissDateDialog;
            datePickerDialog.Show();
        }

        /// <summary>
        /// Frees the dialog reference so a new picker may be opened, then moves focus on to the
        /// next field.
        /// </summary>
        private void DismissDateDialog(object sender, EventArgs e)
        {
            ReleaseDateDialog();
            DialogClosed();
        }

        /// <summary>
        /// Handlers are detached before disposing, so no later dialog event calls back into this
        /// view. Nulling the field reopens the guard in ShowDateDialog.
        /// </summary>
        private void ReleaseDateDialog()
        {
            if (datePickerDialog != null)
            {
                datePickerDialog.CancelEvent -= DismissDateDialog;
                datePickerDialog.DismissEvent -= DismissDateDialog;
                datePickerDialog.Dispose();
                datePickerDialog = null;
            }
        }

        /// <summary>
        /// Stores the picked date and writes it as dd.MM.yyyy. If this runs before the dismiss
        /// event, the dismiss handler is already detached, so DialogClosed does not run.
        /// </summary>
        private void DatePicked(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            _LastSetDate = e.Date;
            // Assigning Text fires AfterTextChanged, so ValidateInner runs on the new text.
            tiMain.Text = e.Date.ToString("dd.MM.yyyy");
            ReleaseDateDialog();
        }

        private void DialogClosed()
        {
            // Looks for the next focusable view to the right first, then below. If neither exists,
            // focus stays where it is.
            var next = this.FocusSearch(FocusSearchDirection.Right);
            if(next != null)
            {
                next.RequestFocus();
            }
            else
            {
                next = this.FocusSearch(FocusSearchDirection.Down);
                if (next != null)
                {
                    next.RequestFocus();
                }
            }
        }

        /// <summary>
        /// Raised in file mode when a chooser should be shown. The chosen path is handed back
        /// through FileChoseActivityFinished.
        /// </summary>
        public event System.Action OnChoseFileNeedShow;
        /// <summary>
        /// Receives the error message when a chosen file is missing or rejected.
        /// </summary>
        public event System.Action<string> OnChoseError;

        /// <summary>
        /// Drops every subscriber of both file events.
        /// </summary>
        public void ClearEvents()
        {
            this.OnChoseFileNeedShow = null;
            this.OnChoseError = null;
        }

        void ShowChoseFileDialog()
        {
            this.OnChoseFileNeedShow?.Invoke();
        }

        /// <summary>
        /// Takes a chooser result. A null path clears the text. Otherwise the path is accepted only
        /// if the file exists, its extension is allowed and its size can be read. Every failure
        /// branch clears both the text and LastFilePath and raises OnChoseError.
        /// </summary>
        public void FileChoseActivityFinished(string path)
        {
            this.LastFilePath = path;
            if (path != null)
            {
                // Keeps only the part after the last '/'. A path with no '/' gives LastIndexOf -1,
                // so the whole string is kept.
                var file = path.Substring(path.LastIndexOf('/') + 1);
                if (File.Exists(path))
                {
                    if (CheckFileName(file))
                    {
                        string size = GetFileSize(path);
                        if (size != null)
                        {
                            // For scan.pdf this shows scan.pdf followed by the size text in
                            // parentheses.
                            this.Text = file + " (" + size + ")";
                        }
                        else
                        {
                            this.Text = "";
                            this.LastFilePath = null;
                            // A failed size read reports the same message as a rejected type; a
                            // missing file reports a different one.
                            this.OnChoseError?.Invoke("Данный тип файлов не поддерживается!");
                        }
                    }
                    else
                    {
                        this.LastFilePath = null;
                        this.Text = "";
                        this.OnChoseError?.Invoke("Данный тип файлов не поддерживается!");
                    }
                }
                else
                {
                    this.LastFilePath = null;
                    this.Text = "";
                    this.OnChoseError?.Invoke("Файл не найден!");
                }
            }
            else
            {
                this.Text = "";
            }
        }

        /// <summary>
        /// Returns the size text from Locale.GetTextFileSize. It returns null when reading the file
        /// info throws, and the exception is logged under LOG_TAG.
        /// </summary>
        private string GetFileSize(string fileName)
        {
            try
            {
                FileInfo info = new FileInfo(fileName);
                if (info != null)
                {
                    return Locale.GetTextFileSize(info.Length);
                }
            }
            catch(System.Exception ex)
            {
                Log.Error(LOG_TAG, ex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Accepts only names with a non-empty base and extension. 'photo.JPG' gives pos 5 and
        /// extension 'jpg', which passes. '.png' has pos 0 and 'photo.' ends with its dot, so both
        /// fail, as does a name without a dot (pos -1).
        /// </summary>
        private bool CheckFileName(string file)
        {
            var pos = file.LastIndexOf(".");
            if (pos < 1 || pos == (file.Length - 1))
            {
                return false;
            }

            // The extension is compared in lower case, so letter case in the file name does not
            // matter.
            var end = file.Substring(pos + 1).ToLower();
            switch (end)
            {
                case "jpg":
                case "bmp":
                case "jpeg":
                case "gif":
                case "pdf":
                case "png":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Re-raises the inner editor's action with this view as the sender, so listeners subscribe
        /// on the field rather than on its EditText.
        /// </summary>
        private void TiMain_EditorAction(object sender, Android.Widget.TextView.EditorActionEventArgs e)
        {
            var eventHandler = this.EditorAction;
            if (eventHandler != null)
                eventHandler(this, e);
        }
        public event EventHandler<TextView.EditorActionEventArgs> EditorAction;

        void TiMain_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            this.ValidateInner();
        }

        /// <summary>
        /// Gets the typeface from FontCache by file name.
        /// </summary>
        private void SetFont()
        {
            var typeface = FontCache.GetTypeface("Roboto-Regular.ttf", this.Context);
            tiMain.Typeface = typeface;
        }

        /// <summary>
        /// Applies the custom attributes set on this view to the inflated children, so Init must
        /// have run first. IndexCount and GetIndex visit only the attributes actually present,
        /// leaving everything else at the layout's defaults.
        /// </summary>
        protected virtual void SetAttrs(Context context, IAttributeSet attrs)
        {
            using (var ta = context.ObtainStyledAttributes(attrs
                                                                       , Resource.Styleable.CustomAttributes))
            {
                int count = ta.IndexCount;
                for (int i = 0; i < count; i++)
                {
                    var attr = ta.GetIndex(i);
                    if(attr == Resource.Styleable.CustomAttributes_nextFocusRight)
                    {
                        // Uses the resource ID as the editor's forward focus target, keeping the
                        // current target when the ID can't be read.
                        tiMain.NextFocusForwardId = ta.GetResourceId(attr, tiMain.NextFocusForwardId);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_text)
                    {
                        this.tiMain.Text = ta.GetString(attr);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_maxLine)
                    {
                        // maxLine and lines both end up as a max-lines limit, defaulting to 1.
                        tiMain.SetMaxLines(ta.GetInt(attr, 1));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_lines)
                    {
                        tiMain.SetMaxLines(ta.GetInt(attr, 1));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_inputType)
                    {
                        // The raw integers are cast straight to the Android enums, so the
                        // attribute values must use Android's own flag values.
                        this.tiMain.InputType = (InputTypes)ta.GetInt(attr, 0);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_imeOptions)
                    {
                        this.tiMain.ImeOptions = (ImeAction)ta.GetInt(attr, 0);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_disableEnterAction)
                    {
                        this.SetDisableEnterAction(ta.GetBoolean(attr, false));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_maxLenght)
                    {
                        // Replaces every existing input filter with a single length filter; the
                        // limit defaults to 15 characters.
                        using (var flt = new InputFilterLengthFilter(ta.GetInteger(attr, 15)))
                            tiMain.SetFilters(new IInputFilter[] { flt });
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_hint)
                    {
                        tiLayout.Hint = ta.GetString(attr);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_description)
                    {
                        this.tvDescription.Text = ta.GetString(attr);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_descriptionSize)
                    {
                        // Dimensions come back already converted to pixels, so they are applied
                        // with the Px unit. The current size is the fallback.
                        tvDescription.SetTextSize(ComplexUnitType.Px, ta.GetDimension(attr, tvDescription.TextSize));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_descriptionMarginL)
                    {
                        ((LinearLayout.LayoutParams)tvDescription.LayoutParameters).LeftMargin = ta.GetLayoutDimension(attr, 0);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_textSize)
                    {
                        tiMain.SetTextSize(ComplexUnitType.Px, ta.GetDimension(attr, tiMain.TextSize));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_icon)
                    {
                        using (var drw = ta.GetDrawable(attr))
                            this.ivIcon.SetImageDrawable(drw);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconResId)
                    {
                        var resId = ta.GetResourceId(attr, 0);
                        this.ivIcon.SetImageResource(resId);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_fiHideDescription)
                    {
                        // Goes through the property, so the description's visibility follows the
                        // flag.
                        this.HideDescription = ta.GetBoolean(attr, this._HideDescription);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconMarginT)
                    {
                        var val = ta.GetLayoutDimension(attr, ivIcon.PaddingTop);
                        this.ivIcon.SetPadding(this.ivIcon.PaddingLeft, val, this.ivIcon.PaddingRight, this.ivIcon.PaddingBottom);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconMarginB)
                    {
                        var val = ta.GetLayoutDimension(attr, ivIcon.PaddingBottom);
                        this.ivIcon.SetPadding(this.ivIcon.PaddingLeft, this.ivIcon.PaddingTop, this.ivIcon.PaddingRight, val);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconMarginR)
                    {
                        var val = ta.GetLayoutDimension(attr, ivIcon.PaddingBottom);
                        // Sets the icon container's width rather than a padding. That width is
                        // also the left bound of the tap area checked in OnInterceptTouchEvent.
                        this.imgContView.LayoutParameters.Width = val;
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconPaddingL)
                    {
                        var val = ta.GetLayoutDimension(attr, ivIcon.PaddingLeft);
                        this.ivIcon.SetPadding(val, this.ivIcon.PaddingTop, this.ivIcon.PaddingRight, this.ivIcon.PaddingBottom);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconPaddingR)
                    {
                        var val = ta.GetLayoutDimension(attr, ivIcon.PaddingRight);
                        this.ivIcon.SetPadding(this.ivIcon.PaddingLeft, this.ivIcon.PaddingTop, val, this.ivIcon.PaddingBottom);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_textPaddingL)
                    {
                        var val = ta.GetLayoutDimension(attr, ivIcon.PaddingRight);
                        this.tiLayout.SetPadding(val, this.tiLayout.PaddingTop, this.tiLayout.PaddingRight, this.tiLayout.PaddingBottom);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconColorActive)
                    {
                        // Colors go through the setters, which retint the icon only when the value
                        // changes.
                        this.SetIconColorActive(ta.GetColor(attr, (int)this.iconColorActive));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_iconColor)
                    {
                        this.SetIconColor(ta.GetColor(attr, (int)this.iconColor));
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_fiValidation)
                    {
                        var val = ta.GetInt(attr, 0);
                        // Goes through SetValidation, so date and file modes disable the editor
                        // here and the current text is reformatted for the new mode.
                        SetValidation((EValidationType)val);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_fiContPaddingL)
                    {
                        var val = ta.GetLayoutDimension(attr, container.PaddingLeft);
                        this.container.SetPadding(val, container.PaddingTop, container.PaddingRight, container.PaddingBottom);
                    }
                    else if(attr == Resource.Styleable.CustomAttributes_fiContPaddingR)
                    {
                        var val = ta.GetLayoutDimension(attr, container.PaddingRight);
                        this.container.SetPadding(container.PaddingLeft, container.PaddingTop, val, container.PaddingBottom);
                    }
                }
                ta.Recycle();
            }
        }

        /// <summary>
        /// Setting the same mode again does nothing. A new mode re-enables the editor, disables it
        /// for date and file modes, and revalidates.
        /// </summary>
        public EValidationType Validation
        {
            get { return _Validation; }
            set { this.SetValidation(value); }
        }

        private void SetValidation(EValidationType type)
        {
            if (_Validation != type)
            {
                this._Validation = type;
                // Re-enabling first means that leaving date or file mode undoes the earlier
                // disable.
                tiMain.Enabled = true;
                switch (_Validation)
                {
                    case EValidationType.dateDialog:
                        tiMain.Enabled = false;
                        break;
                    case EValidationType.file:
                        tiMain.Enabled = false;
                        break;
                }
                ValidateInner();
            }
        }

        /// <summary>
        /// The public call passes outer = true, which makes the passport-date check parse and
        /// normalize even while the editor has focus.
        /// </summary>
        public void Validate()
        {
            this.ValidateInner(true);
        }

        /// <summary>
        /// Dispatches to the formatter for the current mode; none, text and file have no case and
        /// leave the text untouched. isRecur is cleared only at the end, so the nested call fired
        /// by each Text assignment returns at once.
        /// </summary>
        private void ValidateInner(bool outer = false)
        {
            if (isRecur)
                return;

            isRecur = true;

            switch (_Validation)
            {
                case EValidationType.currency:
                    ValidateCurrency();
                    break;
                case EValidationType.currencyWithoutSymb:
                    ValidateCurrency(false, false);
                    break;
                case EValidationType.integerPositive:
                    this.ValideteInegerPositive(false);
                    break;
                case EValidationType.dateDialog:
                    this.ValidateDateDialog();
                    break;
                case EValidationType.integerPositiveAllowLeadingNull:
                    this.ValideteInegerPositive(true);
                    break;
                case EValidationType.datePassport:
                    this.ValidateDatePassport(outer);
                    break;
            }

            isRecur = false;
        }

        private void ValidateDateDialog()
        {
        }

        /// <summary>
        /// Rebuilds the text as up to two day digits, a dot, up to two month digits, a dot and up
        /// to four year digits. Dots are inserted automatically when a third digit arrives: typing
        /// 1203 gives 12.03, and selStart moves one place for each inserted dot.
        /// </summary>
        private void ValidateDatePassport(bool outer)
        {
            char dateSep = '.';
            string text = tiMain.Text;
            // Spaces are removed first. All other characters except digits and the dot are dropped
            // in the loop.
            text = text.Replace(" ", "");
            var selStart = this.GetTrueSelectStart(tiMain);
            var sb = new StringBuilder();
            int sepCount = 0;
            int d1 = 0;
            int d2 = 0;
            int d3 = 0;

            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (char.IsDigit(c))
                {
                    if (sepCount == 0)
                    {
                        if (d1 < 2)
                        {
                            d1++;
                            sb.Append(c);
                        }
                        else
                        {
                            // The digit that triggered the dot is not lost. The next if is not an
                            // else, so control falls through and the digit is added as the first
                            // month digit.
                            sb.Append(dateSep);
                            selStart++;
                            sepCount++;
                        }
                    }
                    if (sepCount == 1)
                    {
                        if (d2 < 2)
                        {
                            sb.Append(c);
                            d2++;
                        }
                        else
                        {
                            // The same fall-through applies here: the digit that closes the month
                            // becomes the first year digit.
                            sb.Append(dateSep);
                            selStart++;
                            sepCount++;
                        }
                    }
                    if (sepCount == 2)
                    {
                        // Year digits past the fourth are counted but dropped.
                        d3++;
                        if (d3 <= 4)
                            sb.Append(c);
                    }
                }
                else if (c == dateSep)
                {
                    // A typed dot ends the current part early, so 1.3 keeps single-digit parts.
                    // Dots beyond the second are dropped.
                    sepCount++;
                    if (sepCount <= 2)
                        sb.Append(c);
                }
            }

            string result = sb.ToString();

            // The text is parsed with d.M.yyyy only on blur or an explicit Validate call. Success
            // stores the date and pads the day and month, so 1.3 followed by a four-digit year
            // comes out as 01.03 and that year. Failure clears LastSetDate but leaves the text as
            // rebuilt.
            if (!tiMain.HasFocus || outer)
            {
                DateTime date;
                if(System.DateTime.TryParseExact(result, "d.M.yyyy",
                            null, DateTimeStyles.AllowInnerWhite, out date))
                {
                    _LastSetDate = date;
                    result = _LastSetDate.Value.ToString("dd.MM.yyyy");
                }
                else
                {
                    _LastSetDate = null;
                }
            }
            // This assignment re-enters ValidateInner through AfterTextChanged, which isRecur
            // turns into a no-op.
            tiMain.Text = result;

            // The cursor is restored by its count of digits and separators, not by raw index,
            // because the rebuilt text can differ in length from the old one.
            if (selStart != 0)
            {
                this.SetTrueSelectionStart(tiMain, selStart);
            }
            else
            {
                tiMain.SetSelection(0);
            }

        }

        /// <summary>
        /// Keeps digits only. Leading zeros are stripped only after focus is lost and only when the
        /// mode does not allow them, so on blur 0070 becomes 70 and 000 becomes empty.
        /// </summary>
        private void ValideteInegerPositive(bool allowLeadingNull)
        {
            string text = tiMain.Text;
            var selStart = this.GetTrueSelectStart(tiMain);
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];

                if (char.IsDigit(c))
                {
                    sb.Append(c);
                }
            }
            
            if (!this.tiMain.HasFocus && !allowLeadingNull)
            {
                DeleteLeadingNull(sb);
            }

            text = sb.ToString();
            tiMain.Text = text;

            if (selStart != 0)
            {
                this.SetTrueSelectionStart(tiMain, selStart);
            }
            else
            {
                tiMain.SetSelection(0);
            }
        }

        /// <summary>
        /// Normalizes a money amount. Both '.' and ',' become the locale's decimal separator, only
        /// the first separator is kept, and at most two digits may follow it. While focused the
        /// cleaned text is kept as typed; on blur it is completed. The currency symbol is appended
        /// after a space in both cases when addCurrencySymb is set.
        /// </summary>
        private void ValidateCurrency(bool addCurrencySymb = true, bool addZero = true)
        {
            char decSep = Locale.DecimalSeparator;
            string text = tiMain.Text;
            // The loop skips every character except digits and the separator, which is how the
            // suffix added on an earlier pass gets stripped.
            text = text.Replace('.', decSep).Replace(',', decSep);
            var selStart = this.GetTrueSelectStart(tiMain);
            var sb = new StringBuilder();
            int sepCount = 0;
            int beforCount = 0;
            bool exDecSep = false;
            // Stays true when no nonzero digit appears, including for empty text.
            bool allZero = true;

            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];

                if (char.IsDigit(c))
                {
                    if(c != '0')
                    {
                        allZero = false;
                    }
                    if (exDecSep)
                    {
                        sepCount++;
                        // sepCount counts every digit after the separator, including dropped ones.
                        // With ',' as the separator, 12,345 keeps 12,34.
                        if (sepCount <= 2)
                        {
                            sb.Append(c);
                        }
                    }
                    else
                    {
                        beforCount++;
                        sb.Append(c);
                    }
                }
                else if (c == decSep)
                {
                    if (!exDecSep)
                    {
                        exDecSep = true;
                        sb.Append(c);
                    }
                }
            }

            if (!this.tiMain.HasFocus)
            {
                // Blur completion, with ',' as the separator: all zeros or empty text becomes 0.
                // When addZero is set, 12,5 becomes 12,50. A trailing 12, loses its separator, ,5
                // becomes 0,50 and 007 becomes 7.
                if (allZero)
                {
                    // The cursor goes to the start because the text is replaced wholesale.
                    selStart = 0;
                    sb.Clear();
                    sb.Append('0');
                }
                else if (sb.Length == 0)
                {
                    sb.Append('0');
                }
                else
                {
                    if (sepCount == 1)
                    {
                        if(addZero)
                            sb.Append('0');
                    }
                    else if (sepCount == 0 & exDecSep)
                    {
                        sb.Remove(sb.Length - 1, 1);
                    }

                    if (exDecSep && sepCount > 0 && beforCount == 0)
                    {
                        sb.Insert(0, '0');
                    }

                    DeleteLeadingNull(sb);
                }
            }

            // The symbol is appended whether or not the editor has focus.
            text = addCurrencySymb ? sb.Append(" ").Append(Locale.CurrencySymbol).ToString() : sb.ToString();
            tiMain.Text = text;
            if (selStart != 0)
            {
                this.SetTrueSelectionStart(tiMain, selStart);
            }
            else
            {
                tiMain.SetSelection(0);
            }
        }

        /// <summary>
        /// Removes every leading '0'. If that leaves the text starting with ',', one zero is put
        /// back, so 0,5 stays 0,5. A text of only zeros becomes empty.
        /// </summary>
        private void DeleteLeadingNull(StringBuilder sb)
        {
            var not_null = -1;
            for (int j = 0; j < sb.Length; j++)
            {
                if (sb[j] != '0')
                    break;

                not_null = j;
            }
            if (not_null >= 0)
            {
                sb.Remove(0, not_null + 1);
                if(sb.Length > 0 && sb[0] == ',')
                {
                    sb.Insert(0, '0');
                }
            }
        }

        /// <summary>
        /// Counts the digits, '.' and ',' before the cursor. This count is a position that survives
        /// the removal of spaces, symbols and other characters: with the cursor after the 5 in '1
        /// 2,5', the count is 4.
        /// </summary>
        private int GetTrueSelectStart(EditText et)
        {
            var tselStart = 0;
            for (int i = 0; i < et.SelectionStart; i++)
            {
                if (char.IsDigit(et.Text[i]))
                {
                    tselStart++;
                }
                else if (et.Text[i] == '.')
                {
                    tselStart++;
                }
                else if (et.Text[i] == ',')
                {
                    tselStart++;
                }
            }
            return tselStart;
        }

        /// <summary>
        /// Maps the count back by walking the counted characters, and places the cursor at the
        /// count itself. That equals the character index as long as the formatted text has no other
        /// characters before that point. A count past the end lands after the last counted
        /// character, which is before any currency suffix.
        /// </summary>
        private void SetTrueSelectionStart(EditText et, int selStart)
        {
            var tselStart = 0;
            for (int i = 0; i < et.Text.Length; i++)
            {
                if (char.IsDigit(et.Text[i]) || et.Text[i] == '.' || et.Text[i] == ',')
                {
                    if (tselStart == selStart)
                    {
                        et.SetSelection(tselStart);
                        return;
                    }
                    tselStart++;
                }
            }
            et.SetSelection(tselStart);
        }

        /// <summary>
        /// Only a changed color triggers a retint.
        /// </summary>
        public void SetIconColorActive(Color color)
        {
            if (this.iconColorActive != color)
            {
                this.iconColorActive = color;
                this.UpdateIconColor();
            }
        }

        public void SetIconColor(Color color)
        {
            if(this.iconColor != color)
            {
                this.iconColor = color;
                this.UpdateIconColor();
            }
        }

        /// <summary>
        /// Applied with SrcAtop, so the color is drawn over the icon's opaque pixels, keeping its
        /// shape but replacing its own colors.
        /// </summary>
        private void UpdateIconColor()
        {
            Color c;
            if (this.tiMain.HasFocus)
            {
                c = this.iconColorActive;
            }
            else
            {
                c = this.iconColor;
            }
            this.ivIcon.SetColorFilter(c, PorterDuff.Mode.SrcAtop);
        }

        public string Hint
        {
            get
            {
                return this.tiLayout.Hint;
            }
            set
            {
                this.tiLayout.Hint = value;
            }
        }

        /// <summary>
        /// Uses Gone rather than Invisible, so the hidden label takes up no layout space.
        /// </summary>
        public bool HideDescription
        {
            get{ return _HideDescription; }
            set
            {
                if (_HideDescription != value)
                {
                    _HideDescription = value;
                    if (_HideDescription)
                    {
                        this.tvDescription.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        this.tvDescription.Visibility = ViewStates.Visible;
                    }
                }
            }
        }

        public string Description
        {
            get { return this.tvDescription.Text; }
            set { this.tvDescription.Text = value; }
        }

        public string Text
        {
            get { return this.tiMain.Text; }
            set { this.tiMain.Text = value; }
        }

        public EditText TextView
        {
            get { return tiMain; }
        }

        /// <summary>
        /// The comparison is by reference, so an equal but distinct drawable is still set.
        /// </summary>
        public Drawable Img
        {
            get { return this.ivIcon.Drawable; }
            set { if (ivIcon.Drawable != value) { ivIcon.SetImageDrawable(value); } }
        }

        /// <summary>
        /// Saves the children into this view's own SparseArray inside its SavedState, together with
        /// the dialog flag, the last date, the file path and the focus.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            var savedState = new SavedState(base.OnSaveInstanceState());
            savedState.ChildenStates = new SparseArray();
            for (int i = 0; i < this.ChildCount; ++i)
            {
                GetChildAt(i).SaveHierarchyState(savedState.ChildenStates);
            }
            // Only whether the dialog was open is saved, not the dialog itself, so restore can
            // open a fresh one.
            savedState.ShowDialog = this.datePickerDialog != null;
            savedState.LastSetDate = this.LastSetDate;
            savedState.LastFilePath = this.LastFilePath;
            savedState.Focused = tiMain.HasFocus;

            return savedState;
        }

        /// <summary>
        /// Children are restored first, so a reopened date dialog is seeded from the restored text.
        /// Focus is requested only after the base state is restored.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var ss = state as SavedState;
            if(ss != null)
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    GetChildAt(i).RestoreHierarchyState(ss.ChildenStates);
                }
                if (ss.ShowDialog)
                {
                    ShowDateDialog();
                }
                this._LastSetDate = ss.LastSetDate;
                this.LastFilePath = ss.LastFilePath;

                base.OnRestoreInstanceState(ss.SuperState);
                if (ss.Focused)
                {
                    this.tiMain.RequestFocus();
                }
                ss.Dispose();
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }
        }

        /// <summary>
        /// Stops the default dispatch to children, so their state goes only through this view's
        /// SavedState. Several instances whose children share view IDs then don't overwrite each
        /// other in the window's shared container.
        /// </summary>
        protected override void DispatchSaveInstanceState(SparseArray container)
        {
            this.DispatchFreezeSelfOnly(container);
        }

        protected override void DispatchRestoreInstanceState(SparseArray container)
        {
            this.DispatchThawSelfOnly(container);
        }

        /// <summary>
        /// Parcelable state for this view. The reading constructor must read the fields in the same
        /// order WriteToParcel writes them.
        /// </summary>
        private class SavedState : View.BaseSavedState
        {
            public SparseArray ChildenStates;
            public bool ShowDialog;
            public string LastFilePath;
            public DateTime? LastSetDate;
            public bool Focused;

            public SavedState(IParcelable superState) : base(superState)
            {
                
            }

            public SavedState(Parcel source, ClassLoader classLoader) : base(source)
            {
                ChildenStates = source.ReadSparseArray(classLoader);
                ShowDialog = source.ReadInt() > 0 ? true : false;
                LastFilePath = source.ReadString();
                var val = source.ReadLong();
                // Zero stands for no date, matching the write side.
                this.LastSetDate = val == 0 ? default(DateTime?) : DateTime.FromBinary(val);
                Focused = source.ReadInt() > 0 ? true : false;
            }

            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteSparseArray(ChildenStates);
                dest.WriteInt(this.ShowDialog ? 1 : 0);
                dest.WriteString(LastFilePath);
                // DateTime.ToBinary keeps the date's Kind; a missing date is written as 0.
                dest.WriteLong(this.LastSetDate.HasValue ? this.LastSetDate.Value.ToBinary() : 0);
                dest.WriteInt(this.Focused ? 1 : 0);
            }

            /// <summary>
            /// Disposes the child-state array. OnRestoreInstanceState triggers this through
            /// ss.Dispose once it has used the state.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    if (ChildenStates != null)
                    {
                        ChildenStates.Dispose();
                        ChildenStates = null;
                    }
                }
            }

            /// <summary>
            /// Android looks up a static CREATOR field to rebuild the state from a parcel;
            /// ExportField exposes this method's result as that field.
            /// </summary>
            [ExportField("CREATOR")]
            static ClassLoaderCreator InitializeCreator()
            {
                return new ClassLoaderCreator();
            }
        }

        /// <summary>
        /// Creator behind CREATOR. The overload without a loader passes null on to SavedState.
        /// </summary>
        class ClassLoaderCreator
            : Java.Lang.Object, IParcelableClassLoaderCreator
        {
            public Java.Lang.Object CreateFromParcel(Parcel source)
            {
                return new SavedState(source, null);
            }

            public Java.Lang.Object CreateFromParcel(Parcel source, ClassLoader loader)
            {
                return new SavedState(source, loader);
            }

            public Java.Lang.Object[] NewArray(int size)
            {
                return new SavedState[size];
            }
        }

        /// <summary>
        /// Detaches every handler attached in InitFields before disposing the view wrappers,
        /// disposes any open date picker, and clears all three public events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (tvDescription != null)
                {
                    tvDescription.Dispose();
                    tvDescription = null;
                }
                if (tiMain != null)
                {
                    tiMain.FocusChange -= TextFocusChange;
                    tiMain.AfterTextChanged -= TiMain_AfterTextChanged;
                    tiMain.EditorAction -= TiMain_EditorAction;
                    tiMain.Dispose();
                    tiMain = null;
                }
                if (ivIcon != null)
                {
                    ivIcon.Dispose();
                    ivIcon = null;
                }
                if (tiLayout != null)
                {
                    tiLayout.Dispose();
                    tiLayout = null;
                }
                if (container != null)
                {
                    container.Click -= Container_Click;
                    container.Dispose();
                    container = null;
                }
                if(imgContView != null)
                {
                    imgContView.Dispose();
                    imgContView = null;
                }
                if (datePickerDialog != null)
                {
                    datePickerDialog.Dispose();
                    datePickerDialog = null;
                }
                this.OnChoseFileNeedShow = null;
                this.OnChoseError = null;
                this.EditorAction = null;
            }
        }

    }
}
