/*
 * A form field that looks like a labelled input but takes its value from a list shown in a dialog.
 * Init inflates the child layout and caches its views, and the attribute constructors then apply
 * XML attributes through SetAttrs. A tap released to the right of the icon column opens the
 * dialog. A choice goes through SetSelectedIndex, which updates the shown text and raises the
 * change event, while OnSelectIndex is raised for every pick. Focus changes recolour the icon and
 * hint, and the selected index, the children's states and whether the dialog was open are carried
 * through instance-state saving.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Runtime;
using Java.Lang;
using Android.Util;
using Android.Views.InputMethods;
using System.Collections.Generic;
using Android.OS;

namespace FenreLio.Droid
{
    /// <summary>
    /// The registered Java name lets layout XML refer to the control by that name.
    /// </summary>
    [Register("ru.calrerix.app.lk.FieldInputSpinner")]
    public class FieldInputSpinner : LinearLayout
    {
        /// <summary>
        /// Child views found in the inflated layout. They are set only by Init, which the
        /// JNI-handle constructor does not call.
        /// </summary>
        TextView descriptionView, hintView, mainText;
        ImageView ivIcon;
        LinearLayout container;
        RelativeLayout imgContView;
        /// <summary>
        /// Icon colours for the unfocused and focused states. defaultHintColor is the gray used for
        /// the hint when no hintColor attribute was given.
        /// </summary>
        Color iconColor = Color.Black, iconColorActive = Color.Black, defaultHintColor;
        /// <summary>
        /// Left offset shared by the hint, the description and the icon column. It starts at 70 dp
        /// converted to pixels and is replaced by the textMarginLeft attribute.
        /// </summary>
        int textMarginLeft;
        /// <summary>
        /// Null means the attribute was not given, and UpdateIconAndHintColors then falls back to
        /// another colour.
        /// </summary>
        Color? hintColor, hintColorActive;
        bool _HideDescription, _HideImage;

        /// <summary>
        /// The list dialog while it is open, null when closed. This stops a second dialog from
        /// being built and tells OnSaveInstanceState whether to reopen it.
        /// </summary>
        AlertDialog dialog;

        
        public delegate void OnSeletedIndexChange(FieldInputSpinner sender, int newIndex);
        /// <summary>
        /// Raised by SetSelectedIndex only when the index changes to one inside the item list.
        /// </summary>
        public event OnSeletedIndexChange OnSelectedIndexChange;
        /// <summary>
        /// Raised after every pick in the dialog, including a pick of the item already selected.
        /// </summary>
        public event OnSeletedIndexChange OnSelectIndex;

        public FieldInputSpinner(Context context) : base(context)
        {
            Init();
        }

        public FieldInputSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public FieldInputSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public FieldInputSpinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
            SetAttrs(context, attrs);
        }

        /// <summary>
        /// Used by the runtime to wrap an existing Java object. Init is not called here, so the
        /// child-view fields stay null.
        /// </summary>
        protected FieldInputSpinner(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Inflates the layout into this view and looks up the child views by id. It also makes the
        /// whole control focusable and clickable, so a touch can give it focus and the focus
        /// handler can recolour it.
        /// </summary>
        void Init()
        {
            LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.fieldinputspinner, this);
            descriptionView = FindViewById<TextView>(Resource.Id.idTextViewDescription);
            hintView = FindViewById<TextView>(Resource.Id.idTextViewHint);
            ivIcon = FindViewById<ImageView>(Resource.Id.idImageViewIcon);
            container = FindViewById<LinearLayout>(Resource.Id.idContLayout);
            imgContView = FindViewById<RelativeLayout>(Resource.Id.idRltImgCont);
            mainText = FindViewById<TextView>(Resource.Id.idTextViewText);
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
            defaultHintColor = Context.Resources.GetColor(Resource.Color.color_gray);
            textMarginLeft = (int)FenreLio.Convert.DpToPx(70);

            FocusChange += Container_FocusChange;
        }

        /// <summary>
        /// When the finger lifts, the control takes focus. The list opens only when the X position,
        /// relative to this view, lies past the width of the icon container, so a tap on the icon
        /// only focuses. The event still goes to the base handler afterwards.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                RequestFocus();
                if (e.GetAxisValue(Axis.X) > imgContView.Width)
                    ShowListDialog();
            }
            return base.OnTouchEvent(e);
        }

        private void Container_FocusChange(object sender, FocusChangeEventArgs e)
        {
            UpdateIconAndHintColors();
        }

        void ShowListDialog()
        {
            // Building only when no dialog exists keeps repeated taps from stacking dialogs.
            if (dialog is null)
            {
                // A style of 0 lets the builder use the context's default dialog theme. Below API
                // level 21, the AlertDialogThemeLow style is used instead.
                int style = 0;
                if ((int)Android.OS.Build.VERSION.SdkInt < 21)
                    style = Resource.Style.AlertDialogThemeLow;

                using (var builder = new AlertDialog.Builder(Context, style))
                {
                    // The title is DefaultText, the same text shown while nothing is selected.
                    builder.SetTitle(DefaultText);

                    var adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItemSingleChoice);

                    // The adapter gets the items present at this moment. A later SetItems does not
                    // change a dialog that is already open.
                    adapter.AddAll(listItems);
                    // Cancel disposes the dialog and clears the field, so the next tap builds a
                    // new dialog.
                    builder.SetNegativeButton(Resource.String.cancel, (s, e) =>
                    {
                        if (dialog != null)
                        {
                            dialog.Dispose();
                            dialog = null;
                        }
                    });

                    // w.Which is the tapped row, which is also the index into listItems. The field
                    // is cleared before OnSelectIndex is raised, so a handler already sees the
                    // dialog as closed.
                    builder.SetAdapter(adapter, (d, w) =>
                    {
                        SetSelectedIndex(w.Which);
                        dialog = null;
                        OnSelectIndex?.Invoke(this, w.Which);
                    });
                    dialog = builder.Show();

                    // The cancel button and the title are recoloured after Show, because the
                    // dialog's button and title views are looked up on the shown dialog.
                    Color color = Context.Resources.GetColor(Resource.Color.color_whiteblue);
                    using (var t = dialog.GetButton((int)DialogButtonType.Negative))
                        t?.SetTextColor(color);

                    // The title is looked up by the platform's alertTitle id. The lookup may
                    // return null, which the checks below allow for.
                    using (var titleView = dialog.FindViewById<TextView>(this.Resources.GetIdentifier("alertTitle", "id", "android")))
                    {
                        if (titleView != null)
                            titleView.Gravity = GravityFlags.Center;
                        titleView?.SetTextColor(color);
                    }

                    // Dismissal through a cancel, such as back press, resets the dialog field the
                    // same way the cancel button does.
                    dialog.CancelEvent += (s, e) =>
                    {
                        if (dialog != null)
                        {
                            dialog.Dispose();
                            dialog = null;
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Reads each attribute set in XML, in the order the typed array reports them, and applies
        /// it to the matching child view. Colour attributes recompute the current icon and hint
        /// colours at once, so the result does not depend on which colour attribute comes first.
        /// </summary>
        void SetAttrs(Context context, IAttributeSet attrs)
        {
            using (var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes, 0, 0))
            {
                var count = a.IndexCount;
                for (var i = 0; i < count; ++i)
                {
                    var attr = a.GetIndex(i);
                    switch (attr)
                    {
                        case Resource.Styleable.CustomAttributes_hint:
                            hintView.Text = a.GetString(attr);
                            break;
                        case Resource.Styleable.CustomAttributes_hintSize:
                            // The dimension is read in pixels, so the size is set in pixel units,
                            // with the current size as the fallback.
                            hintView.SetTextSize(ComplexUnitType.Px, a.GetDimension(attr, hintView.TextSize));
                            break;
                        case Resource.Styleable.CustomAttributes_hintColor:
                            hintColor = a.GetColor(attr, Color.Black.ToArgb());
                            UpdateIconAndHintColors();
                            break;
                        case Resource.Styleable.CustomAttributes_hintColorActive:
                            hintColorActive = a.GetColor(attr, Color.Black.ToArgb());
                            UpdateIconAndHintColors();
                            break;
                        case Resource.Styleable.CustomAttributes_description:
                            descriptionView.Text = a.GetString(attr);
                            break;
                        case Resource.Styleable.CustomAttributes_descriptionSize:
                            descriptionView.SetTextSize(ComplexUnitType.Px, a.GetDimension(attr, descriptionView.TextSize));
                            break;
                        case Resource.Styleable.CustomAttributes_descriptionMarginLeft:
                            ((LinearLayout.LayoutParams)descriptionView.LayoutParameters).LeftMargin = a.GetLayoutDimension(attr, 0);
                            break;
                        case Resource.Styleable.CustomAttributes_text:
                            // Goes through the DefaultText setter, so the main text shows this
                            // value while no item is selected.
                            DefaultText = a.GetString(attr);
                            break;
                        // One value shifts the hint and the description to the right and sets the
                        // icon container to the same width, so both text lines start beside the
                        // icon column.
                        case Resource.Styleable.CustomAttributes_textMarginLeft:
                            textMarginLeft = (int)a.GetDimension(attr, textMarginLeft);
                            ((LinearLayout.LayoutParams)hintView.LayoutParameters).LeftMargin = textMarginLeft;
                            ((LinearLayout.LayoutParams)descriptionView.LayoutParameters).LeftMargin = textMarginLeft;
                            ((LinearLayout.LayoutParams)imgContView.LayoutParameters).Width = textMarginLeft;
                            break;
                        case Resource.Styleable.CustomAttributes_textColor:
                            mainText.SetTextColor(a.GetColor(attr, Color.Black.ToArgb()));
                            break;
                        case Resource.Styleable.CustomAttributes_textSize:
                            mainText.SetTextSize(ComplexUnitType.Px, a.GetDimension(attr, mainText.TextSize));
                            break;
                        case Resource.Styleable.CustomAttributes_imgSrc:
                            using (var drawable = a.GetDrawable(attr))
                                ivIcon.SetImageDrawable(drawable);
                            break;
                        case Resource.Styleable.CustomAttributes_srcCompat:
                            // 0 is the fallback when the attribute holds no resource id.
                            int res = a.GetResourceId(attr, 0);
                            ivIcon.SetImageResource(res);
                            break;
                        case Resource.Styleable.CustomAttributes_imgWidth:
                            // A fallback of -1 matches the MATCH_PARENT value of layout
                            // parameters.
                            ivIcon.LayoutParameters.Width = (int)a.GetDimension(attr, -1);
                            break;
                        case Resource.Styleable.CustomAttributes_imgHeight:
                            ivIcon.LayoutParameters.Height = (int)a.GetDimension(attr, -1);
                            break;
                        case Resource.Styleable.CustomAttributes_hideDescription:
                            // Uses the HideDescription setter, so the visibility follows the flag.
                            HideDescription = a.GetBoolean(attr, _HideDescription);
                            break;
                        case Resource.Styleable.CustomAttributes_imgPaddingTop:
                            // Each padding case replaces one side and keeps the current values of
                            // the other three.
                            int top = a.GetLayoutDimension(attr, ivIcon.PaddingTop);
                            ivIcon.SetPadding(ivIcon.PaddingLeft, top, ivIcon.PaddingRight, ivIcon.PaddingBottom);
                            break;
                        case Resource.Styleable.CustomAttributes_imgPaddingBottom:
                            int bottom = a.GetLayoutDimension(attr, ivIcon.PaddingBottom);
                            ivIcon.SetPadding(ivIcon.PaddingLeft, ivIcon.PaddingTop, ivIcon.PaddingRight, bottom);
                            break;
                        case Resource.Styleable.CustomAttributes_imgContWidth:
                            int contWidth = a.GetLayoutDimension(attr, ivIcon.PaddingBottom);
                            imgContView.LayoutParameters.Width = contWidth;
                            break;
                        case Resource.Styleable.CustomAttributes_imgPaddingRight:
                            int right = a.GetLayoutDimension(attr, ivIcon.PaddingRight);
                            ivIcon.SetPadding(ivIcon.PaddingLeft, ivIcon.PaddingTop, right, ivIcon.PaddingBottom);
                            break;
                        case Resource.Styleable.CustomAttributes_imgPaddingLeft:
                            int left = a.GetLayoutDimension(attr, ivIcon.PaddingRight);
                            ivIcon.SetPadding(left, ivIcon.PaddingTop, ivIcon.PaddingRight, ivIcon.PaddingBottom);
                            break;
                        case Resource.Styleable.CustomAttributes_textPaddingLeft:
                            int textLeft = a.GetLayoutDimension(attr, ivIcon.PaddingRight);
                            mainText.SetPadding(textLeft, mainText.PaddingTop, mainText.PaddingRight, mainText.PaddingBottom);
                            break;
                        case Resource.Styleable.CustomAttributes_iconColor:
                            // The colour setters recolour only when the new value differs from the
                            // stored one.
                            SetIconColor(a.GetColor(attr, iconColor.ToArgb()));
                            break;
                        case Resource.Styleable.CustomAttributes_iconColorActive:
                            SetIconColorActive(a.GetColor(attr, iconColorActive.ToArgb()));
                            break;
                        case Resource.Styleable.CustomAttributes_contPaddingLeft:
                            int contLeft = a.GetLayoutDimension(attr, container.PaddingLeft);
                            container.SetPadding(contLeft, container.PaddingTop, container.PaddingRight, container.PaddingBottom);
                            break;
                        case Resource.Styleable.CustomAttributes_contPaddingRight:
                            int contRight = a.GetLayoutDimension(attr, container.PaddingRight);
                            container.SetPadding(container.PaddingLeft, container.PaddingTop, contRight, container.PaddingBottom);
                            break;
                        default:
                            break;
                    }
                }
                // Returns the typed array to the framework before the using block releases its
                // wrapper.
                a.Recycle();
            }
        }

        /// <summary>
        /// Child views save into a private SparseArray carried inside this state, not into the
        /// shared container, because dispatch is limited to this view below. Several of these
        /// controls on one screen share the same child ids and would otherwise overwrite each
        /// other's entries. The open-dialog flag and the selected index travel with it.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            var rtn = new SavedState(base.OnSaveInstanceState());
            rtn.ChildenStates = new SparseArray();
            for (var i = 0; i < this.ChildCount; i++)
                GetChildAt(i).SaveHierarchyState(rtn.ChildenStates);

            rtn.showDialog = dialog != null;
            rtn.selectedIndex = this.SelectedIndex;
            return rtn;
        }
        /// <summary>
        /// Restores the children from the private array, then the index, then reopens the dialog if
        /// it was open when saved. The base state is restored last, from SuperState. Any state that
        /// is not a SavedState goes straight to the base class.
        /// </summary>
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var savedState = state as SavedState;
            if (savedState != null)
            {
                for (var i = 0; i < this.ChildCount; i++)
                    GetChildAt(i).RestoreHierarchyState(savedState.ChildenStates);
                // Goes through SetSelectedIndex, so the text updates and OnSelectedIndexChange
                // fires if the index differs. If the item list is still empty, the index is kept
                // but DefaultText is shown.
                this.SelectedIndex = savedState.selectedIndex;

                // The reopened dialog is built from whatever items are in listItems at this
                // moment.
                if (savedState.showDialog)
                    ShowListDialog();

                base.OnRestoreInstanceState(savedState.SuperState);
                savedState.Dispose();
            }
            else
                base.OnRestoreInstanceState(state);
        }
        /// <summary>
        /// Freezing and thawing only this view keeps the children out of the shared container.
        /// Their state travels in SavedState instead.
        /// </summary>
        protected override void DispatchSaveInstanceState(SparseArray container)
        {
            DispatchFreezeSelfOnly(container);
        }
        protected override void DispatchRestoreInstanceState(SparseArray container)
        {
            DispatchThawSelfOnly(container);
        }

        /// <summary>
        /// Holds the extra values passed from OnSaveInstanceState to OnRestoreInstanceState.
        /// </summary>
        class SavedState : BaseSavedState
        {
            public SparseArray ChildenStates;
            public bool showDialog;
            public int selectedIndex;
            public SavedState(IParcelable superState) : base(superState) { }

            /// <summary>
            /// Releases the child-state array wrapper together with this state.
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
        }

        /// <summary>
        /// Does nothing when the colour is unchanged. Otherwise it stores the colour and recolours
        /// for the current focus.
        /// </summary>
        public void SetIconColorActive(Color color)
        {
            if (iconColorActive != color)
            {
                this.iconColorActive = color;
                UpdateIconAndHintColors();
            }
        }

        /// <summary>
        /// Same as SetIconColorActive, but for the unfocused colour.
        /// </summary>
        public void SetIconColor(Color color)
        {
            if (iconColor != color)
            {
                this.iconColor = color;
                UpdateIconAndHintColors();
            }
        }

        /// <summary>
        /// When focused, the icon uses iconColorActive and the hint uses hintColorActive, or
        /// iconColorActive if that was never set. When unfocused, the icon uses iconColor and the
        /// hint uses hintColor, or the gray default. SrcAtop tints only the drawable's opaque
        /// pixels and keeps its transparency.
        /// </summary>
        private void UpdateIconAndHintColors()
        {
            Color icoColor, hntColor;
            if (this.HasFocus)
            {
                icoColor = iconColorActive;
                hntColor = hintColorActive.HasValue ? hintColorActive.Value : iconColorActive;
            }
            else 
            {
                icoColor = iconColor;
                hntColor = hintColor.HasValue ? hintColor.Value : defaultHintColor;
            }

            ivIcon.SetColorFilter(icoColor, PorterDuff.Mode.SrcAtop);
            hintView.SetTextColor(hntColor);
        }

        /// <summary>
        /// Gone removes the description from layout so it takes no space. Setting the current value
        /// again does nothing.
        /// </summary>
        public bool HideDescription
        {
            get => _HideDescription;
            set
            {
                if (_HideDescription != value)
                {
                    _HideDescription = value;
                    if (_HideDescription)
                        descriptionView.Visibility = ViewStates.Gone;
                    else
                        descriptionView.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Hides or shows the whole icon container, not only the image.
        /// </summary>
        public bool HideImage
        {
            get => _HideImage;
            set
            {
                if (_HideImage != value)
                {
                    _HideImage = value;
                    if (_HideImage)
                        imgContView.Visibility = ViewStates.Gone;
                    else
                        imgContView.Visibility = ViewStates.Visible;
                }
            }
        }
        public string Description
        {
            get => descriptionView.Text;
            set => descriptionView.Text = value;
        }

        public void SetTextGravity(GravityFlags gravity)
        {
            hintView.Gravity = gravity;
            mainText.Gravity = gravity;
            descriptionView.Gravity = gravity;
        }

        public void SetMaxLines(int max)
        {
            mainText.SetMaxLines(max);
        }

        /// <summary>
        /// Skips the call when the same drawable instance is already set.
        /// </summary>
        public Drawable Img
        {
            get => ivIcon.Drawable;
            set
            {
                if (ivIcon.Drawable != value)
                {
                    ivIcon.SetImageDrawable(value);
                }

            }
        }

        /// <summary>
        /// -1 means nothing is selected. Writes to SelectedIndex go through SetSelectedIndex.
        /// </summary>
        int _SelectedIndex = -1;
        public int SelectedIndex { get => _SelectedIndex; set => SetSelectedIndex(value); }

        string _DefaultText = "";
        /// <summary>
        /// Serves as both the placeholder text and the dialog title. Setting it updates the main
        /// text only while the index is negative.
        /// </summary>
        string DefaultText
        {
            get => _DefaultText;
            set
            {
                _DefaultText = value;
                if (SelectedIndex < 0)
                    mainText.Text = _DefaultText;
            }
        }
        /// <summary>
        /// Equal indexes return at once. A new index is stored before the range check, so an
        /// out-of-range value is kept but shows DefaultText and raises no event. Example with three
        /// items: 3 or -1 show DefaultText, while 1 shows the second item and raises
        /// OnSelectedIndexChange.
        /// </summary>
        void SetSelectedIndex(int idx)
        {
            if (_SelectedIndex == idx)
                return;

            _SelectedIndex = idx;
            if (_SelectedIndex < 0 || _SelectedIndex >= listItems.Count)
            {
                mainText.Text = DefaultText;
                return;
            }
            mainText.Text = listItems[idx];
            OnSelectedIndexChange?.Invoke(this, _SelectedIndex);
        }
        /// <summary>
        /// Null when the index is negative or beyond the current list.
        /// </summary>
        public string SelectedValue
        {
            get
            {
                if (_SelectedIndex >= 0 && _SelectedIndex < listItems.Count)
                    return listItems[_SelectedIndex];
                else
                    return null;
            }
        }

        List<string> listItems = new List<string>();
        /// <summary>
        /// Replaces the list contents in place. The selected index and the shown text stay as they
        /// are, and an open dialog keeps the items its adapter was filled with.
        /// </summary>
        public void SetItems(List<string> items)
        {
            listItems.Clear();
            listItems.AddRange(items);
        }

        /// <summary>
        /// Detaches the focus handler, disposes the child view wrappers and any open dialog, and
        /// clears both events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                FocusChange -= Container_FocusChange;

                if (!(descriptionView is null))
                {
                    descriptionView.Dispose();
                    descriptionView = null;
                }

                if (!(ivIcon is null))
                {
                    ivIcon.Dispose();
                    ivIcon = null;
                }

                if (!(container is null))
                {
                    container.Dispose();
                    container = null;
                }

                if (!(imgContView is null))
                {
                    imgContView.Dispose();
                    imgContView = null;
                }

                if (!(hintView is null))
                {
                    hintView.Dispose();
                    hintView = null;
                }

                if (!(mainText is null))
                {
                    mainText.Dispose();
                    mainText = null;
                }

                if (!(dialog is null))
                {
                    dialog.Dispose();
                    dialog = null;
                }
                OnSelectedIndexChange = null;
                OnSelectIndex = null;
            }
        }
    }
}
