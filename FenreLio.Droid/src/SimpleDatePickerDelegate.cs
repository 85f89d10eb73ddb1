/*
 * Drives two NumberPicker views, month (0–11) and year, so the user picks a month and year inside
 * a min/max range. The constructor finds the pickers under the given root, subscribes to their
 * changes and starts at the current month. Init then sets the listener and the starting value.
 * Every change goes through UpdateSpinners, whether it comes from scrolling, Init or new bounds.
 * UpdateSpinners clamps the date and rebuilds the month list so that only months allowed in the
 * chosen year appear. The listener receives the clamped values.
 */
using System;
using System.Globalization;
using System.Linq;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid {
    /// <summary>Выбор месяца и года двумя NumberPicker (month, year) без дня</summary>
    public class SimpleDatePickerDelegate {

        public interface OnDateChangedListener {
            void OnDateChanged(int year, int month);
        }

        const int DEFAULT_START_YEAR = 1900;
        const int DEFAULT_END_YEAR = 2100;

        readonly string[] mShortMonths;
        NumberPicker mMonthSpinner;
        NumberPicker mYearSpinner;
        DateTime mMinDate = new DateTime(DEFAULT_START_YEAR, 1, 1);
        DateTime mMaxDate = new DateTime(DEFAULT_END_YEAR, 12, 31);
        OnDateChangedListener mOnDateChangedListener;

        public SimpleDatePickerDelegate(View root) {
            // Take(12) is needed because .NET's AbbreviatedMonthNames has 13 entries, the last
            // being empty for 13-month calendars.
            mShortMonths = CultureInfo.CreateSpecificCulture("ru").DateTimeFormat.AbbreviatedMonthNames.Take(12).ToArray();
            mMonthSpinner = root.FindViewById<NumberPicker>(Resource.Id.month);
            mYearSpinner = root.FindViewById<NumberPicker>(Resource.Id.year);
            mMonthSpinner.ValueChanged += OnValueChanged;
            mYearSpinner.ValueChanged += OnValueChanged;
            // DateTime months are 1-based and the month picker is 0-based, so March (3) becomes
            // value 2.
            UpdateSpinners(DateTime.Now.Year, DateTime.Now.Month - 1);
        }

        public void Init(int year, int monthOfYear, OnDateChangedListener onDateChangedListener) {
            mOnDateChangedListener = onDateChangedListener;
            UpdateSpinners(year, monthOfYear);
        }

        public int GetYear() {
            return mYearSpinner.Value;
        }

        /// <returns>месяц 0-11</returns>
        public int GetMonth() {
            return mMonthSpinner.Value;
        }

        public void SetMinDate(long minDate) {
            // The milliseconds are converted to local time, so the bounds are compared by local
            // year and month. The current value is then re-clamped.
            mMinDate = DateTimeOffset.FromUnixTimeMilliseconds(minDate).LocalDateTime;
            UpdateSpinners(GetYear(), GetMonth());
        }

        public void SetMaxDate(long maxDate) {
            mMaxDate = DateTimeOffset.FromUnixTimeMilliseconds(maxDate).LocalDateTime;
            UpdateSpinners(GetYear(), GetMonth());
        }

        void OnValueChanged(object sender, NumberPicker.ValueChangeEventArgs e) {
            UpdateSpinners(GetYear(), GetMonth());
            // The listener is null until Init, so earlier changes only clamp.
            mOnDateChangedListener?.OnDateChanged(GetYear(), GetMonth());
        }

        /// <summary>Ограничить дату диапазоном и выставить её в пикеры (месяцы - только допустимые для года)</summary>
        void UpdateSpinners(int year, int month) {
            year = Math.Max(mMinDate.Year, Math.Min(mMaxDate.Year, year));
            // Example: with min date March 2020, year 2020 starts at month 2 (March), while any
            // later year starts at 0.
            int minMonth = year == mMinDate.Year ? mMinDate.Month - 1 : 0;
            int maxMonth = year == mMaxDate.Year ? mMaxDate.Month - 1 : 11;
            // Example: max May 2030 and a requested December 2031 give year 2030, maxMonth 4,
            // month 4 (May).
            month = Math.Max(minMonth, Math.Min(maxMonth, month));

            mYearSpinner.MinValue = mMinDate.Year;
            mYearSpinner.MaxValue = mMaxDate.Year;
            mYearSpinner.Value = year;

            // NumberPicker checks the displayed-values array against the range when the bounds
            // change. Clearing it first lets the range grow or shrink freely.
            mMonthSpinner.SetDisplayedValues(null);
            mMonthSpinner.MinValue = minMonth;
            mMonthSpinner.MaxValue = maxMonth;
            // Takes the names for minMonth..maxMonth inclusive: for 2..11 that is 10 names,
            // starting with March.
            mMonthSpinner.SetDisplayedValues(mShortMonths.Skip(minMonth).Take(maxMonth - minMonth + 1).ToArray());
            mMonthSpinner.Value = month;
        }
    }
}
