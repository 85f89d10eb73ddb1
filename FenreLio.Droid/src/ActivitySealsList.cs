/*
 * Shows the seals of one meter, picked by an id in the launching intent, as a list grouped by
 * date. Loading is driven by the current account's gas meter refresh: a swipe, the menu button, or
 * a resume more than an hour after the last refresh starts it. The account's completion and error
 * events then re-read the seals through UpdateGui. The event handlers are attached in OnResume,
 * detached in OnPause, and moved to the new account when the account changes.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using FenreLio;
using SwipeRefreshLayout = Android.Support.V4.Widget.SwipeRefreshLayout;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	[Activity(Label = "@string/seal_data_seals")]
	public class ActivitySealsList : Android.Support.V7.App.AppCompatActivity
	{
		SwipeRefreshLayout swipeRefreshLayout;
		/// <summary>
		/// Null when the current account has no meter with the given id; RefreshData then returns
		/// early, so the not-found text set in OnCreate stays visible.
		/// </summary>
		private MeterInfo meterInfo;
		ListGroupByDateRecyclerAdapter<SealInfo> adapter;
		RecyclerView recyclerView;
		private View parentLayout;
		private TextView notFoundView;
		private bool wasPaused;
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			isFirstLoad = savedInstanceState == null;
			SetContentView(Resource.Layout.Seals_list_activity);
			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			swipeRefreshLayout = FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			swipeRefreshLayout.Refresh += OnRefresh;
			swipeRefreshLayout.SetColorSchemeResources(Resource.Color.main_color);
			notFoundView = FindViewById<TextView>(Resource.Id.notFound);
			var progressView = FindViewById<LinearLayout>(Resource.Id.progress);

			// The meter id comes as a string extra under BundleFields.Guid and must parse as an
			// int; int.Parse throws on a missing or non-numeric value.
			var meterId = int.Parse(Intent.Extras.GetString(BundleFields.Guid));
			meterInfo = AppLk.AccountManager.CurrentAccount.GetMeterInfo(meterId);
			if (meterInfo != null)
			{
				// The title starts as the activity label, and model and serial number are added to
				// it, each after a single space.
				SupportActionBar.Title += " " + meterInfo.Model + " " + meterInfo.SerialNumber;
				notFoundView.Visibility = ViewStates.Gone;
			}
			else
			{
				notFoundView.Visibility = ViewStates.Visible;
			}

			recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
			// The first layout is the date group header and the second is the seal card;
			// ViewFiller binds each card from a SealInfo.
			adapter = new ListGroupByDateRecyclerAdapter<SealInfo>(
				this
				, recyclerView
				, Resource.Layout.control_list_group_item_date
				, Resource.Layout.Seals_list_main_card_item
				, new ViewFiller()
				, true);

			var layoutManager = new LinearLayoutManager(this);
			recyclerView.SetLayoutManager(layoutManager);
			recyclerView.SetAdapter(adapter);

			var itemAnimator = new DefaultItemAnimator();
			recyclerView.SetItemAnimator(itemAnimator);
			
			parentLayout = FindViewById(Android.Resource.Id.Content);
			var globalLayoutListener = new OnGlobalLayoutListener(parentLayout);
			globalLayoutListener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;
		}

		private void GlobalLayoutListener_OnLoadLayout()
		{
		}

		/// <summary>
		/// Moves the button below its resting place by its height plus its bottom margin, then
		/// slides it back to zero over 150 ms after a one-second delay; it requires
		/// CoordinatorLayout parameters or the cast throws.
		/// </summary>
		private static void AnimateFab(FloatingActionButton fab)
		{
			fab.TranslationY = fab.Height + ((CoordinatorLayout.LayoutParams)fab.LayoutParameters).BottomMargin;
			fab.Animate().TranslationY(0).SetDuration(150).SetInterpolator(new Android.Views.Animations.DecelerateInterpolator()).SetStartDelay(1000).Start();
		}

		/// <summary>
		/// Replaces the adapter's items with the meter's current seals and shows the not-found text
		/// when there are none.
		/// </summary>
		public void RefreshData()
		{
			if (meterInfo == null)
				return;

			var seals = meterInfo.GetSeals();
			adapter.Refresh(seals);
			if (seals.Count > 0)
			{
				notFoundView.Visibility = ViewStates.Gone;
			}
			else
			{
				notFoundView.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Handlers go onto the current account before UpdateDataIfNeed, so the completion or error
		/// of a refresh it starts reaches this screen.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefresh += CurrentAccount_OnGasMeterRefresh;
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefreshError += CurrentAccount_OnGasMeterRefreshError;
			// UpdateGui runs even when no refresh starts, so the list shows cached seals straight
			// away.
			UpdateDataIfNeed();
			UpdateGui();
			AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
		}

		private void CurrentAccount_OnGasMeterRefreshError(string error)
		{
			UpdateGui();
			UiHelper.ShowOkSnackbar(parentLayout, error);
		}

		private void CurrentAccount_OnGasMeterRefresh()
		{
			UpdateGui();
		}

		/// <summary>
		/// The refreshing flag is read now but applied through Post, so it is set on the layout's
		/// queue after any pending layout work.
		/// </summary>
		private void UpdateGui()
		{
			var refreshing = AppLk.AccountManager.CurrentAccount.IsGasMetersRefreshing;
			swipeRefreshLayout.Post(() => swipeRefreshLayout.Refreshing = refreshing);
			RefreshData();
		}

		/// <summary>
		/// The same account instance is used here as in OnResume, because an account change while
		/// resumed moves the handlers to the new one.
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
			wasPaused = true;
			if (swipeRefreshLayout != null)
			{
				swipeRefreshLayout.Refreshing = false;
				swipeRefreshLayout.DestroyDrawingCache();
				swipeRefreshLayout.ClearAnimation();
			}

			AppLk.AccountManager.CurrentAccount.OnGasMeterRefresh -= CurrentAccount_OnGasMeterRefresh;
			AppLk.AccountManager.CurrentAccount.OnGasMeterRefreshError -= CurrentAccount_OnGasMeterRefreshError;
			AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
		}

		/// <summary>
		/// Moves both meter handlers from the old account to the new one, then may refresh the new
		/// account and redraws its data.
		/// </summary>
		private void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
		{
			swipeRefreshLayout.Refreshing = false;
			oldAcc.OnGasMeterRefresh -= CurrentAccount_OnGasMeterRefresh;
			oldAcc.OnGasMeterRefreshError -= CurrentAccount_OnGasMeterRefreshError;
			newAcc.OnGasMeterRefresh += CurrentAccount_OnGasMeterRefresh;
			newAcc.OnGasMeterRefreshError += CurrentAccount_OnGasMeterRefreshError;
			UpdateDataIfNeed();
			UpdateGui();
		}
		
		/// <summary>
		/// Refreshes only when the last refresh is more than one hour old: at 2 hours it refreshes,
		/// and at 30 minutes it keeps the cached data.
		/// </summary>
		private void UpdateDataIfNeed()
		{
			if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastGasMetersRefreshTime > new TimeSpan(1, 0, 0))
			{
				AppLk.AccountManager.CurrentAccount.RefreshGasMeters();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.Gases_main, menu);
			return true;
		}
		
		/// <summary>
		/// Home closes the screen; the base result is still returned for every item.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					break;
				case Resource.Id.refresh_button:
					RefreshClick();
					break;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Ignores the menu button while a refresh is already shown, so a second RefreshGasMeters
		/// call is not started.
		/// </summary>
		private void RefreshClick()
		{
			if (swipeRefreshLayout.Refreshing)
				return;

			Refresh();
		}
		
		/// <summary>
		/// Called by the swipe gesture, which has already shown the spinner, so it skips the
		/// Refreshing check.
		/// </summary>
		public void OnRefresh(object sender, EventArgs e)
		{
			Refresh();
		}
		
		private void Refresh()
		{
			swipeRefreshLayout.Refreshing = true;
			AppLk.AccountManager.CurrentAccount.RefreshGasMeters();
		}

		bool isFirstLoad = true;

		private class ViewFiller : IListGroupViewRecyclerFiller<SealInfo>
		{
			public RecyclerView.ViewHolder GetViewHolder(View view, Action<int> onClick = null)
			{
				return new ViewHolder(view, onClick);
			}

			public void FillView(RecyclerView.ViewHolder viewHolder, SealInfo data, KeyDate keyDate, ListGroupByDateRecyclerAdapter<SealInfo> adapter)
			{
				var item = viewHolder as ViewHolder;
				// The Month value is shown as day, full month name and short weekday in the
				// current culture; the holder must come from GetViewHolder, or the cast gives
				// null.
				item.Date.Text = data.Month.ToString("dd MMMM, ddd");
				item.Number.Text = data.Number.ToString();
			}

			class ViewHolder : RecyclerView.ViewHolder
			{
				public TextView Date;
				public TextView Number;

				public ViewHolder(View view, Action<int> onClick) : base(view)
				{
					Date = view.FindViewById<TextView>(Resource.Id.textDate);
					Number = view.FindViewById<TextView>(Resource.Id.textNumber);
				}
			}
		}
	}
}
