/*
 * Shows the state of the registration request held by the shared registration manager and offers
 * the action each state allows. UpdateView maps the status to a caption and to which of the
 * comment, password field and buttons are visible. It runs on every resume, on each status change
 * and after request completions that do not finish the screen. Setting a password for an approved
 * request finishes with auto-login extras. The Specify and New request buttons finish with a flag
 * that tells the caller which form to open, and New request resets the manager first.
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
    /// Статус заявки на регистрацию: одобренная - задать пароль, требующая уточнения - уточнить, отклонённая - подать новую
    /// </summary>
    [Activity(Label = "@string/registration_status_caption", MainLauncher = false, Theme = "@style/Theme.AppTheme.Login", WindowSoftInputMode = SoftInput.StateHidden)]
    public class RegistrationStatusActivity : AppCompatActivity
    {
        /// <summary>
        /// Non-null only between this instance's OnResume and OnPause.
        /// </summary>
        public static RegistrationStatusActivity CurrentInstance { get; private set; }

        TextView tvStatus;
        TextView tvComment;
        View passwordLayout;
        TextInputEditText etPassword;
        Button btComplete;
        Button btSpecify;
        Button btNewRequest;
        Button btRefresh;
        View parentLayout;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.RegistrationStatusActivityLayout);

            this.tvStatus = this.FindViewById<TextView>(Resource.Id.tvStatus);
            this.tvComment = this.FindViewById<TextView>(Resource.Id.tvComment);
            this.passwordLayout = this.FindViewById(Resource.Id.passwordLayout);
            this.etPassword = this.FindViewById<TextInputEditText>(Resource.Id.etPassword);
            this.btComplete = this.FindViewById<Button>(Resource.Id.btComplete);
            this.btSpecify = this.FindViewById<Button>(Resource.Id.btSpecify);
            this.btNewRequest = this.FindViewById<Button>(Resource.Id.btNewRequest);
            this.btRefresh = this.FindViewById<Button>(Resource.Id.btRefresh);
            this.parentLayout = this.FindViewById(Android.Resource.Id.Content);
        }

        protected override void OnResume()
        {
            base.OnResume();
            CurrentInstance = this;
            btComplete.Click += CompleteClick;
            btSpecify.Click += SpecifyClick;
            btNewRequest.Click += NewRequestClick;
            btRefresh.Click += RefreshClick;
            AppLk.RegistrationManager.OnChangeStatus += RegistrationManager_OnChangeStatus;
            AppLk.RegistrationManager.OnRequestComplete += RegistrationManager_OnRequestComplete;
            AppLk.RegistrationManager.OnError += RegistrationManager_OnError;
            // The status event is not received while paused, so the view is rebuilt on each resume
            // in case the status changed meanwhile.
            UpdateView();
        }

        protected override void OnPause()
        {
            base.OnPause();
            CurrentInstance = null;
            btComplete.Click -= CompleteClick;
            btSpecify.Click -= SpecifyClick;
            btNewRequest.Click -= NewRequestClick;
            btRefresh.Click -= RefreshClick;
            AppLk.RegistrationManager.OnChangeStatus -= RegistrationManager_OnChangeStatus;
            AppLk.RegistrationManager.OnRequestComplete -= RegistrationManager_OnRequestComplete;
            AppLk.RegistrationManager.OnError -= RegistrationManager_OnError;
        }

        void UpdateView()
        {
            var status = AppLk.RegistrationManager.Status;
            tvStatus.Text = GetString(StatusText(status));
            tvComment.Text = AppLk.RegistrationManager.GetRegistrationInfo().OperatorComment;
            // Example: for approved, the screen shows the caption, the password field and the
            // Complete button, while the comment and the Specify, New request and Refresh buttons
            // are gone.
            tvComment.Visibility = Shown(status == ERegistrationStatus.needSpecify || status == ERegistrationStatus.rejected || status == ERegistrationStatus.invitedToOffice);
            passwordLayout.Visibility = btComplete.Visibility = Shown(status == ERegistrationStatus.approved);
            btSpecify.Visibility = Shown(status == ERegistrationStatus.needSpecify);
            // The button conditions cover separate sets of statuses, so at most one of Complete,
            // Specify, New request and Refresh is visible at a time.
            btNewRequest.Visibility = Shown(status == ERegistrationStatus.rejected || status == ERegistrationStatus.invitedToOffice || status == ERegistrationStatus.complete);
            btRefresh.Visibility = Shown(status == ERegistrationStatus.newRequest || status == ERegistrationStatus.specifiedSended);
        }

        static ViewStates Shown(bool shown)
        {
            return shown ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Statuses without their own case, including newRequest, get the new-request caption.
        /// </summary>
        static int StatusText(ERegistrationStatus status)
        {
            switch (status)
            {
                case ERegistrationStatus.specifiedSended:
                    return Resource.String.registration_status_specified;
                case ERegistrationStatus.needSpecify:
                    return Resource.String.registration_status_need_specify;
                case ERegistrationStatus.approved:
                    return Resource.String.registration_status_approved;
                case ERegistrationStatus.rejected:
                    return Resource.String.registration_status_rejected;
                case ERegistrationStatus.invitedToOffice:
                    return Resource.String.registration_status_office;
                case ERegistrationStatus.complete:
                    return Resource.String.registration_status_complete;
                default:
                    return Resource.String.registration_status_new;
            }
        }

        /// <summary>
        /// Hides the dialog itself after the awaited forced update, instead of waiting for a result
        /// event.
        /// </summary>
        async void RefreshClick(object sender, EventArgs e)
        {
            ShowProgressBar();
            await AppLk.RegistrationManager.UpdateRegistrationStatus(true);
            HideProgressBar();
        }

        void CompleteClick(object sender, EventArgs e)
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
            // auto-login password.
            AppLk.RegistrationManager.CompleteRegistration(etPassword.Text);
        }

        void SpecifyClick(object sender, EventArgs e)
        {
            FinishWith(LoginActivity.sNeedShowRegistrationSpecify);
        }

        // новая заявка вместо отклонённой
        void NewRequestClick(object sender, EventArgs e)
        {
            // The reset runs before the result is returned, so the manager is already reset when
            // the caller acts on the flag.
            AppLk.RegistrationManager.ResetState();
            FinishWith(LoginActivity.sNeedShowRegistration);
        }

        /// <summary>
        /// Puts the given flag as true. When a password is given (the auto-login case), it also
        /// puts the account number from the stored registration info and that password. Then it
        /// sets Ok and closes.
        /// </summary>
        void FinishWith(string extra, string password = null)
        {
            var data = new Intent();
            data.PutExtra(extra, true);
            if (password != null)
            {
                data.PutExtra(LoginActivity.sLogin, AppLk.RegistrationManager.GetRegistrationInfo().AccountNumber);
                data.PutExtra(LoginActivity.sPassword, password);
            }
            this.SetResult(Result.Ok, data);
            this.Finish();
        }

        /// <summary>
        /// Rebuilds from the manager's current Status rather than from the passed value.
        /// </summary>
        void RegistrationManager_OnChangeStatus(ERegistrationStatus status)
        {
            UpdateView();
        }

        void RegistrationManager_OnRequestComplete(IRequestAdapter ra)
        {
            // Hides the dialog for every completed request, then either finishes or refreshes the
            // view.
            HideProgressBar();

            // пароль задан - входим в личный кабинет
            if (ra is CompleteRegistrationRequestAdapter)
            {
                FinishWith(LoginActivity.sNeedAutoLogin, etPassword.Text);
                return;
            }
            UpdateView();
        }

        void RegistrationManager_OnError(IRequestAdapter ra, string error)
        {
            HideProgressBar();
            UiHelper.ShowOkSnackbar(parentLayout, error);
        }

        void ShowProgressBar()
        {
            // The guard keeps a single dialog when Refresh or Complete is tapped while one is
            // already shown, since this screen does not disable its buttons.
            if (progressDialog == null)
                progressDialog = UiHelper.ShowProgressDialog(this);
        }

        void HideProgressBar()
        {
            progressDialog = UiHelper.HideProgressDialog(progressDialog);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Dismisses any dialog left open when the activity is destroyed.
            HideProgressBar();
        }
    }
}
