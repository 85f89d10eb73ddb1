/*
 * Starts the background registration check when the app loads or the device boots. On API 21 and
 * later it schedules RefreshJobService, and on earlier versions it starts RefreshService. Any
 * exception is logged and not thrown, so the caller is not interrupted.
 */
using System;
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
    static class ServiceStarter
    {
        /// <summary>
        /// JobScheduler arrived in API 21, so older systems use the started service.
        /// </summary>
        public static bool NeedUseJobService => (int)Build.VERSION.SdkInt >= 21;

        public static void StartOnBoot(Context context)
        {
            Start(context);
        }

        public static void StartOnLoading(Context context)
        {
            Start(context);
        }

        private static void Start(Context context)
        {
            if (NeedUseJobService)
            {
                try
                {
                    RefreshJobService.SheduleJob(context);
                }
                catch (System.Exception e)
                {
                    Log.Error(nameof(ServiceStarter), e);
                }
            }
            else
            {
                try
                {
                    using (var intent = new Intent(context, typeof(RefreshService)))
                    {
                        context.StartService(intent);
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(nameof(ServiceStarter), e);
                }
            }
        }
    }
}
