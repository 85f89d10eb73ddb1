/*
 * A bar showing a month range as two underlined month.year labels plus a close button. Taps on the
 * container, the two labels and the close button are re-raised as events with this control as
 * sender. The StartDate and EndDate setters update their labels and keep the range ordered by
 * moving the other end along. Both dates are kept across instance-state saving through a
 * parcelable SavedState.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Runtime;
using Java.Lang;
using Android.Util;
using Android.Views.InputMethods;
using Android.OS;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.FloatingDateRange")]
    public class FloatingDateRange : LinearLayout
    {
        View container;
        TextView dateStartView, dateEndView;
        View closeButton;

        /// <summary>
        /// Raised for taps on the inner container, with this control as sender.
        /// </summary>
        public event EventHandler Click;

        DateTime _StartDate;
        DateTime _EndDate;

        public event EventHandler CloseClick;
        public event EventHandler StartDateClick;
        public event EventHandler EndDateClick;

        public FloatingDateRange(Context context) : base(context)
        {
            InitFields();
        }

        public FloatingDateRange(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitFields();
            SetAttrs(context, attrs);
        }

        public FloatingDateRange(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitFields();
            SetAttrs(context, attrs);
        }

        public FloatingDateRange(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitFields();
            SetAttrs(context, attrs);
        }

        protected FloatingDateRange(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Inflates the layout, hooks each child's click to a forwarding handler, and turns on
        /// underlining for both date labels.
        /// </summary>
        void InitFields()
        {
            LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.floatingDateRange, this);
            container = FindViewById<View>(Resource.Id.idContLayout);
            container.Click += Cont_Click;
            dateStartView = FindViewById<TextView>(Resource.Id.idTextViewDateStart);
            dateEndView = FindViewById<TextView>(Resource.Id.idTextViewDateEnd);
            dateStartView.Click += DateStart_Click;
            dateEndView.Click += DateEnd_Click;
            dateStartView.PaintFlags |= PaintFlags.UnderlineText;
            dateEndView.PaintFlags |= PaintFlags.UnderlineText;

            closeButton = FindViewById<View>(Resource.Id.imageViewClose);
            closeButton.Click += CloseButton_Click;
        }

        private void DateEnd_Click(object sender, EventArgs e)
        {
            EndDateClick?.Invoke(this, e);
        }

        private void DateStart_Click(object sender, EventArgs e)
        {
            StartDateClick?.Invoke(this, e);
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            CloseClick?.Invoke(this, e);
        }

        private void Cont_Click(object sender, EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        /// <summary>
        /// Obtains the custom attribute array and recycles it without reading any attribute, so XML
        /// attributes change nothing on this control.
        /// </summary>
        void SetAttrs(Context context, IAttributeSet attrs)
        {
            using (var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes, 0, 0))
            {
                a.Recycle();
            }
        }
        /// <summary>
        /// Carries both dates through a parcel. The order in WriteToParcel must match the reading
        /// constructor: base state, then start, then end.
        /// </summary>
        class SavedState : BaseSavedState
        {
            public DateTime startDate;
            public DateTime endDate;
            public SavedState(IParcelable superState) : base(superState) { }
            private SavedState(Parcel src) : base(src)
            {
                // ToBinary and FromBinary round-trip the tick count together with the DateTime
                // kind in one long.
                startDate = DateTime.FromBinary(src.ReadLong());
                endDate = DateTime.FromBinary(src.ReadLong());
            }

            public override void WriteToParcel(Parcel dest, [Android.Runtime.GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteLong(startDate.ToBinary());
                dest.WriteLong(endDate.ToBinary());
            }

            /// <summary>
            /// Android looks up the static CREATOR field to rebuild the state from a parcel.
            /// ExportField publishes this method's result under that name.
            /// </summary>
            [Java.Interop.ExportField("CREATOR")]
            static SavedStateCreator InitializeCreator()
            {
                return new SavedStateCreator();
            }

            class SavedStateCreator : Java.Lang.Object, IParcelableClassLoaderCreator
            {
                public Java.Lang.Object CreateFromParcel(Parcel source)
                {
                    return new SavedState(source);
                }

                /// <summary>
                /// The class loader is not used, so both overloads read the parcel the same way.
                /// </summary>
                public Java.Lang.Object CreateFromParcel(Parcel source, ClassLoader loader)
                {
                    return new SavedState(source);
                }

                public Java.Lang.Object[] NewArray(int size)
                {
                    return new SavedState[size];
                }
            }
        }
        /// <summary>
        /// The label is a two-digit month, a dot and a four-digit year, so month 3 of year 987
        /// shows as 03.0987. A start after the end moves the end to it. The EndDate setter then
        /// finds the range ordered and stops, so the two setters do not keep calling each other.
        /// </summary>
        public DateTime StartDate
        {
            get => _StartDate;
            set
            {
                _StartDate = value;
                dateStartView.Text = string.Format("{0:00}", value.Month) + "."
                    + string.Format("{0:0000}", value.Year);
                // The comparison uses the full DateTime, day and time included, even though the
                // label shows only month and year.
                if (_EndDate < _StartDate)
                    EndDate = _StartDate;
            }
        }
        /// <summary>
        /// Mirrors StartDate: an end before the start pulls the start down to it.
        /// </summary>
        public DateTime EndDate
        {
            get => _EndDate;
            set
            {
                _EndDate = value;
                dateEndView.Text = string.Format("{0:00}", value.Month) + "."
                    + string.Format("{0:0000}", value.Year);
                if (_EndDate < _StartDate) 
                    StartDate = _EndDate;
            }
        }

        /// <summary>
        /// Both dates are DateTime.MinValue until set, and that value is saved as it is.
        /// </summary>
        protected override IParcelable OnSaveInstanceState()
        {
            var savedState = new SavedState(base.OnSaveInstanceState());
            savedState.startDate = StartDate;
            savedState.endDate = EndDate;
            return savedState;
        }
        protected override void OnRestoreInstanceState(IParcelable state)
        {
            var savedState = state as SavedState;
            if (savedState != null)
            {
                base.OnRestoreInstanceState(savedState.SuperState);
                // Start is set first. If it lies after the current end, it moves the end too, and
                // the next EndDate assignment then writes the saved end. A saved pair that was
                // ordered comes back unchanged.
                StartDate = savedState.startDate;
                EndDate = savedState.endDate;
                savedState.Dispose();
            }
            else
                base.OnRestoreInstanceState(state);
        }

        /// <summary>
        /// Unhooks each child's click handler before disposing its wrapper, then clears all four
        /// events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!(container is null))
                {
                    container.Click -= Cont_Click;
                    container.Dispose();
                    container = null;
                }
                if (!(dateStartView is null))
                {
                    dateStartView.Click -= DateStart_Click;
                    dateStartView.Dispose();
                    dateStartView = null;
                }
                if (!(dateEndView is null))
                {
                    dateEndView.Click -= DateEnd_Click;
                    dateEndView.Dispose();
                    dateEndView = null;
                }
                if (!(closeButton is null))
                {
                    closeButton.Click -= CloseButton_Click;
                    closeButton.Dispose();
                    closeButton = null;
                }
                Click = null;
                CloseClick = null;
                StartDateClick = null;
                EndDateClick = null;
            }
        }
    }
}
