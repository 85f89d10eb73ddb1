// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Media
// (imported by the app but unused; one real name keeps the namespace existing).
namespace Android.Media
{
	public abstract class AudioManager : Java.Lang.Object { }
}
