/*
 * Screen where the user enters a top-up amount, which is then sent as a new payment request to the
 * current account's payment manager. The field starts with the account's final balance, clamped to
 * zero. The pay button parses the amount and shows a progress dialog. The manager's success or
 * error events, subscribed only between OnResume and OnPause, close that dialog. Success opens
 * ActivityPaymentBrowser with the payment link and id, and OnActivityResult then shows the success
 * screen or finishes. Whether the security dialog and progress dialog are visible is saved in the
 * instance bundle and restored in OnCreate. The file also holds a WebChromeClient that passes
 * page-load progress to the browser activity.
 */
using System;
using System.Globalization;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;


using Uri = Android.Net.Uri;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	[Activity(Label = "@string/payment_caption", WindowSoftInputMode = SoftInput.StateHidden, Theme = "@style/Theme.AppTheme.Light")]
	public class ActivityPayment : AppCompatActivity
	{
		private const string LOG_TAG = "ActivityPayment";
		
		private ProgressDialog progressDialog;

		/// <summary>
		/// Tracks whether the security dialog is open so it can be reopened after the activity is
		/// recreated; it is cleared by both the close button and the cancel event.
		/// </summary>
		private bool dialogIsShow;
		private const string sDialogIsShow = "dialogShow";

		/// <summary>
		/// Payment returned by the last success event, read when the browser activity returns; it
		/// is not written to the bundle, so after recreation it is null until a new success event
		/// arrives.
		/// </summary>
		private Payment lastPayment;

		private FieldInput sumPayView;

		private View parentLayout;

		private const int REQUEST_CODE_PAYMENT = 450;
		private const int REQUEST_CODE_SUCCESS = 123;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_payment);

			Toolbar toolbar = FindViewById<Toolbar> (Resource.Id.mainActivityToolbar);
			SetSupportActionBar (toolbar);
			this.SupportActionBar.SetDisplayHomeAsUpEnabled (true);

			sumPayView = FindViewById<FieldInput> (Resource.Id.sumPayView);
			sumPayView.EditorAction += SumPayView_EditorAction;

			parentLayout = FindViewById(Android.Resource.Id.Content);


			// A negative balance is shown as 0 rather than as a negative amount, e.g. -120.50
			// becomes "0".
			decimal finalBalance = AppLk.AccountManager.CurrentAccount.FinalBalance;
			if (finalBalance < 0)
				finalBalance = 0;
			sumPayView.Text = finalBalance.ToString();

			TextView paymentSystemsView = FindViewById<TextView>(Resource.Id.paymentSystemsView);
			paymentSystemsView.MovementMethod = LinkMovementMethod.Instance;
			paymentSystemsView.Clickable = true;
			paymentSystemsView.LinksClickable = true;
			string paySystems = Resources.GetString(Resource.String.opisanie_platejnyx_sistem);
			paymentSystemsView.TextFormatted = Html.FromHtml(paySystems);

			TextView securityInfoView = FindViewById<TextView>(Resource.Id.securityInfoView);
			securityInfoView.PaintFlags = securityInfoView.PaintFlags | PaintFlags.UnderlineText;
			securityInfoView.Click += SecurityInfoView_Click;

			if (savedInstanceState != null)
			{
				dialogIsShow = savedInstanceState.GetBoolean(sDialogIsShow);
				if (dialogIsShow)
				{
					ShowSecurityInfo();
				}

				// Only the visibility of the progress dialog is restored; a result for the pending
				// request can only reach this instance once OnResume has subscribed to the
				// manager's events.
				if (savedInstanceState.GetBoolean(BundleFields.DialogProgress))
				{
					progressDialog = UiHelper.ShowProgressDialog(this, "Выполнение");
				}
			}

			LinearLayout paymentButton = FindViewById<LinearLayout>(Resource.Id.paymentButton);
			paymentButton.Click += ButtonPay_Click;
		}

		private void SumPayView_EditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == Android.Views.InputMethods.ImeAction.Done || e.ActionId == Android.Views.InputMethods.ImeAction.Next)
			{
				UiHelper.HideKeyboard(this);
			}
		}

		private void ButtonPay_Click(object sender, EventArgs e)
		{
			sumPayView.Validate();

			// Guards the Substring below, which needs at least two characters.
			if (sumPayView.Text.Length < 2)
			{
				UiHelper.ShowOkSnackbar(parentLayout, Resource.String.vvedite_summu_dlya_popolneniya);
				return;
			}

			// The last two characters of the field text are dropped before parsing, e.g. text of
			// length 7 leaves its first 5 characters.
			String sumStr = sumPayView.Text.Substring(0, sumPayView.Text.Length - 2);

			decimal paySum = 0;
			try
			{
				// The ru-RU culture with NumberStyles.Number expects a comma as the decimal
				// separator and allows group separators.
				CultureInfo ci = CultureInfo.CreateSpecificCulture("ru-RU");
				if (!decimal.TryParse(sumStr, NumberStyles.Number, ci, out paySum))
				{
					UiHelper.ShowOkSnackbar(parentLayout, Resource.String.summa_dolzhna_bit_polojitelnoy_i_celoy);
					return;
				}

				// A parsed zero is treated like an empty field and shows the same prompt.
				if (paySum == 0)
				{
					UiHelper.ShowOkSnackbar(parentLayout, Resource.String.vvedite_summu_dlya_popolneniya);
					return;
				}

				UiHelper.HideKeyboard(this);
				progressDialog = UiHelper.ShowProgressDialog(this, "Выполнение");

				// No result is returned here; the outcome arrives later through
				// CreatePaymentSuccess or CreatePaymentError, which close the progress dialog.
				AppLk.AccountManager.CurrentAccount.PaymentManager.CreateNewPayment(paySum);
			}
			catch (Exception exception)
			{
				Log.Error(LOG_TAG, exception);
				HideProgress();
				UiHelper.ShowOkSnackbar(parentLayout, Resource.String.error_input);
			}
		}

		/// <summary>
		/// Nulling the field also makes OnSaveInstanceState record that no progress dialog is
		/// showing.
		/// </summary>
		private void HideProgress()
		{
			if (progressDialog != null)
			{
				progressDialog.Cancel();
				progressDialog = null;
			}
		}

		private void SecurityInfoView_Click(object sender, EventArgs e)
		{
			ShowSecurityInfo();
		}

		private void ShowSecurityInfo()
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
			builder.SetTitle(Resource.String.bezopasnoct);
			TextView info = new TextView(this);
			ScrollView scrollView = new ScrollView(this);
			scrollView.AddView(info);
			int paddingPx = (int) Convert.DpToPx(15);
			scrollView.SetPadding(paddingPx, paddingPx, paddingPx, paddingPx);
			info.SetText(Resource.String.opisanie_bezopacnosti);
			builder.SetView(scrollView);
			// The button lambda captures this variable, which is assigned by Create below before
			// the dialog can be shown or clicked.
			AlertDialog dialog = null;
			builder.SetPositiveButton(Resource.String.close, (s, e) =>
            {
                dialog.Cancel();
            	dialogIsShow = false;
            });
			dialog = builder.Create();
			dialog.CancelEvent += (s, e) =>
			{
				dialogIsShow = false;				
			};
			dialogIsShow = true;
			dialog.Show();
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutBoolean(sDialogIsShow, dialogIsShow);
			// A non-null progressDialog means a payment request is still pending, so the dialog is
			// recreated in OnCreate.
			outState.PutBoolean(BundleFields.DialogProgress, progressDialog != null);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Subscribing here and unsubscribing in OnPause means payment events are handled only
			// while this activity is in the foreground.
			AppLk.AccountManager.CurrentAccount.PaymentManager.CreatePaymentError += PaymentManager_CreatePaymentError;
			AppLk.AccountManager.CurrentAccount.PaymentManager.CreatePaymentSuccess += PaymentManager_CreatePaymentSuccess;
		}

		protected override void OnPause()
		{
			base.OnPause();
			AppLk.AccountManager.CurrentAccount.PaymentManager.CreatePaymentError -= PaymentManager_CreatePaymentError;
			AppLk.AccountManager.CurrentAccount.PaymentManager.CreatePaymentSuccess -= PaymentManager_CreatePaymentSuccess;
		}

		private void PaymentManager_CreatePaymentError(decimal amount, int errCode, string error)
		{
			HideProgress();
			UiHelper.ShowToast(error);
		}

		private void PaymentManager_CreatePaymentSuccess(Payment payment)
		{
			HideProgress();
			lastPayment = payment;

			Intent startPaymentBrowserIntent = new Intent(this, typeof(ActivityPaymentBrowser));
			startPaymentBrowserIntent.PutExtra(BundleFields.Url, payment.Link);
			startPaymentBrowserIntent.PutExtra(BundleFields.Id, payment.Id);
			StartActivityForResult(startPaymentBrowserIntent, REQUEST_CODE_PAYMENT);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// The success screen opens only if the last payment is Success or Finish, or its
			// success link was activated. Otherwise, including when lastPayment is null, the
			// activity finishes.
			if (requestCode == REQUEST_CODE_PAYMENT)
			{
				if (lastPayment != null)
				{
					if (lastPayment.State == EPaymentState.Success || lastPayment.State == EPaymentState.Finish || lastPayment.IsSuccessLinkActivated)
					{
						Intent startSuccessActivityIntent = new Intent(this, typeof(SuccessActivity));
						startSuccessActivityIntent.PutExtra(BundleFields.IntType, (int)ESuccessType.Payment);
						startSuccessActivityIntent.PutExtra(BundleFields.Value, (float) lastPayment.Amount);
						StartActivityForResult(startSuccessActivityIntent, REQUEST_CODE_SUCCESS);

						// Returning here keeps this activity alive so the REQUEST_CODE_SUCCESS
						// branch can pass the success screen's result to the caller.
						return;
					}
				}

				Finish();

				if (lastPayment != null)
				{
					lastPayment.SetMaxRefreshCount();
				}
			}
			else if (requestCode == REQUEST_CODE_SUCCESS)
			{
				// Passes the success activity's data to whoever started this activity, with result
				// Ok.
				SetResult(Result.Ok, data);
				Finish();

				if (lastPayment != null)
				{
					lastPayment.SetMaxRefreshCount();
				}
			}
		}

		public override void OnConfigurationChanged(Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Android.Resource.Id.Home)
			{
				Finish();
			}
			// Returns true for every menu item, so none is passed on to other handlers.
			return true;
		}
	}

	/// <summary>
	/// Connects a WebView's progress callbacks to ActivityPaymentBrowser by passing each new
	/// progress value to the activity's SetProgress.
	/// </summary>
	class PaymentWebChromeClient : WebChromeClient
	{
		private ActivityPaymentBrowser activity;

		public PaymentWebChromeClient(ActivityPaymentBrowser activity)
		{
			this.activity = activity;
		}

		public override void OnProgressChanged(WebView view, int newProgress)
		{
			base.OnProgressChanged(view, newProgress);
			activity.SetProgress(newProgress);
		}
	}	
}
