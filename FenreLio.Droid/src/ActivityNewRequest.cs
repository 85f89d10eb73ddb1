/*
 * Collects a work request: a request type from the spinner, a work date and a description. Save
 * checks all three, creates a RequestInfo bound to the current account, adds it to that account
 * and closes the screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	/// <summary>
	/// Новая заявка на работы: вид работ, дата и описание
	/// </summary>
	[Activity(Label = "@string/request_new", WindowSoftInputMode = SoftInput.StateHidden)]
	public class ActivityNewRequest : AppCompatActivity
	{
		private FieldInputSpinner fieldRequestType;
		private FieldInput fieldWorkDate;
		private FieldInput fieldDescription;
		private View parentLayout;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activity_new_request);

			Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			fieldRequestType = FindViewById<FieldInputSpinner>(Resource.Id.fieldRequestType);
			// Spinner positions are cast back to ERequestType on save, so the list must keep the
			// enum's declared order.
			fieldRequestType.SetItems(Enum.GetValues(typeof(ERequestType)).Cast<ERequestType>().Select(RequestHelper.RequestTypeToString).ToList());
			fieldWorkDate = FindViewById<FieldInput>(Resource.Id.fieldWorkDate);
			fieldDescription = FindViewById<FieldInput>(Resource.Id.fieldDescription);
			parentLayout = FindViewById(Android.Resource.Id.Content);

			FindViewById(Resource.Id.buttonSave).Click += ButtonSave_Click;
		}

		private void ButtonSave_Click(object sender, EventArgs e)
		{
			var description = fieldDescription.Text.Trim();
			// The date comes from LastSetDate rather than from the field text, so a date must
			// actually have been picked; a description of only spaces is rejected.
			if (fieldRequestType.SelectedIndex < 0 || !fieldWorkDate.LastSetDate.HasValue || description == "")
			{
				UiHelper.ShowOkSnackbar(parentLayout, Resource.String.fill_all_fields);
				return;
			}

			var account = AppLk.AccountManager.CurrentAccount;
			account.AddRequest(new RequestInfo((ERequestType)fieldRequestType.SelectedIndex, account, fieldWorkDate.LastSetDate.Value, description));
			Finish();
		}

		/// <summary>
		/// Returns true for every item; only Home closes the screen.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
				Finish();
			return true;
		}
	}
}
