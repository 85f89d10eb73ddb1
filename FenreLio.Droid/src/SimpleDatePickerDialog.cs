/*
 * A dialog for picking only a year and a month. The constructor inflates the layout, hands it to a
 * SimpleDatePickerDelegate that holds the current values, and routes both buttons to OnClick.
 * Pressing OK reads year and month from the delegate and reports them to the IOnDateSetListener
 * given at construction and to OnDateSet subscribers, either of which may be absent. The values
 * are saved under the year and month keys and restored by running Init again.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;


namespace FenreLio.Droid {
    public class SimpleDatePickerDialog : AlertDialog, IDialogInterfaceOnClickListener, SimpleDatePickerDelegate.OnDateChangedListener {

        readonly static string YEAR = "year";
        readonly static string MONTH = "month";

        SimpleDatePickerDelegate mSimpleDatePickerDelegate;
        /// <summary>
        /// Null when the constructor without a listener is used; then only OnDateSet subscribers
        /// are told of the chosen date.
        /// </summary>
        IOnDateSetListener mDateSetListener;

        public interface IOnDateSetListener {
            void OnDateSet(int year, int monthOfYear);
        }

        // Delegation callback type.
        public delegate void OnDateSetEvent(int year, int monthOfYear);
        // Public delegation callback
        public event OnDateSetEvent OnDateSet;


        /// <summary>
        /// Theme 0 leaves the choice of theme to the base AlertDialog.
        /// </summary>
        public SimpleDatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear)
            : this(context, 0, listener, year, monthOfYear) { }

        public SimpleDatePickerDialog(Context context, int theme, int year, int monthOfYear)
            : this(context, theme, null, year, monthOfYear) { }

        public SimpleDatePickerDialog(Context context, int theme, IOnDateSetListener listener, int year, int monthOfYear)
            : base(context, theme) {

            mDateSetListener = listener;

            // The dialog's own Context carries the theme passed to the base constructor, so the
            // inflated view and button labels follow that theme.
            Context themeContext = Context;
            var view = LayoutInflater.From(themeContext).Inflate(Resource.Layout.base_datePickerDialog, null);
            SetView(view);
            // Passing this as the listener sends both button clicks to OnClick.
            SetButton((int)DialogButtonType.Positive, themeContext.GetString(Android.Resource.String.Ok), this);
            SetButton((int)DialogButtonType.Negative, themeContext.GetString(Android.Resource.String.Cancel), this);
            mSimpleDatePickerDelegate = new SimpleDatePickerDelegate(view);
            // The delegate must exist before OnSaveInstanceState, SetMinDate or SetMaxDate run,
            // since they call it without a null check.
            mSimpleDatePickerDelegate.Init(year, monthOfYear, this);
        }

        /// <summary>
        /// Intermediate changes are not acted on; the values are read from the delegate only when
        /// OK is pressed.
        /// </summary>
        public void OnDateChanged(int year, int month) {
        }

        public void OnClick(IDialogInterface dialog, int which) {
            switch (which) {
                case (int)DialogButtonType.Negative:
                    Cancel();
                    break;
                // On OK the listener is called first, then the event, each with the same year and
                // month read from the delegate.
                case (int)DialogButtonType.Positive:
                    if (mDateSetListener != null) {
                        mDateSetListener.OnDateSet(mSimpleDatePickerDelegate.GetYear(), mSimpleDatePickerDelegate.GetMonth());
                    }
                    if (OnDateSet != null) {
                        OnDateSet(mSimpleDatePickerDelegate.GetYear(), mSimpleDatePickerDelegate.GetMonth());
                    }
                    break;
            }
        }

        public override Bundle OnSaveInstanceState() {
            var state = base.OnSaveInstanceState();
            state.PutInt(YEAR, mSimpleDatePickerDelegate.GetYear());
            state.PutInt(MONTH, mSimpleDatePickerDelegate.GetMonth());
            return state;
        }

        /// <summary>
        /// Init runs again with the saved values and this dialog as its change listener, as in the
        /// constructor.
        /// </summary>
        public override void OnRestoreInstanceState(Bundle savedInstanceState) {
            base.OnRestoreInstanceState(savedInstanceState);
            var year = savedInstanceState.GetInt(YEAR);
            var month = savedInstanceState.GetInt(MONTH);
            mSimpleDatePickerDelegate.Init(year, month, this);
        }

        public void SetMinDate(long minDate) {
            mSimpleDatePickerDelegate.SetMinDate(minDate);
        }

        public void SetMaxDate(long maxDate) {
            mSimpleDatePickerDelegate.SetMaxDate(maxDate);
        }

    }
}
