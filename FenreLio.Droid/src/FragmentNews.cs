/*
 * Fragment listing news items with a pull-to-refresh layout and a refresh menu entry. Each
 * NewsManager item becomes a FieldInfoItem showing its date and caption, with the item's Guid kept
 * in Tag, and tapping a row sends that Guid as a string to ActivityNewsDetails. Refreshing, from
 * either the swipe gesture or the menu, drives only the spinner.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
	public class FragmentNews : Android.Support.V4.App.Fragment
	{
		SwipeRefreshLayout swipeRefreshLayout;
		FieldInfoAdapter adapter;

		ListView listNews;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentNews, container, false);
			
			// Needed so OnCreateOptionsMenu is called and the refresh item appears.
			HasOptionsMenu = true;

			swipeRefreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			swipeRefreshLayout.Refresh += OnRefresh;
			swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorAccent);

			listNews = view.FindViewById<ListView>(Resource.Id.listNews);
			listNews.ItemClick += ListNews_ItemClick;

			adapter = new FieldInfoAdapter(Activity, Resource.Layout.fieldInfoTag);
			FillAdapter(false);

			return view;
		}

		private void ListNews_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var item = adapter[e.Position];
			var obj = adapter.GetItem(e.Position);

			Intent intent = new Intent(Activity, typeof(ActivityNewsDetails));
			// The Tag holds the news Guid set in GetNews; ToString gives the form that Guid.Parse
			// reads back in the details activity.
			intent.PutExtra(BundleFields.NewsGuid, adapter[e.Position].Tag.ToString());
			Activity.StartActivity(intent);
		}

		/// <summary>
		/// With wait set, the lookup runs on the thread pool and the method resumes only after both
		/// it and a 300 ms delay finish, so the list appears no sooner than 300 ms; otherwise the
		/// lookup runs inline on the caller's thread.
		/// </summary>
		private async void FillAdapter(bool wait)
		{
			if (wait)
			{
				var task = Task.Run(() => { GetNews(); });

				await Task.WhenAll(Task.Delay(300), task);
			}
			else
			{
				GetNews();
			}
			listNews.Adapter = adapter;
			adapter.NotifyDataSetChanged();
		}

		private void GetNews()
		{
			var newsSet = NewsManager.GetListNews();
			foreach (var news in newsSet) {
				var newsItem = new FieldInfoItem(news.Date.ToString("dd.MM.yyyy"), news.Caption);
				newsItem.Tag = news.Guid;
				adapter.Add(newsItem);
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.menu_refresh, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.menuRefresh:
					RefreshClick();
					break;
			}
			return base.OnOptionsItemSelected(item);
		}

		private void RefreshClick()
		{
			// Ignores the menu tap while a refresh is already showing.
			if (swipeRefreshLayout.Refreshing)
				return;

			Refresh();
		}

		public override void OnPause()
		{
			base.OnPause();

			if (swipeRefreshLayout != null)
			{
				swipeRefreshLayout.Refreshing = false;
				swipeRefreshLayout.DestroyDrawingCache();
				swipeRefreshLayout.ClearAnimation();
			}
		}

		public void OnRefresh(object sender, EventArgs e)
		{
			Refresh();
		}

		private async void Refresh()
		{
			swipeRefreshLayout.Refreshing = true;
			// The spinner stays up for 3000 ms and is then cleared.
			await Task.Delay(3000);
			swipeRefreshLayout.Refreshing = false;
		}
	}
}
