/*
 * Start screen with three buttons and an underlined site link. Personal area opens LoginActivity
 * or MainActivity depending on whether an account is signed in; the other two buttons open the
 * single-window and emergency screens. When launched with LaunchParams "StartRegistration" and no
 * saved state, it sends a signed-out user to LoginActivity at once. A layout listener on the
 * content root equalises the button images once sizes are measured. Back must be pressed twice
 * within two seconds to leave.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Animation;
using System.Threading.Tasks;

using FenreLio;

namespace FenreLio.Droid
{
    /// <summary>
    /// The ConfigurationChanges flags make the activity handle keyboard changes itself instead of
    /// being recreated for them.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = false, WindowSoftInputMode = Android.Views.SoftInput.StateHidden, Theme = "@style/Theme.AppTheme.Login", Name = "ru.calrerix.app.lk.GroStartActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class GroStartActivity : AppCompatActivity
    {
        /// <summary>
        /// Listens on the content root. Its OnLoadLayout event drives SetImagesSize, and OnDestroy
        /// unsubscribes and disposes it.
        /// </summary>
        OnGlobalLayoutListener globalLayoutListener;

        StartGroButton ButtonSingleWindow;
        StartGroButton ButtonEmergency;
        StartGroButton ButtonPersonalArea;
        View parentLayout;
        TextView LinkSite;

        const string LOG_TAG = "GroStartActivity";

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)            
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GroStart);

            parentLayout = FindViewById(Android.Resource.Id.Content);
            LinkSite = FindViewById<TextView>(Resource.Id.linkSite);
            // ORs the underline flag into the existing paint flags instead of replacing them.
            LinkSite.PaintFlags = LinkSite.PaintFlags | Android.Graphics.PaintFlags.UnderlineText;
            ButtonSingleWindow = FindViewById<StartGroButton>(Resource.Id.buttonSingleWindow);
            ButtonEmergency = FindViewById<StartGroButton>(Resource.Id.buttonEmergency);
            ButtonPersonalArea = FindViewById<StartGroButton>(Resource.Id.buttonPersonalArea);            
            
            globalLayoutListener = new OnGlobalLayoutListener(parentLayout);
            globalLayoutListener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;

            var launchParams = Intent.GetStringExtra("LaunchParams");
            // Runs only on a fresh start. When the activity is recreated with saved state, the
            // intent still carries the extra but it is ignored.
            if (launchParams != null && savedInstanceState == null)
            {
                if (launchParams == "StartRegistration")
                    RunRegistrationIfNotSignIn();
            }

            // Set after all setup and cleared in OnDestroy. Other code reaches RerunRegistration
            // through this property.
            CurrentInstance = this;
        }

        void RunRegistrationIfNotSignIn()
        {
            // Does nothing when an account is already signed in.
            if (AppLk.AccountManager.CurrentAccount == null)
            {
                using (var intent = new Intent(this, typeof(LoginActivity)))
                {
                    intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                    // The same LaunchParams value is passed on unchanged to LoginActivity.
                    intent.PutExtra("LaunchParams", "StartRegistration");
                    StartActivity(intent);
                }
            }
        }

        public void RerunRegistration()
        {
            RunRegistrationIfNotSignIn();
        }

        public static GroStartActivity CurrentInstance
        {
            get; private set;
        }

        void GlobalLayoutListener_OnLoadLayout()
        {
            SetImagesSize();
        }

        private void LinkSite_Click(object sender, EventArgs e)
        {
            UiHelper.OpenBrowser(this, parentLayout, "https://regional-gas.example/");
        }

        void SetImagesSize()
        {
            // All three images get the measured size of the personal-area image. Measured sizes
            // are zero before a layout pass, which is why this runs from the layout listener.
            using (var imageViewPersonalAria = ButtonPersonalArea.FindViewById<ImageView>(Resource.Id.imageView))
            {
                var imageViewSingleWindow = ButtonSingleWindow.FindViewById<ImageView>(Resource.Id.imageView);
                // Each new LinearLayout.LayoutParams carries only width and height, so no other
                // setting from the previous parameters is kept.
                imageViewSingleWindow.LayoutParameters = new LinearLayout.LayoutParams(imageViewPersonalAria.MeasuredWidth, imageViewPersonalAria.MeasuredHeight);
                var imageViewEmergency = ButtonEmergency.FindViewById<ImageView>(Resource.Id.imageView);
                imageViewEmergency.LayoutParameters = new LinearLayout.LayoutParams(imageViewPersonalAria.MeasuredWidth, imageViewPersonalAria.MeasuredHeight);
                // This is the same image as imageViewPersonalAria, looked up again. It receives
                // its own measured size as fixed parameters.
                var imageViewPersonalAria1 = ButtonPersonalArea.FindViewById<ImageView>(Resource.Id.imageView);
                imageViewPersonalAria1.LayoutParameters = new LinearLayout.LayoutParams(imageViewPersonalAria.MeasuredWidth, imageViewPersonalAria.MeasuredHeight);

                imageViewSingleWindow.Dispose();
                imageViewEmergency.Dispose();
                imageViewPersonalAria1.Dispose();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            ButtonPersonalArea.Click += ButtonPersonalArea_Click;
            ButtonEmergency.Click += ButtonEmergency_Click;
            ButtonSingleWindow.Click += ButtonSingleWindow_Click;            
            LinkSite.Click += LinkSite_Click;
        }

        private void ButtonSingleWindow_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(GroSingleWindowActivity));
        }

        private void ButtonEmergency_Click(object sender, EventArgs e)
        {
            StartActivity(typeof(GroEmergencyActivity));
        }

        protected override void OnPause()
        {
            base.OnPause();
            ButtonPersonalArea.Click -= ButtonPersonalArea_Click;
            ButtonEmergency.Click -= ButtonEmergency_Click;
            ButtonSingleWindow.Click -= ButtonSingleWindow_Click;            
            LinkSite.Click -= LinkSite_Click;
        }

        private void ButtonPersonalArea_Click(object sender, EventArgs e)
        {
            if (AppLk.AccountManager.CurrentAccount == null)
                StartActivity(typeof(LoginActivity));
            else
                StartActivity(typeof(MainActivity));
        }


        /// <summary>
        /// Time in milliseconds during which a second back press leaves the screen.
        /// </summary>
        private const int finishInterval = 2000; // 2 seconds interval
        private bool backPressedOnce;
        Toast toast;
        public override void OnBackPressed()
        {
            // Back is started without being awaited, so this returns at once while the delay runs.
            Back();
        }

        /// <summary>
        /// The first press sets the flag, shows a toast and waits finishInterval; a second press
        /// within that window cancels the toast and does the normal back action. For example,
        /// presses at 0 s and 1.5 s exit, while presses at 0 s and 2.5 s just show the toast twice.
        /// </summary>
        async Task Back()
        {
            if (backPressedOnce)
            {
                if (toast != null)
                    toast.Cancel();

                base.OnBackPressed();
                return;
            }

            backPressedOnce = true;
            toast = Toast.MakeText(this, Resource.String.press_exit, ToastLength.Short);
            toast.Show();
            await Task.Delay(finishInterval);
            // After the delay the flag is reset, even if a second press has already exited.
            toast = null;
            backPressedOnce = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (globalLayoutListener != null)
            {
                globalLayoutListener.OnLoadLayout -= GlobalLayoutListener_OnLoadLayout;
                globalLayoutListener.Dispose();
                globalLayoutListener = null;
            }

            if (ButtonSingleWindow != null)
            {
                ButtonSingleWindow.Dispose();
                ButtonSingleWindow = null;
            }
            if (ButtonEmergency != null)
            {
                ButtonEmergency.Dispose();
                ButtonEmergency = null;
            }
            if (ButtonPersonalArea != null)
            {
                ButtonPersonalArea.Dispose();
                ButtonPersonalArea = null;
            }
            if (parentLayout != null)
            {
                parentLayout.Dispose();
                parentLayout = null;
            }
            if (LinkSite != null)
            {
                LinkSite.Dispose();
                LinkSite = null;
            }

            // Cleared on destruction, whichever instance last set it.
            CurrentInstance = null;

            Dispose();
            GC.Collect();
        }
    }
}
