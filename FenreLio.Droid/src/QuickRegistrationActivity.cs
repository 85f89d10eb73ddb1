/*
 * Drives two-step quick registration through the shared quick registration manager. Step one sends
 * the account number, e-mail and phone with Start. When that request completes and the manager is
 * not yet completed, the form locks those fields and reveals the password field and the register
 * button. Step two sends the password with Complete. On completion the activity returns Ok with
 * auto-login extras. A numberNotFound error instead offers to finish with a request to open the
 * full registration form. Handlers are attached only between OnResume and OnPause.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using FenreLio.Registration;
using FenreLio.RequestAdapter;

namespace FenreLio.Droid
{
    /// <summary>
    /// Быстрая регистрация: лицевой счёт, e-mail и телефон проверяет сервер, затем задаётся пароль
    /// </summary>
    [Activity(Label = "@string/quick_registration_caption", MainLauncher = false, Theme = "@style/Theme.AppTheme.Login", WindowSoftInputMode = SoftInput.StateHidden)]
    public class QuickRegistrationActivity : AppCompatActivity
    {
        TextInputEditText etAccount;
        TextInputEditText etEmail;
        TextInputEditText etPhone;
        TextInputEditText etPassword;
        View passwordLayout;
        Button btNext;
        Button btRegister;
        View parentLayout;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.QuickRegistrationActivityLayout);

            this.etAccount = this.FindViewById<TextInputEditText>(Resource.Id.etAccount);
            this.etEmail = this.FindViewById<TextInputEditText>(Resource.Id.etEmail);
            this.etPhone = this.FindViewById<TextInputEditText>(Resource.Id.etPhone);
            this.etPassword = this.FindViewById<TextInputEditText>(Resource.Id.etPassword);
            this.passwordLayout = this.FindViewById(Resource.Id.passwordLayout);
            this.btNext = this.FindViewById<Button>(Resource.Id.btNext);
            this.btRegister = this.FindViewById<Button>(Resource.Id.btRegister);
            this.parentLayout = this.FindViewById(Android.Resource.Id.Content);
        }

        protected override void OnResume()
        {
            base.OnResume();
            btNext.Click += NextClick;
            btRegister.Click += RegisterClick;
            AppLk.QuickRegistrationManager.OnRequestComplete += QuickRegistrationManager_OnRequestComplete;
            AppLk.QuickRegistrationManager.OnError += QuickRegistrationManager_OnError;
        }

        protected override void OnPause()
        {
            base.OnPause();
            btNext.Click -= NextClick;
            btRegister.Click -= RegisterClick;
            AppLk.QuickRegistrationManager.OnRequestComplete -= QuickRegistrationManager_OnRequestComplete;
            AppLk.QuickRegistrationManager.OnError -= QuickRegistrationManager_OnError;
        }

        void NextClick(object sender, EventArgs e)
        {
            UiHelper.HideKeyboard(this);
            ShowProgressBar();
            // Values are only trimmed, not checked here. The outcome arrives through
            // OnRequestComplete or OnError.
            AppLk.QuickRegistrationManager.Start(etAccount.Text.Trim(), etEmail.Text.Trim(), etPhone.Text.Trim());
        }

        void RegisterClick(object sender, EventArgs e)
        {
            UiHelper.HideKeyboard(this);

            // не введен пароль
            if (etPassword.Text == "")
            {
                UiHelper.ShowOkSnackbar(parentLayout, Resource.String.PASSWORD_EMPTY);
                return;
            }

            ShowProgressBar();
            // The password is sent untrimmed, and the same field text is later returned as the
            // auto-login password, so the two match.
            AppLk.QuickRegistrationManager.Complete(etPassword.Text);
        }

        void QuickRegistrationManager_OnRequestComplete(IRequestAdapter ra)
        {
            // This handler serves both steps; IsCompleted on the manager tells them apart.
            HideProgressBar();
            var manager = AppLk.QuickRegistrationManager;

            // пароль задан - входим в личный кабинет
            if (manager.IsCompleted)
            {
                // Result extras for the screen that started this one: the auto-login flag, the
                // account number the manager holds, and the password still in the field.
                var data = new Intent();
                data.PutExtra(LoginActivity.sNeedAutoLogin, true);
                data.PutExtra(LoginActivity.sLogin, manager.AccountNumber);
                data.PutExtra(LoginActivity.sPassword, etPassword.Text);
                this.SetResult(Result.Ok, data);
                this.Finish();
                return;
            }

            // данные приняты - осталось задать пароль
            etAccount.Enabled = etEmail.Enabled = etPhone.Enabled = false;
            // Hiding Next stops Start from being sent again with edited data, and the locked
            // fields keep showing what the server accepted.
            btNext.Visibility = ViewStates.Gone;
            passwordLayout.Visibility = ViewStates.Visible;
            btRegister.Visibility = ViewStates.Visible;
        }

        void QuickRegistrationManager_OnError(IRequestAdapter ra, string error)
        {
            HideProgressBar();

            // в лицевом счёте нет телефона или e-mail - только заявка на регистрацию
            if (AppLk.QuickRegistrationManager.ErrorCode == (int)StartQuickRegistrationRequestAdapter.ErrorCodes.numberNotFound)
            {
                // An indefinite snackbar stays until it is dismissed or its action is tapped.
                // Tapping the action ends this screen with a request to show the registration
                // form.
                Snackbar.Make(parentLayout, error, Snackbar.LengthIndefinite)
                        .SetAction(Resource.String.registration_request, (view) => ShowRegistration())
                        .Show();
                return;
            }
            UiHelper.ShowOkSnackbar(parentLayout, error);
        }

        void ShowRegistration()
        {
            var data = new Intent();
            data.PutExtra(LoginActivity.sNeedShowRegistration, true);
            // The result carries only the show-registration flag, with no login data.
            this.SetResult(Result.Ok, data);
            this.Finish();
        }

        void ShowProgressBar()
        {
            // Both buttons are disabled together whichever step is running, so no second request
            // can be started while one is in progress.
            btNext.Enabled = btRegister.Enabled = false;
            progressDialog = UiHelper.ShowProgressDialog(this);
        }

        void HideProgressBar()
        {
            btNext.Enabled = btRegister.Enabled = true;
            progressDialog = UiHelper.HideProgressDialog(progressDialog);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Dismisses any dialog still shown if the activity goes away during a request.
            HideProgressBar();
        }
    }
}
