/*
 * Shows one news item picked from a list: reads a Guid string from the launching intent, looks the
 * item up through NewsManager, and puts its date and caption in the toolbar title and its text in
 * the body, or shows the not-found view when the lookup returns null.
 */
using System;
using Android.Runtime;
using Android.Support.V7.App;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Net;

namespace FenreLio.Droid
{
	[Activity(Label = "@string/news", MainLauncher = false)]
	public class ActivityNewsDetails : AppCompatActivity
	{
		News news;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.activityNewsDetails);

			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			// Guid.Parse throws when the extra is missing or malformed; FragmentNews writes it
			// from the list item's Tag.
			Guid newsGuid = Guid.Parse(Intent.Extras.GetString(BundleFields.NewsGuid));

			TextView notFoundView = FindViewById<TextView>(Resource.Id.notFoundView);
			TextView text = FindViewById<TextView>(Resource.Id.txt);

			news = NewsManager.GetNews(newsGuid);
			if (news != null)
			{
				notFoundView.Visibility = ViewStates.Gone;
				SupportActionBar.Title = news.Date.ToString("dd.MM.yyyy") + " " + news.Caption;
				text.Text = news.Text;
			}
			else
			{
				notFoundView.Visibility = ViewStates.Visible;
			}
		}

        public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Android.Resource.Id.Home)
			{
				// The Up arrow closes this activity and returns to whatever started it.
				Finish();
			}

			return true;
		}


		private System.Collections.Generic.List<FieldInfo> listFiledInfo = new System.Collections.Generic.List<FieldInfo>();
	}
}
