/*
 * Shows the current account's payment history in a RecyclerView grouped by date, with
 * pull-to-refresh and a refresh menu item. The data lives on AppLk.AccountManager.CurrentAccount.
 * The activity asks the account to refresh or to load the next page, and listens for its refresh
 * and error events only between OnResume and OnPause. Each event and each resume goes through
 * UpdateGui, which matches the spinner to the account's refreshing flag and rebuilds the list
 * through RefreshData. A scroll position saved in OnSaveInstanceState is applied once, on the
 * first RefreshData after the activity is recreated.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using ApplicationException = System.ApplicationException;
using ListView = Android.Widget.ListView;

namespace FenreLio.Droid
{
	[Activity(Label = "@string/payments_report_caption", MainLauncher = false)]
	public class ActivityPaymentsReport: Android.Support.V7.App.AppCompatActivity
	{
		/// <summary>
		/// Adapter position to scroll back to after recreation; -1 means there is nothing to
		/// restore. RefreshData uses it and then resets it to -1, so the restore happens only once.
		/// </summary>
		int lastSelectedIndex = -1;

		SwipeRefreshLayout swipeRefreshLayout;
		ListGroupByDateRecyclerAdapter<PaymentInfo> adapter;
		RecyclerView recyclerView;
		View parentLayout;
		TextView notFoundView;
		LinearLayoutManager layoutManager;
		/// <summary>
		/// Pixel offset of the first visible row, paired with lastSelectedIndex for
		/// ScrollToPositionWithOffset.
		/// </summary>
		int lastTopOffset;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_payments_report);

			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			swipeRefreshLayout = FindViewById<SwipeRefreshLayout>(Resource.Id.SwipeRefreshLayout);
			swipeRefreshLayout.Refresh += OnRefresh;

			swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorSwipe);

			recyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);

			layoutManager = new LinearLayoutManager(this);
			recyclerView.SetLayoutManager(layoutManager);

			adapter = new ListGroupByDateRecyclerAdapter<PaymentInfo>(this, recyclerView, Resource.Layout.divider_grouphed_by_year, 
				Resource.Layout.row_simple1, new ViewFiller(), true);
			// The adapter raises NeedLoading to ask for more rows; Adapter_NeedLoading explains
			// what its return value means.
			adapter.NeedLoading += Adapter_NeedLoading;
			adapter.AddPlaceInEnd = false;
			recyclerView.SetAdapter(adapter);

			RecyclerView.ItemAnimator itemAnimator = new Android.Support.V7.Widget.DefaultItemAnimator();

			recyclerView.SetItemAnimator(itemAnimator);

			recyclerView.ScrollToPosition(0);

			parentLayout = FindViewById(Android.Resource.Id.Content);

			notFoundView = FindViewById<TextView>(Resource.Id.TextViewNotfound);

			// A fresh start clears any cached payments and starts a new download. A recreated
			// activity keeps the account's data and only restores where the list was scrolled.
			if (savedInstanceState == null)
			{
				AppLk.AccountManager.CurrentAccount.ResetPaymentsInfo();
				AppLk.AccountManager.CurrentAccount.RefreshPaymentsInfo();
			}
			else
			{
				lastSelectedIndex = savedInstanceState.GetInt(BundleFields.Index);
				lastTopOffset = savedInstanceState.GetInt(BundleFields.Top);
			}
		}

		protected override void OnSaveInstanceState(Android.OS.Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			SaveScroll(outState);
		}

		private void SaveScroll(Bundle outState)
		{
			// Saves the first visible position and the top of the first child view minus its top
			// padding. For example, a row scrolled 40px above the list edge with no padding saves
			// a top of -40. If no child is laid out, the offset falls back to 0.
			int firstItem = layoutManager.FindFirstVisibleItemPosition();
			View firstView = recyclerView.GetChildAt(0);
			int top = firstView == null ? 0 : firstView.Top - firstView.PaddingTop;

			outState.PutInt(BundleFields.Index, firstItem);
			outState.PutInt(BundleFields.Top, top);
		}

		/// <summary>
		/// Asks the account for the next page. Returns true only when a load task exists and is
		/// still running, after which the spinner and list are updated. A null task or an already
		/// completed one returns false.
		/// </summary>
		bool Adapter_NeedLoading(ListGroupByDateRecyclerAdapter<PaymentInfo> adapter)
		{
			var task = AppLk.AccountManager.CurrentAccount.LoadNextPaymentsInfo();
			if (task == null)
			{
				return false;
			}
			if (task.IsCompleted)
			{
				return false;
			}

			UpdateGui();
			return true;
		}

		/// <summary>
		/// Pushes the account's current payment list into the adapter, and shows the not-found text
		/// only when that list is empty.
		/// </summary>
		private void RefreshData()
		{
			// Measured before adapter.Refresh replaces the items, so it describes the old list. An
			// adapter that held fewer than 3 items counts as a first load and scrolls to the top.
			bool isFirsdLoading = adapter.ItemCount < 3;

			var list = AppLk.AccountManager.CurrentAccount.GetListPaymentInfo();

			if (list.Count > 0)
			{
				notFoundView.Visibility = ViewStates.Gone;
			}
			else
			{
				notFoundView.Visibility = ViewStates.Visible;
			}


			adapter.Refresh(list);
			
			// A restored scroll position takes priority over the first-load scroll to the top.
			if (lastSelectedIndex >= 0)
			{
				layoutManager.ScrollToPositionWithOffset(lastSelectedIndex, lastTopOffset);
				lastSelectedIndex = -1;
			}
			else if (isFirsdLoading)
			{
				recyclerView.ScrollToPosition(0);
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Subscribed here and removed in OnPause, so events raised while paused are not
			// received. The UpdateGui call below catches up with whatever state the account
			// reached in the meantime.
			AppLk.AccountManager.CurrentAccount.OnPaymentsInfoRefresh += CurrentAccount_OnPaymentsInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnPaymentsInfoRefreshError += CurrentAccount_OnPaymentsInfoRefreshError;
			UpdateDataIfNeed();
			UpdateGui();
		}

		protected override void OnPause()
		{
			base.OnPause();
			AppLk.AccountManager.CurrentAccount.OnPaymentsInfoRefresh -= CurrentAccount_OnPaymentsInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnPaymentsInfoRefreshError -= CurrentAccount_OnPaymentsInfoRefreshError;
			// Turns the spinner off so it is not left showing while the activity is paused.
			if (swipeRefreshLayout != null)
			{
				swipeRefreshLayout.Refreshing = false;
				swipeRefreshLayout.DestroyDrawingCache();
				swipeRefreshLayout.ClearAnimation();
			}
		}

		/// <summary>
		/// Both account handlers call adapter.SetLoaded before UpdateGui. The error path also shows
		/// the message in a snackbar on the content view.
		/// </summary>
		void CurrentAccount_OnPaymentsInfoRefreshError(string error)
		{
			adapter.SetLoaded();
			UpdateGui();
			UiHelper.ShowOkSnackbar(parentLayout, error);
		}

		void CurrentAccount_OnPaymentsInfoRefresh()
		{
			adapter.SetLoaded();
			UpdateGui();
		}

		private void UpdateGui()
		{
			// Read now and applied later in a callback posted to the layout, so the spinner shows
			// the state as it was when UpdateGui ran.
			var refreshing = AppLk.AccountManager.CurrentAccount.IsPaymentsInfoRefreshing;

			swipeRefreshLayout.Post(() =>
			{
				swipeRefreshLayout.Refreshing = refreshing;
			});

			RefreshData();
		}

		private void UpdateDataIfNeed()
		{
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			this.MenuInflater.Inflate(Resource.Menu.refresh, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					break;
				case Resource.Id.action_refresh:
					RefreshClick();
					break;
			}
			return base.OnOptionsItemSelected(item);
		}

		private void RefreshClick()
		{
			// Ignores the menu item while the spinner already shows a refresh, so a second request
			// is not started.
			if (swipeRefreshLayout.Refreshing)
				return;

			Refresh();
		}

		public void OnRefresh(object sender, EventArgs e)
		{
			Refresh();
		}

		void Refresh()
		{
			// Shows the spinner at once instead of waiting for the next UpdateGui.
			swipeRefreshLayout.Refreshing = true;

			AppLk.AccountManager.CurrentAccount.RefreshPaymentsInfo();
		}

		/// <summary>
		/// Binds each PaymentInfo to a row: its date, its location and its amount formatted by
		/// Locale.CurrencyFormat.
		/// </summary>
		class ViewFiller: IListGroupViewRecyclerFiller<PaymentInfo>
		{
			public RecyclerView.ViewHolder GetViewHolder(View view, Action<int> onClick = null)
			{
				return new ViewHolder(view, onClick);
			}

			public void FillView(RecyclerView.ViewHolder viewHolder, PaymentInfo data, KeyDate keyDate, ListGroupByDateRecyclerAdapter<PaymentInfo> adapter)
			{
				ViewHolder holder = viewHolder as ViewHolder;
				// Two-digit day, full month name and four-digit year, followed by a literal
				// suffix.
				holder.tvDate.Text = data.Month.ToString(@"dd MMMM yyyy г.");
				holder.tvPlace.Text = data.Location;
				holder.tvSum.Text = Locale.CurrencyFormat(data.Amount);
			}

			private class ViewHolder: RecyclerView.ViewHolder
			{
				public TextView tvDate;
				public TextView tvPlace;
				public TextView tvSum;
				public View divider;

				public ViewHolder(View view, Action<int> onClick) : base(view)
				{
					tvDate = view.FindViewById<TextView>(Resource.Id.textViewDate);
					tvPlace = view.FindViewById<TextView>(Resource.Id.textViewPlace);
					tvSum = view.FindViewById<TextView>(Resource.Id.textViewSum);
					divider = view.FindViewById<View>(Resource.Id.viewDivider);
				}
			}
		}
	}
}
