// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the soft
// keyboard's side of Android.Views.InputMethods (editor info, IME actions, the keyboard's shown state).
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
	/// <summary>The soft keyboard: shown while an editable text view has the focus, until hidden.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		internal static bool Shown;
		internal InputMethodManager() { }

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			bool was = Shown;
			Shown = false;
			return was;
		}
	}

	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

	public class EditorInfo : Java.Lang.Object
	{
		public ImeFlags ImeOptions { get; set; }
		public Java.Lang.ICharSequence HintText { get; set; }
	}

	public interface IInputConnection : Android.Runtime.IJavaObject { }

	/// <summary>The connection a text view hands to the keyboard.</summary>
	public class BaseInputConnection : Java.Lang.Object, IInputConnection
	{
		public BaseInputConnection(View targetView, bool fullEditor) { }
	}

	[Flags]
	public enum ImeFlags { NoExtractUi = 0x10000000, NoEnterAction = 0x40000000 }

	public enum ImeAction { ImeNull = 0, Unspecified = 0, ImeMaskAction = 255, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }
}
