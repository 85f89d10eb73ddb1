using Android.Support.V7.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace FenreLio.Droid
{
	// Экраны, которые код уже запускает; сами экраны придут со своими задачами.
	public class ActivityPaymentBrowser : AppCompatActivity { }

	public class SuccessActivity : AppCompatActivity { }

	public enum ESuccessType { Payment }

	public class PasswordRecoverActivity : AppCompatActivity { }

	public class RegistrationActivity : AppCompatActivity
	{
		public static RegistrationActivity CurrentInstance { get; private set; }
	}

	public class RegistrationStatusActivity : AppCompatActivity
	{
		public static RegistrationStatusActivity CurrentInstance { get; private set; }
	}

	public class QuickRegistrationActivity : AppCompatActivity { }

	public class FragmentMetersList : Fragment { }

	public class FragmentRequestAndCallback : Fragment { }

	public class FragmentSettings : Fragment { }
}
