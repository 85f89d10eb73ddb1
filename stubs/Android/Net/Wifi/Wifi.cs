// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Net.Wifi
// (imported by the app; this type makes the namespace exist).
namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		internal WifiManager() { }
	}
}
