// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Text.Method
// (the movement method that makes a text view's links clickable).
namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject { }

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		static LinkMovementMethod instance;
		public static IMovementMethod Instance => instance ?? (instance = new LinkMovementMethod());
	}
}
