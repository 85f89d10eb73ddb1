/*
 * Balance tab that draws four BalanceProgressBar bars for the current account's paid,
 * initial-balance, charged and final-balance sums, all on a shared scale. On resume it refreshes
 * the calculation state if it is over an hour old, redraws and subscribes to the account's
 * calculation-state events. OnPause undoes those subscriptions, and an account switch moves them
 * to the new account. Swipe and menu refreshes await RefreshCalcState, and each completion or
 * error event redraws through UpdateGui. The payment row opens ActivityPayment for a result, and a
 * result flagged GoMain clears the back stack and moves the parent ViewPager to page 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;

namespace FenreLio.Droid
{
    /// <summary>
    /// Вкладка "Баланс"
    /// </summary>
    public class PageTabBalance : Fragment, IFragmentLifecycle
    {
        Android.Support.V4.Widget.SwipeRefreshLayout swipeRefreshLayout;
        private MainActivity mainActivity;

        private const string csAttributeMainText = "MainText";
		private const string csAttributeAddText = "AddText";
        /// <summary>
        /// True when the view was recreated from saved state; the first redraw on resume then sets
        /// the bars without a smooth animation.
        /// </summary>
        private bool afterRestore;
        /// <summary>
        /// Request code shared by StartActivityForResult and the check in OnActivityResult, so the
        /// two must stay equal.
        /// </summary>
        private const int REQUEST_CODE_PAYMENT = 132;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.PageTabBalance, container, false);

            mainActivity = Activity as MainActivity;
            HasOptionsMenu = true;

            swipeRefreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            swipeRefreshLayout.Refresh += OnRefresh;
            swipeRefreshLayout.SetColorSchemeResources(Resource.Color.AppColor);

            LinearLayout wayPay = view.FindViewById<LinearLayout>(Resource.Id.wayPay);
            wayPay.Click += BtPay_Click;

            Button buttonPaymentsReport = view.FindViewById<Button>(Resource.Id.buttonPaymentsReport);
            buttonPaymentsReport.Click += BtPayReport_Click;

            InitProgressBars(view);

            afterRestore = savedInstanceState != null;
            return view;
        }

        /// <summary>
        /// Fills listProgressBar in X0 to X3 order, which is the index order UpdateGui relies on,
        /// and gives every bar the same positive and negative colours.
        /// </summary>
        private void InitProgressBars(View view)
        {
            LinearLayout linearLayoutProgressContainer = view.FindViewById<LinearLayout>(Resource.Id.linearLayoutProgressContainer);

            listProgressBar.Clear();
            listProgressBar.Add(view.FindViewById<BalanceProgressBar>(Resource.Id.BalanceProgressX0));
            listProgressBar.Add(view.FindViewById<BalanceProgressBar>(Resource.Id.BalanceProgressX1));
            listProgressBar.Add(view.FindViewById<BalanceProgressBar>(Resource.Id.BalanceProgressX2));
            listProgressBar.Add(view.FindViewById<BalanceProgressBar>(Resource.Id.BalanceProgressX3));

			Color colorPositive = Resources.GetColor(Resource.Color.AppColor);
			Color colorNegative = Resources.GetColor(Resource.Color.LinkColor);

            foreach (BalanceProgressBar progressBar in listProgressBar)
            {
                progressBar.ProgressPositiveColor = colorPositive;
                progressBar.ProgressNegativeColor = colorNegative;
            }
        }

        private void BtPayReport_Click(object sender, EventArgs e)
        {
            Activity.StartActivity(typeof(ActivityPaymentsReport));
        }

        private void BtPay_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Activity, typeof(ActivityPayment));
            // The payment screen receives a fixed sum under BundleFields.Sum.
            intent.PutExtra(BundleFields.Sum, 275.59d);
            Activity.StartActivityForResult(intent, REQUEST_CODE_PAYMENT);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Acts only on this fragment's payment request and only when the result carries GoMain
            // set to true.
            if (requestCode == REQUEST_CODE_PAYMENT && data != null && data.GetBooleanExtra(BundleFields.GoMain, false))
            {
                mainActivity.ClearBackStack();
                ((Android.Support.V4.View.ViewPager)View.Parent).CurrentItem = 1;
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_refresh, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnDestroyOptionsMenu()
        {
            base.OnDestroyOptionsMenu();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int itemID = item.ItemId;
            if (itemID == Resource.Id.menuRefresh)
            {
                RefreshClick();
            }
            return base.OnOptionsItemSelected(item);
        }

        private void RefreshClick()
        {
            if (swipeRefreshLayout.Refreshing)
            {
                return;
            }

            Refresh();
        }

        public void OnResumeFragment()
        {

        }

        public void OnPauseFragment()
        {

        }

        /// <summary>
        /// Redraws smoothly unless the view was restored from saved state; afterRestore is only set
        /// in OnCreateView.
        /// </summary>
        private void OnResumeFired()
        {
            UpdateDataIfNeed();
            UpdateGui(afterRestore == false);
            AppLk.AccountManager.CurrentAccount.OnCalcStateRefresh += CurrentAccount_OnCalcStateRefresh;
            AppLk.AccountManager.CurrentAccount.OnCalcStateRefreshError += CurrentAccount_OnCalcStateRefreshError;
            AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
        }

        /// <summary>
        /// The unsubscriptions mirror those in OnResumeFired, so repeated pause and resume cycles
        /// do not stack handlers.
        /// </summary>
        private void OnPauseFired()
        {
            if (swipeRefreshLayout != null)
            {
                swipeRefreshLayout.Refreshing = false;
                swipeRefreshLayout.DestroyDrawingCache();
                swipeRefreshLayout.ClearAnimation();
            }

            AppLk.AccountManager.CurrentAccount.OnCalcStateRefresh -= CurrentAccount_OnCalcStateRefresh;
            AppLk.AccountManager.CurrentAccount.OnCalcStateRefreshError -= CurrentAccount_OnCalcStateRefreshError;
            AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
        }

        public override void OnResume()
        {
            base.OnResume();
            OnResumeFired();
        }

        public override void OnPause()
        {
            base.OnPause();
            OnPauseFired();
        }

        /// <summary>
        /// Moves the calculation-state handlers from the old account to the new one, resets the
        /// spinner and refreshes or redraws for the new account.
        /// </summary>
        private void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
        {
            oldAcc.OnCalcStateRefresh -= CurrentAccount_OnCalcStateRefresh;
            oldAcc.OnCalcStateRefreshError -= CurrentAccount_OnCalcStateRefreshError;
            newAcc.OnCalcStateRefresh += CurrentAccount_OnCalcStateRefresh;
            newAcc.OnCalcStateRefreshError += CurrentAccount_OnCalcStateRefreshError;

            swipeRefreshLayout.Refreshing = false;
            UpdateDataIfNeed();
            UpdateGui();
        }

        /// <summary>
        /// Refreshes only when the calculation state was last refreshed more than one hour ago.
        /// </summary>
        private void UpdateDataIfNeed()
        {
            if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastCalcStateRefreshTime > new TimeSpan(1, 0, 0))
            {
                AppLk.AccountManager.CurrentAccount.RefreshCalcState();
            }
        }

        /// <summary>
        /// Sets the spinner from the account's refreshing flag, then, once data is ready, scales
        /// all four bars to one rounded-up maximum and animates them in one after another.
        /// </summary>
        private void UpdateGui(bool smooth = true)
        {
            bool refreshing = AppLk.AccountManager.CurrentAccount.IsCalcStateRefreshing;

            swipeRefreshLayout.Post(() =>
			{
				swipeRefreshLayout.Refreshing = refreshing;
			});

            // Until data is ready the bars keep whatever they showed before.
            if (AppLk.AccountManager.CurrentAccount.IsCalcStateDataReady == false)
            {
                // Показываем старые данные
                return;
            }

            Account account = AppLk.AccountManager.CurrentAccount;

            DateTime nowDate = DateTime.Now;
            // Without a calculation month from the account, the first day of the current month is
            // used for the bar captions.
            DateTime calculationMonth = account.CalculationMonth.HasValue ? account.CalculationMonth.Value : new DateTime(nowDate.Year, nowDate.Month, 1);

            List<float> listFloat = new List<float>();
            // Absolute values are used for the scale, so a debt of -800 counts as 800; missing
            // charged or paid sums are left out of the maximum.
            listFloat.Add((float)Math.Abs(account.InitialBalance));

            if (account.Charged.HasValue)
            {
				listFloat.Add((float)Math.Abs(account.Charged.Value));
			}

			if (account.Paid.HasValue)
			{
				listFloat.Add((float)Math.Abs(account.Paid.Value));
			}

			listFloat.Add((float)Math.Abs(account.FinalBalance));

            float maxSum = listFloat.Max();
			// Always rounds up to a strictly higher hundred: 1534.5 gives (1534 / 100) * 100 + 100
			// = 1600, an exact 1500 also gives 1600, and 0 gives 100, so the maximum is never
			// zero.
			maxSum = ((int)maxSum / 100) * 100 + 100; // Округлим в большую сторону до сотен.

			// Each bar starts 200 ms after the previous one (200, 400, 600 and 800 ms), and each
			// animation lasts 450 ms.
			long animOffsetDelay = 200L;

            BalanceProgressBar item = listProgressBar[0];
            item.AnimOnDuration = 450L;
            item.AnimOnDelay = animOffsetDelay;

            if (account.Paid.HasValue)
            {
                // Bars are given signed values while the scale uses absolute ones, so a negative
                // value still falls within the maximum and is drawn with the negative colour.
                item.SetFilledState((float)account.Paid.Value, maxSum, Locale.GetInDateString(calculationMonth), smooth);
			}
			else
			{
                // A missing sum shows an empty bar and keeps the bar's existing description.
                item.SetFilledState(0f, maxSum, item.Description, smooth);
			}

            animOffsetDelay += 200;

            item = listProgressBar[1];
            item.AnimOnDuration = 450L;
            item.AnimOnDelay = animOffsetDelay;
            item.SetFilledState((float)account.InitialBalance, maxSum, Locale.GetOnDateString(calculationMonth), smooth);

            animOffsetDelay += 200;

            item = listProgressBar[2];
            item.AnimOnDuration = 450L;
            item.AnimOnDelay = animOffsetDelay;
            if (account.Charged.HasValue)
            {
                item.SetFilledState((float)account.Charged.Value, maxSum, Locale.GetOverDateString(calculationMonth), smooth);
			}
			else
			{
                item.SetFilledState(0f, maxSum, item.Description, smooth);
			}

            animOffsetDelay += 200;

            item = listProgressBar[3];
            item.AnimOnDuration = 450L;
            item.AnimOnDelay = animOffsetDelay;
			// The final-balance bar always keeps its existing description as its caption.
			item.SetFilledState((float)account.FinalBalance, maxSum, item.Description, smooth);
        }

        /// <summary>
        /// Redraws so the spinner and bars reflect the current state, then shows the error in a
        /// snackbar.
        /// </summary>
        private void CurrentAccount_OnCalcStateRefreshError(string error)
        {
            UpdateGui();
            mainActivity.ShowOkSnackbar(error);
        }

        private void CurrentAccount_OnCalcStateRefresh()
        {
            UpdateGui();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void OnRefresh(object sender, EventArgs e)
        {
            Refresh();
        }

        List<BalanceProgressBar> listProgressBar = new List<BalanceProgressBar>();

        /// <summary>
        /// Unlike the account screen, the spinner is cleared here after the awaited refresh and is
        /// also set by UpdateGui through the refresh events.
        /// </summary>
        private async void Refresh()
        {
            swipeRefreshLayout.Refreshing = true;
            await AppLk.AccountManager.CurrentAccount.RefreshCalcState();
            swipeRefreshLayout.Refreshing = false;
        }
    }
}
