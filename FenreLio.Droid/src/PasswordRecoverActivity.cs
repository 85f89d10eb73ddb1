/*
 * Lets a user ask for a password reset for an account number. The login may be prefilled from the
 * intent; it is checked locally and then passed to the shared account manager. Handlers for the
 * button and for the manager's complete and error events are attached in OnResume and detached in
 * OnPause, so only the visible screen reacts. While a request is running, the button is disabled
 * and a progress dialog is shown. Either result event restores both and shows a snackbar.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    /// <summary>
    /// Восстановление пароля: новый пароль приходит на e-mail лицевого счёта
    /// </summary>
    [Activity(Label = "@string/password_recover_caption", MainLauncher = false, Theme = "@style/Theme.AppTheme.Login", WindowSoftInputMode = SoftInput.StateHidden)]
    public class PasswordRecoverActivity : AppCompatActivity
    {
        Button btRecover;
        TextInputEditText etLogin;
        View parentLayout;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PasswordRecoverActivityLayout);

            this.btRecover = this.FindViewById<Button>(Resource.Id.btRecover);
            this.etLogin = this.FindViewById<TextInputEditText>(Resource.Id.etLogin);
            this.parentLayout = this.FindViewById(Android.Resource.Id.Content);

            // Limits input to 9 characters. Nine decimal digits (at most 999999999) always fit in
            // uint, so a numeric entry never overflows the parse below.
            etLogin.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(9) });
            // Prefills the login that the starting screen put under BundleFields.Login.
            etLogin.Text = this.Intent.GetStringExtra(BundleFields.Login);
        }

        protected override void OnResume()
        {
            base.OnResume();
            btRecover.Click += RecoverClick;
            AppLk.AccountManager.OnRecoverPasswordComplete += AccountManager_OnRecoverPasswordComplete;
            AppLk.AccountManager.OnRecoverPasswordError += AccountManager_OnRecoverPasswordError;
        }

        protected override void OnPause()
        {
            base.OnPause();
            btRecover.Click -= RecoverClick;
            AppLk.AccountManager.OnRecoverPasswordComplete -= AccountManager_OnRecoverPasswordComplete;
            AppLk.AccountManager.OnRecoverPasswordError -= AccountManager_OnRecoverPasswordError;
        }

        void RecoverClick(object sender, EventArgs e)
        {
            UiHelper.HideKeyboard(this);

            string login = etLogin.Text.Trim();
            uint uLogin = 0;

            // не введен логин
            if (login == "")
            {
                UiHelper.ShowOkSnackbar(parentLayout, Resource.String.LOGIN_EMPTY);
                return;
            }

            // логин не число
            if (uint.TryParse(login, out uLogin) == false)
            {
                // Reached for text that TryParse cannot read as an unsigned number, for example
                // "12a".
                UiHelper.ShowOkSnackbar(parentLayout, Resource.String.LOGIN_WRONG_NOT_NUMBER);
                return;
            }

            // The button stays disabled until HideProgressBar runs from one of the manager's
            // result events, so a second request cannot start meanwhile.
            btRecover.Enabled = false;
            progressDialog = UiHelper.ShowProgressDialog(this);
            AppLk.AccountManager.RecoverPassword(uLogin);
        }

        void AccountManager_OnRecoverPasswordComplete()
        {
            HideProgressBar();
            UiHelper.ShowOkSnackbar(parentLayout, Resource.String.password_recover_complete);
        }

        void AccountManager_OnRecoverPasswordError(int code, string message)
        {
            HideProgressBar();
            UiHelper.ShowOkSnackbar(parentLayout, message);
        }

        void HideProgressBar()
        {
            btRecover.Enabled = true;
            // Stores whatever HideProgressDialog returns, so the field tracks the dialog state for
            // the next call.
            progressDialog = UiHelper.HideProgressDialog(progressDialog);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Closes a dialog that is still shown if the activity is destroyed while a request
            // runs.
            HideProgressBar();
        }
    }
}
