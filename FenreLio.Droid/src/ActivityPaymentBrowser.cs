/*
 * Shows a payment page in a WebView and closes once the page navigates to the payment's success or
 * failure link. The payment is looked up by the Id extra in the current account's PaymentManager,
 * and the page address comes from the Url extra. Every navigation request passes through
 * PaymentWebViewClient to OnPaymentLink, which notifies the payment and finishes the activity.
 * SetProgress drives the progress bar.
 */
using System;

using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	/// <summary>
	/// Страница оплаты (ссылка платежа); переход на ссылку успеха или отказа сообщается платежу и закрывает экран
	/// </summary>
	[Activity(Label = "@string/payment_caption", Theme = "@style/Theme.AppTheme.Light")]
	public class ActivityPaymentBrowser : AppCompatActivity
	{
		private Payment payment;

		private WebView webView;

		private ProgressBar progressBar;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_payment_browser);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.mainActivityToolbar);
			SetSupportActionBar(toolbar);
			this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

			// A missing Id extra yields 0, and GetPayment receives that value.
			payment = AppLk.AccountManager.CurrentAccount.PaymentManager.GetPayment(Intent.GetIntExtra(BundleFields.Id, 0));

			webView = FindViewById<WebView>(Resource.Id.webView);
			webView.Settings.JavaScriptEnabled = true;
			webView.SetWebChromeClient(new PaymentWebChromeClient(this));
			webView.SetWebViewClient(new PaymentWebViewClient(this));
			webView.LoadUrl(Intent.GetStringExtra(BundleFields.Url));
		}

		/// <summary>
		/// ход загрузки страницы, %
		/// </summary>
		public new void SetProgress(int percent)
		{
			progressBar.Progress = percent;
			// The bar hides at 100 percent and shows again for any lower value.
			progressBar.Visibility = percent < 100 ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// true, если адрес - ссылка успеха или отказа платежа (экран закрывается)
		/// </summary>
		public bool OnPaymentLink(string url)
		{
			// Without a payment no URL is intercepted, so the page keeps loading links normally.
			if (payment == null)
				return false;

			// This is a prefix match, so a link with extra query text still counts. The success
			// link is checked first and wins if both links match.
			if (payment.SuccessLink != null && url.StartsWith(payment.SuccessLink))
			{
				payment.SuccessLinkActivated();
			}
			else if (payment.FailLink != null && url.StartsWith(payment.FailLink))
			{
				payment.FailLinkActivated();
			}
			else
			{
				return false;
			}

			Finish();
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Android.Resource.Id.Home)
			{
				Finish();
			}
			return true;
		}
	}

	class PaymentWebViewClient : WebViewClient
	{
		private ActivityPaymentBrowser activity;

		public PaymentWebViewClient(ActivityPaymentBrowser activity)
		{
			this.activity = activity;
		}

		public override bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			// True stops the WebView from loading the URL; false lets it load as usual.
			return activity.OnPaymentLink(url);
		}
	}
}
