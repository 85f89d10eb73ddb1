/*
 * A long-running started service that keeps registration status up to date with a thread-pool
 * timer. It is used below API 21, where JobScheduler is not available. The first start loads the
 * registration manager, listens for status changes and starts the timer. Each tick asks for a new
 * status while the registration is Sent or Processing. Status changes show or clear one
 * notification, and OnDestroy stops the timer and detaches.
 */
using System;
using System.Text;
using System.Threading;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using FenreLio;
using FenreLio.Registration;

namespace FenreLio.Droid
{
    [Service(Name = "ru.calrerix.app.lk.RefreshService")]
    public class RefreshService : Service
    {
        /// <summary>
        /// Created on the first start command and disposed in OnDestroy.
        /// </summary>
        private Timer timer;
        private DateTime startTime;
        /// <summary>
        /// Keeps later start commands from making a second timer or a second handler.
        /// </summary>
        private bool isStarted = false;
        private static readonly string LOG_TAG = "Service";

        /// <summary>
        /// Used as the timer period in milliseconds, which makes a tick every 15 minutes.
        /// </summary>
        private static readonly int TimerWait = 900000;
        private const int MESSAGE_REGISTRATION_ID = 1;
        private const int NOTIFICATION_PENDING_INTENT_REQUEST_CODE = 222;

        /// <summary>
        /// The extra key and value put on the notification's intent.
        /// </summary>
        public const string sLaunchParams = "LaunchParams";
        public const string sStartRegistration = "StartRegistration";

        public override void OnCreate()
        {
            Log.Warn(LOG_TAG, "OnCreate service");
            base.OnCreate();
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (isStarted)
            {
                var interval = DateTime.UtcNow.Subtract(startTime);
            }
            else
            {
                startTime = DateTime.UtcNow;
                // A due time of zero makes the first tick fire at once, often before LoadIfNeed
                // finishes; that tick then sees IsLoaded false and does nothing until the next
                // period.
                timer = new Timer(HandleTimerCallback, startTime, 0, TimerWait);
                isStarted = true;
                AppLk.RegistrationManager.OnChangeStatus += RegistrationManager_OnChangeStatus;
                LoadIfNeed();
            }
            return StartCommandResult.Sticky;
        }

        private void RegistrationManager_OnChangeStatus(ERegistrationStatus status)
        {
            if (!ShowNotificationIfNeed(status))
            {
                HideNotification();
            }
        }

        /// <summary>
        /// Returns false when a registration screen is open, when the status is not Registered,
        /// Actual, Missing or NotActual, or when there is no text; the caller then removes the
        /// notification.
        /// </summary>
        private bool ShowNotificationIfNeed(ERegistrationStatus status)
        {
            if (RegistrationStatusActivity.CurrentInstance != null || RegistrationActivity.CurrentInstance != null)
                return false;

            if (status == ERegistrationStatus.Registered ||
                status == ERegistrationStatus.Actual ||
                status == ERegistrationStatus.Missing ||
                status == ERegistrationStatus.NotActual)
            {
                var text = GetNotificationText(status);
                if (text != null) {
                    // Built without a channel id, as the service runs only on systems older than
                    // channels.
                    using (var builder = new Android.Support.V4.App.NotificationCompat.Builder(this))
                    {
                        using (var resultIntent = new Intent(this, typeof(LoadingActivity)))
                        {
                            resultIntent.PutExtra(sLaunchParams, sStartRegistration);
                            // UpdateCurrent with the fixed request code reuses one pending intent
                            // and replaces its extras each time.
                            using (var resultPendingIntent =
                                    PendingIntent.GetActivity(this, NOTIFICATION_PENDING_INTENT_REQUEST_CODE, resultIntent,
                                        PendingIntentFlags.UpdateCurrent))
                            {
                                builder.SetSmallIcon(Android.Resource.Drawable.StatNotifyMissedCall);
                                builder.SetContentTitle(Resources.GetString(Resource.String.refresh_service_message_title));
                                builder.SetContentText(text);
                                builder.SetAutoCancel(true);
                                builder.SetColor((int)Resources.GetColor(Resource.Color.main_color));
                                builder.SetContentIntent(resultPendingIntent);
                                using (var noti = builder.Build())
                                {
                                    ((NotificationManager) GetSystemService(NotificationService)).Notify(MESSAGE_REGISTRATION_ID,
                                        noti);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        private void HideNotification()
        {
            using (var notifManager = (NotificationManager)GetSystemService(NotificationService))
            {
                notifManager.Cancel(MESSAGE_REGISTRATION_ID);
            }
        }

        /// <summary>
        /// Registered maps to the first message, Actual and NotActual to the second, Missing to the
        /// third, and any other status to null.
        /// </summary>
        private string GetNotificationText(ERegistrationStatus status)
        {
            if (status == ERegistrationStatus.Registered)
            {
                return Resources.GetString(Resource.String.refresh_service_message_state1);
            }
            else if (status == ERegistrationStatus.Actual ||
                     status == ERegistrationStatus.NotActual)
            {
                return Resources.GetString(Resource.String.refresh_service_message_state2);
            }
            else if (status == ERegistrationStatus.Missing)
            {
                return Resources.GetString(Resource.String.refresh_service_message_state3);
            }

            return null;
        }

        /// <summary>
        /// Null makes the service start-only; clients cannot bind to it.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>
        /// Reverses the setup from the first start command so a later start can begin again with a
        /// fresh timer and handler.
        /// </summary>
        public override void OnDestroy()
        {
            timer.Dispose();
            timer = null;
            isStarted = false;
            AppLk.RegistrationManager.OnChangeStatus -= RegistrationManager_OnChangeStatus;
            var interval = DateTime.UtcNow.Subtract(startTime);
            base.OnDestroy();
        }

        private async void LoadIfNeed()
        {
            if (!AppLk.RegistrationManager.IsLoaded)
            {
                await AppLk.RegistrationManager.LoadAsync();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once per period, and only when the manager is loaded and
        /// the status is Sent or Processing.
        /// </summary>
        private async void HandleTimerCallback(object state)
        {
            var interval = DateTime.UtcNow.Subtract(startTime);
            if (AppLk.RegistrationManager.IsLoaded)
            {
                var status = AppLk.RegistrationManager.Status;
                if (status == ERegistrationStatus.Sent || status == ERegistrationStatus.Processing)
                {
                    await AppLk.RegistrationManager.UpdateRegistrationStatus(false);
                }
            }
        }
    }

}
