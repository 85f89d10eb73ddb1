// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.Net
// (imported by the app but unused; one real name keeps the namespace existing).
namespace Java.Net
{
	public sealed class URL : Java.Lang.Object
	{
		public URL(string spec) { this.Spec = spec; }

		public string Spec { get; }
	}
}
