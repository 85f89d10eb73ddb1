using Android.Support.V7.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace FenreLio.Droid
{
	// Экраны, которые код уже запускает; сами экраны придут со своими задачами.
	public class SelectPhotoActivity : AppCompatActivity { }

	public class FragmentStart : Fragment { }
}
