/*
 * Handles sign-in. It collects a numeric login and a password, checks them locally, and passes
 * them to the shared account manager. That manager's OnLogin and OnLoginError events then either
 * open the main screen or re-enable the form and show an error. Links open registration and
 * password recovery; registration results come back through OnActivityResult, which can reopen
 * registration or fill in the credentials and log in automatically. Account events are attached in
 * OnResume and detached in OnPause, so login results are handled only while the screen is resumed,
 * and loginInProgress carries the busy state through saved instance state.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content.Res;
using Android.Text;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using FenreLio;

namespace FenreLio.Droid
{
    /// <summary>
    /// The activity is not the launcher and starts with the soft keyboard hidden; because it
    /// declares Keyboard and KeyboardHidden changes, it is not recreated when those change.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = false, Theme = "@style/Theme.AppTheme.Login", WindowSoftInputMode = SoftInput.StateHidden, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Keyboard | global::Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class LoginActivity : AppCompatActivity
    {
        Button btLogin;
        TextInputEditText etPassword;
        TextInputEditText etLogin;
        View parentLayout;
        TextView linkRecoveryPassword;
        TextView linkRegister;

        private const string LOG_TAG = "LoginActivity";
        /// <summary>
        /// The two request codes mark which child screen was started, but OnActivityResult handles
        /// both codes in the same way.
        /// </summary>
        const int REGISTRATION_REQUEST_CODE = 11;
        const int REGISTRATION_STATUS_REQUEST_CODE = 12;

        /// <summary>
        /// Keys of boolean and string extras that OnActivityResult reads from the result Intent of
        /// the registration screens.
        /// </summary>
        public const string sNeedShowRegistration       = "needShowRegistration";
        public const string sNeedShowRegistrationSpecify= "needShowRegistrationSpecify";
        public const string sNeedAutoLogin              = "needAutoLogin";

        public const string sPassword                   = "password";
        public const string sLogin                      = "login";

        /// <summary>
        /// Bundle key for loginInProgress, so the busy form and progress dialog can be restored
        /// after the activity is recreated.
        /// </summary>
        const string sLoginInProgress = "loginInProgress";
        bool loginInProgress = false;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.LoginActivityLayout);

            // get controls
            this.btLogin = this.FindViewById<Button>(Resource.Id.btLogin);
            btLogin.Click += LoginClick;

            this.etLogin = this.FindViewById<TextInputEditText>(Resource.Id.etLogin);

            this.etPassword = this.FindViewById<TextInputEditText>(Resource.Id.etPassword);
            this.etPassword.EditorAction += PasswordAction;

            this.parentLayout = this.FindViewById(Android.Resource.Id.Content);
            this.linkRecoveryPassword = this.FindViewById<TextView>(Resource.Id.linkRecoveryPassword);

            this.linkRegister = this.FindViewById<TextView>(Resource.Id.linkRegister);

            // The nine-character limit matches the longest login that Login accepts.
            int maxLogin = 9;
            etLogin.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLogin) });

            // When the activity is launched with LaunchParams set to "StartRegistration", the
            // registration flow opens at once; any other value, or no value, leaves the login form
            // showing.
            string action = this.Intent.GetStringExtra("LaunchParams");
            if (action != null)
                if (action == "StartRegistration")
                    this.ShowRegistrationActivity();
        }

        /// <summary>
        /// An account that has never registered gets the quick registration screen; in every other
        /// state, ShowRegistrationActivity picks the screen.
        /// </summary>
        private void LinkRegister_Click(object sender, EventArgs e)
        {
            if (AppLk.RegistrationManager.Status == FenreLio.Registration.ERegistrationStatus.NotRegister)
            {
                ShowQuickRegistrationActivity();
                return;
            }
            ShowRegistrationActivity();
        }
        private void ShowQuickRegistrationActivity()
        {
            this.StartActivityForResult(typeof(QuickRegistrationActivity), REGISTRATION_REQUEST_CODE);
        }
        /// <summary>
        /// Maps the registration status to a screen. Only NotRegister, or NotRegistered with
        /// forceRunRegistrationActivity set, opens the registration form; the other listed statuses
        /// open the status screen. A status not listed here opens nothing.
        /// </summary>
        public void ShowRegistrationActivity(bool forceRunRegistrationActivity = false)
        {
            var status = AppLk.RegistrationManager.Status;

            // неизвестное состояние
            if (status == FenreLio.Registration.ERegistrationStatus.NotRegister)
            {
                this.StartActivityForResult(typeof(RegistrationActivity), REGISTRATION_REQUEST_CODE);
                return;
            }
            // регистрация в обработке
            if (status == FenreLio.Registration.ERegistrationStatus.SendedRegistered ||
                status == FenreLio.Registration.ERegistrationStatus.NotReceivedStatus)
            {
                this.StartActivityForResult(typeof(RegistrationStatusActivity), REGISTRATION_STATUS_REQUEST_CODE);
                return;
            }
            // операция отменена
            if (status == FenreLio.Registration.ERegistrationStatus.RegistrationCanceled)
            {
                this.StartActivityForResult(typeof(RegistrationStatusActivity), REGISTRATION_STATUS_REQUEST_CODE);
                return;
            }
            // регистрация отклонена
            if (status == FenreLio.Registration.ERegistrationStatus.NotRegistered)
            {
                if (forceRunRegistrationActivity)
                {
                    this.StartActivityForResult(typeof(RegistrationActivity), REGISTRATION_REQUEST_CODE);
                    return;
                }
                this.StartActivityForResult(typeof(RegistrationStatusActivity), REGISTRATION_STATUS_REQUEST_CODE);
                return;
            }
            // пользователь отменил вторую фазу
            if (status == FenreLio.Registration.ERegistrationStatus.CancelUserCancel)
            {
                this.StartActivityForResult(typeof(RegistrationStatusActivity), REGISTRATION_STATUS_REQUEST_CODE);
                return;
            }

            // зарегистрирован
            if (status == FenreLio.Registration.ERegistrationStatus.Registered ||
                status == FenreLio.Registration.ERegistrationStatus.Reattachment)
            {
                this.StartActivityForResult(typeof(RegistrationStatusActivity), REGISTRATION_STATUS_REQUEST_CODE);
                return;
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results from both request codes are checked in a fixed order, and the first flag
            // that is set wins. A result that sets both needShowRegistration and needAutoLogin
            // reopens registration and does not log in.
            if (requestCode == REGISTRATION_REQUEST_CODE || requestCode == REGISTRATION_STATUS_REQUEST_CODE)
            {
                if (data != null)
                {
                    // пользователь хочет зарегистрироваться
                    bool needShowRegistration = data.GetBooleanExtra(sNeedShowRegistration, false);
                    if (needShowRegistration)
                    {
                        this.ShowRegistrationActivity();
                        return;
                    }

                    // показать страницу регистрации и дать пользователю сменить данные ввода
                    bool needShowRegistrationSpecify = data.GetBooleanExtra(sNeedShowRegistrationSpecify, false);
                    if (needShowRegistrationSpecify)
                    {
                        this.ShowRegistrationActivity(true);
                        return;
                    }

                    // включить таймер срабатывания авторизации
                    bool needAutoLogin = data.GetBooleanExtra(sNeedAutoLogin, false);
                    if (needAutoLogin)
                    {
                        string login = data.GetStringExtra(sLogin);
                        string password = data.GetStringExtra(sPassword);
                        // Auto-login runs only when both strings are present and non-empty.
                        // Login() then checks them again, so a bad login from the result still
                        // gets the normal error snackbar.
                        if (login != null && password != null)
                        {
                            if (login.Length > 0 && password.Length > 0)
                            {
                                etLogin.Text = login;
                                etPassword.Text = password;
                                Login();
                            }
                        }
                    }
                }
            }
        }

        private void LinkRecoverPassword_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(PasswordRecoverActivity));
            // The trimmed login is passed on so the recovery screen can start with it filled in.
            intent.PutExtra(BundleFields.Login, etLogin.Text.Trim());
            this.StartActivity(intent);
        }

        void EtLogin_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(sLoginInProgress, loginInProgress);
        }
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            // Only the disabled form and the dialog are restored here; the request is not sent
            // again. A result that arrives later is still delivered through the events attached in
            // OnResume.
            loginInProgress = savedInstanceState.GetBoolean(sLoginInProgress);
            if (loginInProgress)
            {
                btLogin.Enabled = false;
                etPassword.Enabled = false;
                UiHelper.HideKeyboard(this);
                ShowProgressBar();
            }
        }

        void PasswordAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                Login();
            }
        }

        void LoginClick(object sender, EventArgs e)
        {
            Login();
        }

        void Login()
        {
            // The checks run in order and stop at the first failure. For example, "1234567" fails
            // the length check, and "-1234567" is eight characters long but fails uint.TryParse.
            // "12345678" passes and becomes 12345678, and any nine-digit value fits in uint, whose
            // maximum has ten digits.
            UiHelper.HideKeyboard(this);

            // Trim runs before the length check, so surrounding spaces do not count toward the 8
            // or 9 characters. The password is not trimmed.
            string login = etLogin.Text.Trim();
            string passwd = etPassword.Text;
            uint uLogin = 0;

            // не ведены логин и пароль
            if (login == "")
            {
                ShowOkSnackbar(Resource.String.LOGIN_EMPTY);
                return;
            }

            // неправильная длинна логина
            if (login.Length != 9 && login.Length != 8)
            {
                ShowOkSnackbar(Resource.String.LOGIN_WRONG);
                return;
            }

            // логин не число
            if (uint.TryParse(login, out uLogin) == false)
            {
                ShowOkSnackbar(Resource.String.LOGIN_WRONG_NOT_NUMBER);
                return;
            }

            // не введен пароль
            if (passwd == "")
            {
                ShowOkSnackbar(Resource.String.PASSWORD_EMPTY);
                return;
            }

            // The busy state is set before the request is sent. AccountManager_OnLoginError undoes
            // it, and on success the activity finishes.
            loginInProgress = true;
            btLogin.Enabled = false;
            etPassword.Enabled = false;
            ShowProgressBar();

            AppLk.AccountManager.Login(uLogin, passwd);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Click handlers are attached here and removed in OnPause, so each resume adds exactly
            // one handler and does not stack them.
            linkRecoveryPassword.Click += LinkRecoverPassword_Click;
            linkRegister.Click += LinkRegister_Click;

            // An account that is already logged in skips the form and goes straight to the main
            // screen. This check runs before the login events are attached.
            if (AppLk.AccountManager.CurrentAccount != null)
                if (AppLk.AccountManager.CurrentAccount.IsLogin == true)
                    LoginComplete();

            AppLk.AccountManager.OnLogin += AccountManager_OnLogin;
            AppLk.AccountManager.OnLoginError += AccountManager_OnLoginError;
        }
        protected override void OnPause()
        {
            base.OnPause();

            linkRecoveryPassword.Click -= LinkRecoverPassword_Click;
            linkRegister.Click -= LinkRegister_Click;

            AppLk.AccountManager.OnLogin -= AccountManager_OnLogin;
            AppLk.AccountManager.OnLoginError -= AccountManager_OnLoginError;
        }

        /// <summary>
        /// Reverses the busy state set in Login so the user can retry, then shows the manager's
        /// error text.
        /// </summary>
        void AccountManager_OnLoginError(string error)
        {
            loginInProgress = false;

            btLogin.Enabled = true;
            etPassword.Enabled = true;
            HideProgressBar();

            ShowOkSnackbar(error);
        }

        void AccountManager_OnLogin()
        {
            LoginComplete();
        }
        /// <summary>
        /// Finish removes the login screen, so the back button from the main screen does not return
        /// to it.
        /// </summary>
        void LoginComplete()
        {
            this.StartActivity(typeof(MainActivity));
            this.Finish();
        }
        void ShowOkSnackbar(int resMessage)
        {
            // The close action has an empty handler; tapping it only dismisses the snackbar.
            Snackbar.Make(parentLayout, resMessage, Snackbar.LengthLong)
                    .SetAction(Resource.String.close, (view) => { }).SetActionTextColor(this.Resources.GetColor(Resource.Color.colorItemText))
                    .Show();
        }
        void ShowOkSnackbar(string message)
        {
            Snackbar.Make(parentLayout, message, Snackbar.LengthLong)
                    .SetAction(Resource.String.close, (view) => { }).SetActionTextColor(this.Resources.GetColor(Resource.Color.colorItemText))
                    .Show();
        }
        /// <summary>
        /// Each call creates a new dialog and stores it in progressDialog. The dialog cannot be
        /// cancelled by the back button or by touching outside it, so only HideProgressBar or
        /// OnDestroy removes it. The custom spinner drawable is applied after Show().
        /// </summary>
        void ShowProgressBar()
        {
            progressDialog = new ProgressDialog(this, Resource.Style.MyAlertDialogTheme);
            progressDialog.SetCancelable(false);
            progressDialog.SetCanceledOnTouchOutside(false);
            progressDialog.Indeterminate = true;
            progressDialog.SetMessage("Аутентификация...");
            progressDialog.Show();
            var drawable = ResourcesCompat.GetDrawable(this.Resources, Resource.Drawable.circle_progress, null);
            progressDialog.SetIndeterminateDrawable(drawable);
        }
        void HideProgressBar()
        {
            // The null check makes repeated calls harmless, and clearing the field lets OnDestroy
            // skip a dialog that is already gone.
            if (progressDialog != null)
            {
                progressDialog.Cancel();
                progressDialog.Dispose();
                progressDialog = null;
            }
        }

        protected override void OnDestroy()
        {
            // Disposes the managed wrappers of the views and the dialog and clears their fields,
            // then disposes the activity itself and requests a garbage collection.
            base.OnDestroy();

            if (this.btLogin != null)
            {
                this.btLogin.Dispose();
                this.btLogin = null;
            }
            if (this.etPassword != null)
            {
                this.etPassword.Dispose();
                this.etPassword = null;
            }
            if (this.etLogin != null)
            {
                this.etLogin.Dispose();
                this.etLogin = null;
            }
            if (parentLayout != null)
            {
                parentLayout.Dispose();
                parentLayout = null;
            }
            if (linkRecoveryPassword != null)
            {
                linkRecoveryPassword.Dispose();
                linkRecoveryPassword = null;
            }
            if (linkRegister != null)
            {
                linkRegister.Dispose();
                linkRegister = null;
            }
            if (progressDialog != null)
            {
                progressDialog.Dismiss();
                progressDialog.Dispose();
                progressDialog = null;
            }
            this.Dispose();
            GC.Collect();
        }
    }
}
