/*
 * Schedules the background registration check again once the device has finished booting.
 */
using Android.App;
using Android.Content;

namespace FenreLio.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted })]
    public class BootReceiver : Android.Content.BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            ServiceStarter.StartOnBoot(context);
        }
    }
}
