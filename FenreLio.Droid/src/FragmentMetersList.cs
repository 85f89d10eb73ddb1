/*
 * Shows one card per gas meter of the current account and lets the user send a new reading.
 * UpdateGui builds the cards, rebuilding them only when the list of meter ids changes, and fills
 * each with details, the last reading and a chart. Refreshes start from the swipe gesture, the
 * menu or a stale-data check. They finish through account events, which are subscribed in
 * OnResume, dropped in OnPause and moved to the new account on an account switch. Chart ranges and
 * an open reading dialog survive recreation through OnSaveInstanceState and OnCreateView.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace FenreLio.Droid
{
	/// <summary>
	/// Счётчики лицевого счёта: последние показания, график расхода, передача показаний, пломбы
	/// </summary>
	public class FragmentMetersList : Android.Support.V4.App.Fragment
	{
		/// <summary>
		/// Request code for the success screen, which is started through the hosting activity.
		/// </summary>
		private const int REQUEST_CODE_SUCCESS = 123;

		private Android.Support.V4.Widget.SwipeRefreshLayout swipeRefreshLayout;
		private LinearLayout llMeters;
		private MainActivity mainActivity;
		private ProgressDialog progressDialog;

		/// <summary>
		/// Meter ids in card order, so card i always belongs to meter i of the account's list.
		/// </summary>
		private List<int> listMeterId = new List<int>();
		/// <summary>
		/// Chart ranges saved with the instance. The next UpdateGui applies them once, then drops
		/// them so later updates keep the range the user has set.
		/// </summary>
		private float[] savedStartX, savedEndX;

		/// <summary>
		/// Non-null while the reading dialog is open; this is the flag OnSaveInstanceState stores.
		/// </summary>
		private AlertDialog meterDataDialog;
		private FieldInput fieldValue;
		/// <summary>
		/// What the open dialog shows, kept so it can be rebuilt after recreation.
		/// </summary>
		private int dialogMeterId;
		private string dialogMeterName;
		private string dialogPrevValue;
		/// <summary>
		/// Last parsed reading, shown again on the success screen once the account confirms it.
		/// </summary>
		private decimal sendedValue;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_meters_list, container, false);

			mainActivity = Activity as MainActivity;
			HasOptionsMenu = true;

			swipeRefreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			swipeRefreshLayout.Refresh += OnRefresh;
			swipeRefreshLayout.SetColorSchemeResources(Resource.Color.AppColor);

			llMeters = view.FindViewById<LinearLayout>(Resource.Id.llMeters);

			if (savedInstanceState != null)
			{
				savedStartX = savedInstanceState.GetFloatArray(BundleFields.StartX);
				savedEndX = savedInstanceState.GetFloatArray(BundleFields.EndX);

				// Reopens the dialog with the text that had been typed before recreation.
				if (savedInstanceState.GetBoolean(BundleFields.Dialog))
				{
					ShowMeterDataDialog(savedInstanceState.GetInt(BundleFields.Id),
						savedInstanceState.GetString(BundleFields.MeterName),
						savedInstanceState.GetString(BundleFields.PrevValue),
						savedInstanceState.GetString(BundleFields.Value));
				}
			}

			// UpdateGui runs again when the listener reports OnLoadLayout for this view.
			OnGlobalLayoutListener listener = new OnGlobalLayoutListener(view);
			listener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;

			return view;
		}

		private void GlobalLayoutListener_OnLoadLayout()
		{
			UpdateGui();
		}

		private void UpdateGui()
		{
			// Read now and applied later on the UI queue through Post.
			bool refreshing = AppLk.AccountManager.CurrentAccount.IsGasMetersRefreshing;

			swipeRefreshLayout.Post(() =>
			{
				swipeRefreshLayout.Refreshing = refreshing;
			});

			IReadOnlyList<MeterInfo> listMeterInfo = AppLk.AccountManager.CurrentAccount.GetListMeterInfo();

			// другой набор счётчиков - карточки заново
			if (!listMeterInfo.Select(mi => mi.Id).SequenceEqual(listMeterId))
			{
				llMeters.RemoveAllViews();
				listMeterId.Clear();
				foreach (MeterInfo meterInfo in listMeterInfo)
				{
					llMeters.AddView(CreateMeterView(meterInfo.Id));
					listMeterId.Add(meterInfo.Id);
				}
			}

			for (int i = 0; i < listMeterInfo.Count; ++i)
			{
				FillMeterView(llMeters.GetChildAt(i), listMeterInfo[i]);

				// The length check covers a meter count that changed since saving. Both arrays are
				// written together, so savedEndX has the same length.
				if (savedStartX != null && i < savedStartX.Length)
				{
					llMeters.GetChildAt(i).FindViewById<MeterChartView>(Resource.Id.chartView).SetRange(savedStartX[i], savedEndX[i]);
				}
			}
			savedStartX = null;
		}

		private View CreateMeterView(int meterId)
		{
			View view = Activity.LayoutInflater.Inflate(Resource.Layout.meters_list_item, llMeters, false);

			view.FindViewById<Button>(Resource.Id.buttonSendValue).Click += (s, e) =>
			{
				// Looks the meter up at click time, so the dialog shows the newest last reading;
				// the value box starts empty.
				MeterInfo meterInfo = AppLk.AccountManager.CurrentAccount.GetMeterInfo(meterId);
				MeterData last = meterInfo.GetLastMeterData();
				ShowMeterDataDialog(meterId, meterInfo.Name, last != null ? last.Value.ToString() : null, "");
			};

			view.FindViewById<Button>(Resource.Id.buttonSeals).Click += (s, e) =>
			{
				Intent intent = new Intent(Activity, typeof(ActivitySealsList));
				// The meter id travels as a string under the Guid key.
				intent.PutExtra(BundleFields.Guid, meterId.ToString());
				Activity.StartActivity(intent);
			};

			return view;
		}

		private void FillMeterView(View view, MeterInfo meterInfo)
		{
			view.FindViewById<FieldInfo>(Resource.Id.fieldMeterName).Text = meterInfo.Name.ToStringAllowNull("Нет данных");
			view.FindViewById<FieldInfo>(Resource.Id.fieldSerialNumber).Text = meterInfo.SerialNumber.ToStringAllowNull("Нет данных");
			view.FindViewById<FieldInfo>(Resource.Id.fieldPlace).Text = meterInfo.InstallationPlace.ToStringAllowNull("Нет данных");
			view.FindViewById<FieldInfo>(Resource.Id.fieldLastInspection).Text = meterInfo.DateLastInspection.HasValue ? meterInfo.DateLastInspection.Value.ToString("dd.MM.yyyy") : "Нет данных";
			view.FindViewById<FieldInfo>(Resource.Id.fieldNextInspection).Text = meterInfo.DateNextInspection.HasValue ? meterInfo.DateNextInspection.Value.ToString("dd.MM.yyyy") : "Нет данных";

			MeterData last = meterInfo.GetLastMeterData();
			view.FindViewById<FieldInfo>(Resource.Id.fieldLastValue).Text = last != null ? last.Value.ToString() + " от " + last.Period.ToString("dd.MM.yyyy") : "Нет данных";

			view.FindViewById<MeterChartView>(Resource.Id.chartView).SetMeterData(meterInfo.GetListMeterData());
		}

		/// <summary>
		/// диалог ввода новых показаний
		/// </summary>
		private void ShowMeterDataDialog(int meterId, string meterName, string prevValue, string value)
		{
			dialogMeterId = meterId;
			dialogMeterName = meterName;
			dialogPrevValue = prevValue;

			// Inflated without a parent because the dialog hosts the view.
			View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_meter_data, null);
			view.FindViewById<TextView>(Resource.Id.tvMeterName).Text = meterName;
			view.FindViewById<TextView>(Resource.Id.tvPrevValue).Text = String.Format(Resources.GetString(Resource.String.meter_data_prev), prevValue.ToStringAllowNull("Нет данных"));
			fieldValue = view.FindViewById<FieldInput>(Resource.Id.fieldValue);
			fieldValue.Text = value;

			AlertDialog.Builder builder = new AlertDialog.Builder(Activity, LkColors.DialogStyle);
			builder.SetTitle(Resource.String.meter_data_caption);
			builder.SetView(view);
			builder.SetPositiveButton(Resource.String.meter_data_send, (s, e) =>
			{
				// Cleared before sending, so the dialog no longer counts as open.
				meterDataDialog = null;
				SendMeterData();
			});
			builder.SetNegativeButton(Resource.String.Cancel, (s, e) =>
			{
				// Cancel also raises CancelEvent, which clears the field as well.
				meterDataDialog.Cancel();
				meterDataDialog = null;
			});

			meterDataDialog = builder.Show();
			// Covers closing by Back or by a tap outside, which bypass both buttons.
			meterDataDialog.CancelEvent += (s, e) =>
			{
				meterDataDialog = null;
			};
		}

		private void SendMeterData()
		{
			fieldValue.Validate();

			// An empty box gets its own message before parsing is tried.
			if (fieldValue.Text.Length == 0)
			{
				UiHelper.ShowOkSnackbar(View, Resource.String.meter_data_empty);
				return;
			}

			// Parsing uses the current culture, so whether a point or a comma is the decimal
			// separator depends on the phone's locale.
			if (!decimal.TryParse(fieldValue.Text, out sendedValue))
			{
				UiHelper.ShowOkSnackbar(View, Resource.String.error_input);
				return;
			}

			UiHelper.HideKeyboard(Activity);
			// The progress dialog stays until OnRegisterMeterData or OnRegisterMeterDataError
			// hides it.
			progressDialog = UiHelper.ShowProgressDialog(Activity, Resource.String.meter_data_caption);
			AppLk.AccountManager.CurrentAccount.RegisterMeterData(dialogMeterId, sendedValue);
		}

		private void HideProgress()
		{
			if (progressDialog != null)
			{
				progressDialog.Cancel();
				progressDialog = null;
			}
		}

		private void UpdateDataIfNeed()
		{
			// Refreshes only when the last refresh is more than one hour old; after 59 minutes,
			// for example, nothing happens.
			if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastGasMetersRefreshTime > new TimeSpan(1, 0, 0))
			{
				AppLk.AccountManager.CurrentAccount.RefreshGasMeters();
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.menu_refresh, menu);
			base.OnCreateOptionsMenu(menu, inflater);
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

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			List<MeterChartView> listChart = new List<MeterChartView>();
			for (int i = 0; i < llMeters.ChildCount; ++i)
			{
				listChart.Add(llMeters.GetChildAt(i).FindViewById<MeterChartView>(Resource.Id.chartView));
			}
			// One start value and one end value per card, in card order, matching the indexes
			// UpdateGui reads back.
			outState.PutFloatArray(BundleFields.StartX, listChart.Select(c => c.StartX).ToArray());
			outState.PutFloatArray(BundleFields.EndX, listChart.Select(c => c.EndX).ToArray());

			// The dialog's values are stored only while it is open.
			outState.PutBoolean(BundleFields.Dialog, meterDataDialog != null);
			if (meterDataDialog != null)
			{
				outState.PutInt(BundleFields.Id, dialogMeterId);
				outState.PutString(BundleFields.MeterName, dialogMeterName);
				outState.PutString(BundleFields.PrevValue, dialogPrevValue);
				outState.PutString(BundleFields.Value, fieldValue.Text);
			}
		}

		private void RefreshClick()
		{
			// A refresh already in progress is not started again.
			if (swipeRefreshLayout.Refreshing)
			{
				return;
			}

			Refresh();
		}

		public override void OnResume()
		{
			base.OnResume();
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefresh += OnInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefreshError += OnInfoRefreshError;
			AppLk.AccountManager.CurrentAccount.OnRegisterMeterData += OnRegisterMeterData;
			AppLk.AccountManager.CurrentAccount.OnRegisterMeterDataError += OnRegisterMeterDataError;

			// A registration still running from before, for example across recreation, gets its
			// progress dialog back.
			if (AppLk.AccountManager.CurrentAccount.IsRegisterMeterDataInProgress && progressDialog == null)
			{
				progressDialog = UiHelper.ShowProgressDialog(Activity, Resource.String.meter_data_caption);
			}

			UpdateDataIfNeed();
			UpdateGui();
			// Subscribed so that an account switch moves the handlers above to the new account.
			AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
		}

		public override void OnPause()
		{
			base.OnPause();
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefresh -= OnInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefreshError -= OnInfoRefreshError;
			AppLk.AccountManager.CurrentAccount.OnRegisterMeterData -= OnRegisterMeterData;
			AppLk.AccountManager.CurrentAccount.OnRegisterMeterDataError -= OnRegisterMeterDataError;
			AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;

			// The progress dialog is dropped on pause and restored in OnResume if the registration
			// is still in progress.
			HideProgress();

			if (swipeRefreshLayout != null)
			{
				swipeRefreshLayout.Refreshing = false;
				swipeRefreshLayout.DestroyDrawingCache();
				swipeRefreshLayout.ClearAnimation();
			}
		}

		private void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
		{
			// Handlers move from the old account to the new one, so only the current account's
			// events reach this fragment.
			oldAcc.OnGasMeterRefresh -= OnInfoRefresh;
			oldAcc.OnGasMeterRefreshError -= OnInfoRefreshError;
			oldAcc.OnRegisterMeterData -= OnRegisterMeterData;
			oldAcc.OnRegisterMeterDataError -= OnRegisterMeterDataError;

			newAcc.OnGasMeterRefresh += OnInfoRefresh;
			newAcc.OnGasMeterRefreshError += OnInfoRefreshError;
			newAcc.OnRegisterMeterData += OnRegisterMeterData;
			newAcc.OnRegisterMeterDataError += OnRegisterMeterDataError;

			// Reset here; UpdateGui then sets it from the new account's IsGasMetersRefreshing.
			swipeRefreshLayout.Refreshing = false;
			UpdateDataIfNeed();
			UpdateGui();
		}

		private void OnInfoRefreshError(string error)
		{
			UpdateGui();
			mainActivity.ShowOkSnackbar(error);
		}

		private void OnInfoRefresh()
		{
			UpdateGui();
		}

		private void OnRegisterMeterData()
		{
			HideProgress();

			// Meter name and value come from the fields set when the dialog was shown and the
			// input was parsed.
			Intent intent = new Intent(Activity, typeof(SuccessActivity));
			intent.PutExtra(BundleFields.IntType, (int)ESuccessType.MeterData);
			intent.PutExtra(BundleFields.Value, (float)sendedValue);
			intent.PutExtra(BundleFields.MeterName, dialogMeterName);
			Activity.StartActivityForResult(intent, REQUEST_CODE_SUCCESS);
		}

		private void OnRegisterMeterDataError(string error)
		{
			HideProgress();
			mainActivity.ShowOkSnackbar(error);
		}

		public void OnRefresh(object sender, EventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			swipeRefreshLayout.Refreshing = true;

			AppLk.AccountManager.CurrentAccount.RefreshGasMeters();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			// Dismissing here keeps an open dialog from outliving the fragment.
			if (meterDataDialog != null)
			{
				meterDataDialog.Dismiss();
				meterDataDialog = null;
			}
		}
	}
}
