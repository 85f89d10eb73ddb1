// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Hardware
// (imported by the app but unused; one real name keeps the namespace existing).
namespace Android.Hardware
{
	public abstract class SensorManager : Java.Lang.Object { }
}
