/*
 * A periodic background job that, while a registration is Sent or Processing, asks the
 * registration manager for a new status. While it runs, it listens for status changes and shows or
 * removes a single notification. Each run loads the manager if needed, updates the status, then
 * calls JobFinished and detaches. SheduleJob adds the persisted periodic job only when none with
 * the same id is pending.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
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

namespace FenreLio.Droid {
    [Service(Name = "ru.calrerix.app.lk.RefreshJobService", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class RefreshJobService : JobService {
        /// <summary>
        /// Set when the system stops the job, so DoAsyncWork leaves without finishing the job or
        /// touching the manager again.
        /// </summary>
        private bool stoppped = false;
        private bool notificationChannelInited = false;

        private const string CHANNEL_ID = "default";
        /// <summary>
        /// Passed to SetPeriodic as milliseconds, which gives a 15-minute period.
        /// </summary>
        private static readonly int TimerWait = 900000;
        /// <summary>
        /// Every notification uses this one id, so a new one replaces the last and HideNotification
        /// removes it.
        /// </summary>
        private const int MESSAGE_REGISTRATION_ID = 1;
        private const int NOTIFICATION_PENDING_INTENT_REQUEST_CODE = 222;
        private const int JOB_ID = 123654;
        private const string LOG_TAG = "RefreshJobService";

        /// <summary>
        /// Returning true tells the scheduler that the work goes on asynchronously until
        /// JobFinished is called.
        /// </summary>
        public override bool OnStartJob(JobParameters @params) {
            InitNotifications(this);
            AppLk.RegistrationManager.OnChangeStatus += RegistrationManager_OnChangeStatus;
            DoAsyncWork(@params);
            return true;
        }

        /// <summary>
        /// Detaches and cancels any status update that is still running; returning false asks the
        /// system not to retry this run.
        /// </summary>
        public override bool OnStopJob(JobParameters @params) {
            stoppped = true;
            Unload();
            return NeedReshedule;
        }

        private void Unload() {
            AppLk.RegistrationManager.OnChangeStatus -= RegistrationManager_OnChangeStatus;
            if (AppLk.RegistrationManager.IsUpdatingStatus) {
                AppLk.RegistrationManager.CancelUpdate();
            }
        }

        private bool NeedReshedule => false;

        /// <summary>
        /// async void, so errors in the load or update are not seen by OnStartJob. The status is
        /// only updated for Sent or Processing; other statuses end the run at once.
        /// </summary>
        private async void DoAsyncWork(JobParameters @params) {
            await LoadIfNeed();
            if (stoppped) {
                return;
            }
            if (AppLk.RegistrationManager.IsLoaded) {
                var status = AppLk.RegistrationManager.Status;
                if (status == ERegistrationStatus.Sent || status == ERegistrationStatus.Processing) {
                    await AppLk.RegistrationManager.UpdateRegistrationStatus(false);
                }
            }

            JobFinished(@params, NeedReshedule);
            Unload();
        }

        private async Task LoadIfNeed() {
            if (!AppLk.RegistrationManager.IsLoaded) {
                await AppLk.RegistrationManager.LoadAsync();
            }
        }

        /// <summary>
        /// Channels exist only from API 26, so on older systems the flag stays false and the
        /// notification builder falls back to its constructor without a channel.
        /// </summary>
        private void InitNotifications(Context context) {
            if (notificationChannelInited) {
                return;
            }
            if ((int)Build.VERSION.SdkInt < 26) {
                return;
            }
            notificationChannelInited = true;
            var notificationManager = (Android.App.NotificationManager)GetSystemService(NotificationService);
            string NOTIFICATION_CHANNEL_NAME = Resources.GetString(Resource.String.notification_channel_desc);
            // Create the NotificationChannel
            using (NotificationChannel mChannel =
                new NotificationChannel(CHANNEL_ID, NOTIFICATION_CHANNEL_NAME, NotificationImportance.Default)) {
                mChannel.EnableVibration(true);
                // Register channel with system
                notificationManager.CreateNotificationChannel(mChannel);
            }
        }

        /// <summary>
        /// Returns false, so the caller hides the notification, when a registration screen is open,
        /// when the status is not one of the four final ones, or when it has no text; for example,
        /// Processing removes any shown notification.
        /// </summary>
        private bool ShowNotificationIfNeed(ERegistrationStatus status) {
            if (RegistrationStatusActivity.CurrentInstance != null || RegistrationActivity.CurrentInstance != null)
                return false;

            if (status == ERegistrationStatus.Registered ||
                status == ERegistrationStatus.Actual ||
                status == ERegistrationStatus.Missing ||
                status == ERegistrationStatus.NotActual) {
                var text = GetNotificationText(status);
                if (text != null) {
                    Android.Support.V4.App.NotificationCompat.Builder builder;
                    // On API 26 and later the notification must name the channel made in
                    // InitNotifications.
                    if (notificationChannelInited) {
                        builder = new Android.Support.V4.App.NotificationCompat.Builder(this, CHANNEL_ID);
                    } else {
                        builder = new Android.Support.V4.App.NotificationCompat.Builder(this);
                    }
                    using (builder) {
                        using (var resultIntent = new Intent(this, typeof(LoadingActivity))) {
                            // Tapping the notification opens LoadingActivity with LaunchParams set
                            // to StartRegistration.
                            resultIntent.PutExtra("LaunchParams", "StartRegistration");
                            // UpdateCurrent and the fixed request code make each new notification
                            // reuse one pending intent and replace its extras.
                            using (var resultPendingIntent =
                                    PendingIntent.GetActivity(this, NOTIFICATION_PENDING_INTENT_REQUEST_CODE, resultIntent,
                                        PendingIntentFlags.UpdateCurrent)) {
                                builder.SetSmallIcon(Android.Resource.Drawable.StatNotifyMissedCall);
                                builder.SetContentTitle(Resources.GetString(Resource.String.refresh_service_message_title));
                                builder.SetContentText(text);
                                builder.SetAutoCancel(true);
                                builder.SetColor((int)Resources.GetColor(Resource.Color.main_color));
                                builder.SetContentIntent(resultPendingIntent);
                                using (var noti = builder.Build()) {
                                    ((NotificationManager)GetSystemService(NotificationService)).Notify(MESSAGE_REGISTRATION_ID,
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

        private void HideNotification() {
            using (var notifManager = (NotificationManager)GetSystemService(NotificationService)) {
                notifManager.Cancel(MESSAGE_REGISTRATION_ID);
            }
        }

        /// <summary>
        /// Registered maps to the first message, Actual and NotActual to the second, and Missing to
        /// the third; any other status gives null.
        /// </summary>
        private string GetNotificationText(ERegistrationStatus status) {
            if (status == ERegistrationStatus.Registered) {
                return Resources.GetString(Resource.String.refresh_service_message_state1);
            } else if (status == ERegistrationStatus.Actual ||
                     status == ERegistrationStatus.NotActual) {
                return Resources.GetString(Resource.String.refresh_service_message_state2);
            } else if (status == ERegistrationStatus.Missing) {
                return Resources.GetString(Resource.String.refresh_service_message_state3);
            }

            return null;
        }

        /// <summary>
        /// A status with no notification text also clears an older notification, so only the latest
        /// result is shown.
        /// </summary>
        private void RegistrationManager_OnChangeStatus(ERegistrationStatus status) {
            if (!ShowNotificationIfNeed(status)) {
                HideNotification();
            }
        }

        /// <summary>
        /// Builds a persisted job with a fixed id that needs any network connection and does not
        /// wait for the device to be idle.
        /// </summary>
        private static JobInfo Create(Context context) {
            var jobSevice = Class.FromType(typeof(RefreshJobService));
            var component = new ComponentName(context, jobSevice);
            return new JobInfo.Builder(JOB_ID, component)
                    .SetRequiredNetworkType(NetworkType.Any) // require network
                    .SetRequiresDeviceIdle(false)
                    .SetPeriodic(TimerWait)
                    .SetPersisted(true)       // persist through boot
                    .Build();
        }

        /// <summary>
        /// Matches pending jobs by JOB_ID only, which is how SheduleJob avoids registering the job
        /// twice.
        /// </summary>
        public static bool IsPending(Context context) {
            var jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
            foreach (var job in jobScheduler.AllPendingJobs) {
                if (job.Id == JOB_ID) {
                    return true;
                }
            }
            return false;
        }

        public static void SheduleJob(Context context) {

            if (IsPending(context)) {
                return;
            }

            var jobInfo = Create(context);
            var jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
            var result = jobScheduler.Schedule(jobInfo);

            // A failed schedule is only logged; nothing is retried here.
            if (result != JobScheduler.ResultSuccess) {
                Log.Error(LOG_TAG, "Couldn't schedule the job");
            }
        }
    }
}
