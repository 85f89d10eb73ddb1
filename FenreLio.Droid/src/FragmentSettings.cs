/*
 * Lets the user switch soft-copy and hard-copy delivery of bills, refresh those settings with
 * pull-to-refresh, and change the password or e-mail through input dialogs. Every action goes to
 * the current Account, whose success and error events call back into UpdateGui and show snackbars.
 * UpdateGui maps the account's in-progress flags onto the switches, the refresh spinner and a
 * single progress dialog. Subscriptions are added in OnResume, removed in OnPause, and moved to
 * the new account on an account switch. Open dialogs and their typed text are saved in
 * OnSaveInstanceState and reopened from the bundle in OnCreateView.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
	/// <summary>Настройки: доставка квитанций, смена пароля и e-mail</summary>
	public class FragmentSettings : Android.Support.V4.App.Fragment
	{
		SwipeRefreshLayout swipeRefreshLayout;
		MainActivity mainActivity;
		FieldSettingsSwitch fieldSoftCopy;
		FieldSettingsSwitch fieldHardCopy;
		/// <summary>
		/// Non-null while the dialog is open. The closed callback from ShowInputDialog clears it,
		/// and OnSaveInstanceState uses it to decide whether the dialog must be restored.
		/// </summary>
		Android.Support.V7.App.AlertDialog changePassDialog;
		Android.Support.V7.App.AlertDialog changeEmailDialog;
		EditText etOldPassword;
		EditText etNewPassword;
		EditText etNewEmail;
		/// <summary>
		/// Created and dismissed by UpdateGui (and dismissed in OnPause), so this fragment shows at
		/// most one progress dialog at a time.
		/// </summary>
		ProgressDialog progressDialog;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.fragment_settings, container, false);
			mainActivity = Activity as MainActivity;

			swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshSettings);
			swipeRefreshLayout.Refresh += OnRefresh;
			swipeRefreshLayout.SetColorSchemeResources(Resource.Color.AppColor);

			fieldSoftCopy = view.FindViewById<FieldSettingsSwitch>(Resource.Id.fieldSoftCopy);
			fieldSoftCopy.Click += FieldSoftCopy_Click;
			fieldHardCopy = view.FindViewById<FieldSettingsSwitch>(Resource.Id.fieldHardCopy);
			fieldHardCopy.Click += FieldHardCopy_Click;
			// Passing nulls opens the dialogs with empty fields. The restore path below passes the
			// saved text instead.
			view.FindViewById<FieldSettingsSwitch>(Resource.Id.fieldChangePassword).Click += (s, e) => ShowChangePassDialog(null, null);
			view.FindViewById<FieldSettingsSwitch>(Resource.Id.fieldChangeEmail).Click += (s, e) => ShowChangeEmailDialog(null);

			// After recreation, the saved flags reopen any dialog that was open, filled with the
			// text the user had typed.
			if (savedInstanceState != null)
			{
				if (savedInstanceState.GetBoolean(BundleFields.DialogChangePass))
					ShowChangePassDialog(savedInstanceState.GetString(BundleFields.PrevValue), savedInstanceState.GetString(BundleFields.Value));
				if (savedInstanceState.GetBoolean(BundleFields.DialogChangeEmail))
					ShowChangeEmailDialog(savedInstanceState.GetString(BundleFields.Value));
			}

			return view;
		}

		void UpdateGui()
		{
			Account account = AppLk.AccountManager.CurrentAccount;
			bool isRefreshing = account.IsDeliverySettingsRefreshing;
			// The value is captured now and applied later on the UI thread through Post.
			swipeRefreshLayout.Post(() => { swipeRefreshLayout.Refreshing = isRefreshing; });

			fieldSoftCopy.InProgress = account.IsDeliverySettingsSoftUpdating;
			// While an update of a switch is running, its checked state is not overwritten from
			// the account.
			if (!fieldSoftCopy.InProgress)
				fieldSoftCopy.SetCheckedFast(account.SendSoftCopy == true);
			fieldHardCopy.InProgress = account.IsDeliverySettingsHardUpdating;
			if (!fieldHardCopy.InProgress)
				fieldHardCopy.SetCheckedFast(account.SendHardCopy);

			bool inProgress = account.PasswordChangeInProgress || account.EmailChangeInProgress;
			// One progress dialog covers both password and e-mail changes. It is shown once when
			// either starts and dismissed when neither is running.
			if (inProgress && progressDialog == null)
				progressDialog = UiHelper.ShowProgressDialog(Activity);
			else if (!inProgress && progressDialog != null)
			{
				progressDialog.Dismiss();
				progressDialog = null;
			}
		}

		void UpdateDataIfNeed()
		{
			// Delivery settings are fetched again only if the last refresh is more than one hour
			// old. For example, 61 minutes ago triggers a refresh and 59 minutes does not.
			if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastDeliverySettingsRefreshTime > new TimeSpan(1, 0, 0))
			{
				AppLk.AccountManager.CurrentAccount.RefreshDeliverySettings();
			}
		}

		private void FieldSoftCopy_Click(object sender, EventArgs e)
		{
			// Requests the opposite of the switch's current checked state. The switch then shows
			// progress until the account reports success or an error.
			AppLk.AccountManager.CurrentAccount.UpdateDeliverySettingsSoft(!fieldSoftCopy.Checked);
			UpdateGui();
		}

		private void FieldHardCopy_Click(object sender, EventArgs e)
		{
			AppLk.AccountManager.CurrentAccount.UpdateDeliverySettingsHard(!fieldHardCopy.Checked);
			UpdateGui();
		}

		/// <summary>Диалог смены пароля: текущий пароль проверяется локально, новый уходит на сервер</summary>
		private void ShowChangePassDialog(string oldPassword, string newPassword)
		{
			// Guard so that a second click, or a restore, does not open a second dialog.
			if (changePassDialog != null)
				return;

			View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_change_password, null);
			etOldPassword = view.FindViewById<EditText>(Resource.Id.etOldPassword);
			etOldPassword.Text = oldPassword;
			etNewPassword = view.FindViewById<EditText>(Resource.Id.etNewPassword);
			etNewPassword.Text = newPassword;
			// The closed callback clears the field so the dialog can be opened again later.
			changePassDialog = ShowInputDialog(Resource.String.settings_change_password, view, ChangePassword, () => changePassDialog = null);
		}

		private void ChangePassword()
		{
			// The old password must pass AccountManager.CheckPassword, and an empty new password
			// is rejected; each failure only shows a snackbar and sends nothing.
			if (!AppLk.AccountManager.CheckPassword(etOldPassword.Text))
				mainActivity.ShowOkSnackbar(Resources.GetString(Resource.String.settings_wrong_password));
			else if (string.IsNullOrEmpty(etNewPassword.Text))
				mainActivity.ShowOkSnackbar(Resources.GetString(Resource.String.PASSWORD_EMPTY));
			else
			{
				AppLk.AccountManager.CurrentAccount.ChangePassword(etNewPassword.Text);
				UpdateGui();
			}
		}

		/// <summary>Диалог смены e-mail</summary>
		private void ShowChangeEmailDialog(string newEmail)
		{
			if (changeEmailDialog != null)
				return;

			View view = Activity.LayoutInflater.Inflate(Resource.Layout.dialog_change_email, null);
			etNewEmail = view.FindViewById<EditText>(Resource.Id.etNewEmail);
			etNewEmail.Text = newEmail;
			changeEmailDialog = ShowInputDialog(Resource.String.settings_change_email, view, () =>
			{
				AppLk.AccountManager.CurrentAccount.ChangeEmail(etNewEmail.Text);
				UpdateGui();
			}, () => changeEmailDialog = null);
		}

		/// <summary>Диалог с полями ввода: "OK" выполняет действие, "Отмена" закрывает; closed - диалог закрыт</summary>
		private Android.Support.V7.App.AlertDialog ShowInputDialog(int titleRes, View view, Action ok, Action closed)
		{
			Android.Support.V7.App.AlertDialog dialog = null;
			var builder = new Android.Support.V7.App.AlertDialog.Builder(Activity, LkColors.DialogStyle);
			builder.SetTitle(titleRes);
			builder.SetView(view);

			// OK first clears the dialog field through closed, then runs the action. An
			// AlertDialog button dismisses the dialog without raising CancelEvent, so closed runs
			// once.
			builder.SetPositiveButton(Resource.String.OK, (object s, DialogClickEventArgs e) =>
			{
				closed();
				ok();
			});
			builder.SetNegativeButton(Resource.String.Cancel, (object s, DialogClickEventArgs e) =>
			{
				// Uses Cancel rather than Dismiss so that CancelEvent fires and closed clears the
				// field, the same as for a back press.
				dialog.Cancel();
			});

			dialog = builder.Show();
			// Clicks can only come after Show, so dialog is already assigned when the
			// negative-button lambda runs.
			dialog.CancelEvent += (object s, EventArgs e) =>
			{
				closed();
			};
			return dialog;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// The flags record which dialogs are open. Text is saved only for an open dialog and
			// is read back in OnCreateView.
			outState.PutBoolean(BundleFields.DialogChangePass, changePassDialog != null);
			outState.PutBoolean(BundleFields.DialogChangeEmail, changeEmailDialog != null);
			if (changePassDialog != null)
			{
				outState.PutString(BundleFields.PrevValue, etOldPassword.Text);
				outState.PutString(BundleFields.Value, etNewPassword.Text);
			}
			if (changeEmailDialog != null)
				outState.PutString(BundleFields.Value, etNewEmail.Text);

			base.OnSaveInstanceState(outState);
		}

		public override void OnResume()
		{
			base.OnResume();
			AddEvents(AppLk.AccountManager.CurrentAccount);
			// The refresh check and the redraw come after AddEvents, so the completion events of a
			// refresh started here reach this fragment.
			UpdateDataIfNeed();
			UpdateGui();
			AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
		}

		public override void OnPause()
		{
			base.OnPause();
			RemoveEvents(AppLk.AccountManager.CurrentAccount);
			AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
			// Pausing removes the progress dialog. UpdateGui shows it again on resume if a change
			// is still running.
			if (progressDialog != null)
			{
				progressDialog.Dismiss();
				progressDialog = null;
			}
			if (swipeRefreshLayout != null)
			{
				swipeRefreshLayout.Refreshing = false;
				swipeRefreshLayout.DestroyDrawingCache();
				swipeRefreshLayout.ClearAnimation();
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			// Input dialogs are dismissed only on destroy, so they survive pause and resume. After
			// recreation, the bundle reopens them.
			if (changePassDialog != null)
			{
				changePassDialog.Dismiss();
				changePassDialog = null;
			}
			if (changeEmailDialog != null)
			{
				changeEmailDialog.Dismiss();
				changeEmailDialog = null;
			}
		}

		void AddEvents(Account account)
		{
			account.OnDeliverySettingsRefresh += OnInfoRefresh;
			account.OnDeliverySettingsRefreshError += OnInfoRefreshError;
			account.OnUpdateDeliverySettingsSoftRefresh += OnInfoRefresh;
			account.OnUpdateDeliverySettingsSoftRefreshError += OnInfoRefreshError;
			account.OnUpdateDeliverySettingsHardRefresh += OnInfoRefresh;
			account.OnUpdateDeliverySettingsHardRefreshError += OnInfoRefreshError;
			account.OnPasswordChange += OnPasswordChange;
			// Password and e-mail errors use the same handler as refresh errors: redraw, then show
			// the error text.
			account.OnPasswordChangeError += OnInfoRefreshError;
			account.OnEmailChange += OnEmailChange;
			account.OnEmailChangeError += OnInfoRefreshError;
		}

		void RemoveEvents(Account account)
		{
			account.OnDeliverySettingsRefresh -= OnInfoRefresh;
			account.OnDeliverySettingsRefreshError -= OnInfoRefreshError;
			account.OnUpdateDeliverySettingsSoftRefresh -= OnInfoRefresh;
			account.OnUpdateDeliverySettingsSoftRefreshError -= OnInfoRefreshError;
			account.OnUpdateDeliverySettingsHardRefresh -= OnInfoRefresh;
			account.OnUpdateDeliverySettingsHardRefreshError -= OnInfoRefreshError;
			account.OnPasswordChange -= OnPasswordChange;
			account.OnPasswordChangeError -= OnInfoRefreshError;
			account.OnEmailChange -= OnEmailChange;
			account.OnEmailChangeError -= OnInfoRefreshError;
		}

		void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
		{
			RemoveEvents(oldAcc);
			AddEvents(newAcc);

			// The spinner is stopped first. UpdateGui sets it again through Post if the new
			// account is already refreshing.
			swipeRefreshLayout.Refreshing = false;
			UpdateDataIfNeed();
			UpdateGui();
		}

		void OnInfoRefreshError(string error)
		{
			UpdateGui();
			mainActivity.ShowOkSnackbar(error);
		}

		void OnInfoRefresh()
		{
			UpdateGui();
		}

		void OnPasswordChange()
		{
			UpdateGui();
			mainActivity.ShowOkSnackbar(Resources.GetString(Resource.String.settings_password_changed));
		}

		void OnEmailChange()
		{
			UpdateGui();
			mainActivity.ShowOkSnackbar(Resources.GetString(Resource.String.settings_email_changed));
		}

		public void OnRefresh(object sender, EventArgs e)
		{
			// The spinner turns on at once. UpdateGui turns it off when a refresh event arrives
			// and IsDeliverySettingsRefreshing is false.
			swipeRefreshLayout.Refreshing = true;
			AppLk.AccountManager.CurrentAccount.RefreshDeliverySettings();
		}
	}
}
