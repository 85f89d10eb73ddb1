/*
 * Shows the billing details of one service record of the current account. The record id arrives as
 * a Guid string in the intent extras. The FieldInfo views inside the card container are collected
 * in layout order and filled one by one, and missing values are shown as a placeholder text. When
 * the account has no record for the id, only the empty-state view is shown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    [Activity(Label = "@string/balance_history_details_service_info", MainLauncher = false)]
    public class BalanceActivityDetails : AppCompatActivity
    {
        ServiceInfo serviceInfo;
        List<FieldInfo> listFiledInfo = new List<FieldInfo>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_balance_details);
            var toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Guid.Parse throws when the extra is absent or is not a valid Guid, so callers must
            // always supply it.
            var infoId = Guid.Parse(this.Intent.Extras.GetString(FenreLio.Droid.BundleFields.ServiceInfo));
            var emptyView = this.FindViewById<TextView>(Resource.Id.cardViewContoinerToGone);
            var cont = this.FindViewById<LinearLayout>(Resource.Id.cardViewContoiner);
            // Only children of type FieldInfo are kept, in layout order. The eight SetField calls
            // below fill them by position, so the layout needs at least eight such children in
            // that order, or the indexing throws.
            for(int i =0;i< cont.ChildCount; i++)
            {
                var child = cont.GetChildAt(i) as FieldInfo;
                if (child != null)
                    this.listFiledInfo.Add(child);
            }
            serviceInfo = AppLk.AccountManager.CurrentAccount.GetServiceInfo(infoId);
            if (serviceInfo != null)
            {
                emptyView.Visibility = ViewStates.Gone;
                int currFi = 0;
                SetField(listFiledInfo[currFi++], Locale.GetMonthYearText(serviceInfo.Month), false);
                SetField(listFiledInfo[currFi++], serviceInfo.Name, false);
                SetField(listFiledInfo[currFi++], this.CurrencyFormat(serviceInfo.Billing.StartBalance), true);
                SetField(listFiledInfo[currFi++], serviceInfo.Billing.ChargedVolume, true);
                SetField(listFiledInfo[currFi++], this.CurrencyFormat(serviceInfo.Billing.ChargedAmount), true);
                SetField(listFiledInfo[currFi++], this.CurrencyFormat(serviceInfo.Billing.PaidAmount), true);
                SetField(listFiledInfo[currFi++], this.CurrencyFormat(serviceInfo.Billing.PaymentBalanceCorrection), true);
                SetField(listFiledInfo[currFi++], this.CurrencyFormat(serviceInfo.Billing.EndBalance), true);
            }
            else
                emptyView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Returns null for a missing amount, so SetField shows the placeholder instead of a
        /// formatted zero.
        /// </summary>
        private string CurrencyFormat(decimal? val)
        {
            if (!val.HasValue)
                return null;
            return Locale.CurrencyFormat(val);
        }

        /// <summary>
        /// When setSize is true, a value is shown at 22sp and the placeholder for a null value at
        /// 18sp; with setSize false the view keeps its layout text size.
        /// </summary>
        private void SetField<T>(FieldInfo fi, T value, bool setSize)
        {
            if(value == null)
            {
                if (setSize)
                    fi.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                fi.Text = "Нет данных";
                return;
            }
            if (setSize)
                fi.SetTextSize(Android.Util.ComplexUnitType.Sp, 22);
            fi.Text = value.ToString();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.Finish();
                    break;
                default:
                    break;
            }
            return true;
        }

    }
}
