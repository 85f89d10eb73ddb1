/*
 * Shows a screen whose body is a string resource rendered as HTML into a TextView, under a toolbar
 * whose up arrow closes the activity. The remaining lifecycle overrides only call their base
 * methods.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    [Activity(Label = "@string/gro_emergency_user_order_short", WindowSoftInputMode = Android.Views.SoftInput.StateHidden)]
    public class GroEmergencyUserInfoActivity : AppCompatActivity
    {       
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GroEmergencyUserInfo);
            // The using block disposes only the managed wrapper. The toolbar stays in the layout
            // and keeps serving as the action bar.
            using (var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar))
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
            using (var textViewEmergency = FindViewById<TextView>(Resource.Id.textViewEmergency))
            {
                textViewEmergency.TextFormatted = Html.FromHtml(Resources.GetString(Resource.String.gro_emergency_user_order_html));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();           
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            // Home is the up arrow enabled in OnCreate. Every item, including any other, is
            // reported as handled.
            if (id == Android.Resource.Id.Home)
            {
                Finish();
            }
            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
