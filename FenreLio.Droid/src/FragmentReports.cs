/*
 * Fragment for the reports entry that only inflates a placeholder layout and otherwise keeps the
 * base lifecycle behaviour.
 */
using Android.OS;
using Android.Widget;
using Android.Support.V4.App;
using Android.Views;

namespace FenreLio.Droid
{
    public class FragmentReports : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            return inflater.Inflate(Resource.Layout.fragment_placeholder, container, false);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
		}
    }
}
