/*
 * Shows a confirmation for a finished payment or meter-reading submission, chosen by the integer
 * under BundleFields.IntType. The button ends the activity with an OK result carrying
 * BundleFields.GoMain = true. For a payment, the float under BundleFields.Value is formatted as
 * currency. For a meter reading, the text combines the meter name with that number plus the
 * locale's volume unit.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	/// <summary>
	/// что завершилось успешно (BundleFields.IntType для SuccessActivity)
	/// </summary>
	public enum ESuccessType { Payment, MeterData }

	/// <summary>
	/// Сообщение об успешно завершённом действии; кнопка возвращает BundleFields.GoMain = true (переход на главную)
	/// </summary>
	[Activity(Label = "@string/success_caption", Theme = "@style/Theme.AppTheme.Light")]
	public class SuccessActivity : AppCompatActivity
	{
		private Button goMainButton;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_success);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.mainActivityToolbar);
			SetSupportActionBar(toolbar);

			TextView messageView = FindViewById<TextView>(Resource.Id.successMessageView);
			// A missing extra reads as 0, which is Payment. Numbers with no case leave the
			// layout's own text unchanged.
			switch ((ESuccessType)Intent.GetIntExtra(BundleFields.IntType, 0))
			{
				case ESuccessType.Payment:
					float amount = Intent.GetFloatExtra(BundleFields.Value, 0);
					messageView.Text = String.Format(Resources.GetString(Resource.String.success_payment), Locale.CurrencyFormat(amount));
					break;
				case ESuccessType.MeterData:
					float value = Intent.GetFloatExtra(BundleFields.Value, 0);
					messageView.Text = String.Format(Resources.GetString(Resource.String.success_meter_data), Intent.GetStringExtra(BundleFields.MeterName), Locale.Curr.NumberFormat(value) + " " + Locale.Curr.GetVolumeUnit());
					break;
			}

			goMainButton = FindViewById<Button>(Resource.Id.goMainButton);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Paired with the unsubscription in OnPause, so the button has one handler only while
			// the screen is in the foreground.
			goMainButton.Click += GoMainButton_Click;
		}

		protected override void OnPause()
		{
			base.OnPause();
			goMainButton.Click -= GoMainButton_Click;
		}

		private void GoMainButton_Click(object sender, EventArgs e)
		{
			Intent data = new Intent();
			data.PutExtra(BundleFields.GoMain, true);
			// The result must be set before Finish so the caller receives it.
			SetResult(Result.Ok, data);
			Finish();
		}
	}
}
