/*
 * Page listing the current account's balance history, grouped by date, in a RecyclerView. The
 * account owns the data: this page asks it to reset, refresh or load more, listens for its refresh
 * and error events between OnResume and OnPause, and on each event calls UpdateGui, which mirrors
 * the account's refreshing flag onto the spinner and, while the page is visible, rebuilds the
 * adapter from GetListServiceInfo. A floating button opens a month picker; picking a month slides
 * in a range panel and reloads history for that range, and closing the panel reloads without it.
 * Dialog, panel, range and scroll state survive recreation through the saved bundle.
 */
using System;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Animation;
using Android.Graphics;
using Java.Lang.Reflect;
using static Android.App.DatePickerDialog;
using Android.App;
using Android.Content;
using Java.Lang;
namespace FenreLio.Droid
{
	public class PageTabBalanceHistory : Android.Support.V4.App.Fragment
									, IFragmentLifecycle
	{
		SwipeRefreshLayout swipeRefreshLayout;
		ListGroupByDateRecyclerAdapter<ServiceInfo> adapter;
		FloatingActionButton fab;
		FloatingDateRange dateRange;
		MainActivity mainActivity;
		TextView notFoundView;

		View parentView;
		RecyclerView recyclerView;
		LinearLayoutManager layoutManager;

		/// <summary>
		/// True on a fresh creation so the first OnResumeFragment resets and loads history once; it
		/// is saved in the bundle so a recreated page does not load again.
		/// </summary>
		bool isFirstShow = false;

		/// <summary>
		/// -1 means no pending scroll restore; RefreshData applies a restored index together with
		/// lastTopOffset once and then resets it to -1.
		/// </summary>
		int lastSelectedIndex = -1;
		int lastTopOffset = 0;
		bool isDateTimeDialogVisible = false;
		bool isStartDateLastClick = false;
		bool isDateRangeVisible = false;

		/// <summary>
		/// Bundle keys for the state written in OnSaveInstanceState and read back in OnCreateView.
		/// </summary>
		const string csIsDateTimeDialogVisible = "dtDialVbl";
		const string csIsStartDate = "startDate";
		const string csIsDateRangeVisible = "drVbl";
		const string csDataRangeStartDate = "dtrSd";
		const string csDataRangeEndDate = "dtrEd";

        private OnGlobalLayoutListener layoutListener;

		/// <summary>
		/// Set by the IFragmentLifecycle callbacks; while false, UpdateGui updates only the spinner
		/// and skips rebuilding the list.
		/// </summary>
		private bool isVisiblePage = true;

		/// <summary>
		/// Non-null while a picker is open; ShowDateTimeDialog uses it to refuse a second dialog,
		/// and both dialog callbacks clear it.
		/// </summary>
		SimpleDatePickerDialog dialog;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragmentPayHistory,
			   container, false);

			this.mainActivity = Activity as MainActivity;

			this.parentView = view;

			HasOptionsMenu = true;

			swipeRefreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
			swipeRefreshLayout.Refresh += OnRefresh;
			swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorAccent);

			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerList);
			layoutManager = new LinearLayoutManager(Activity);
			recyclerView.SetLayoutManager(layoutManager);

			adapter = new ListGroupByDateRecyclerAdapter<ServiceInfo>(Activity, recyclerView, Resource.Layout.listGroupPayHistory, Resource.Layout.listRowPayHistory, new ViewFiller(), true);
			adapter.NeedLoading += Adapter_NeedLoading;

			recyclerView.SetAdapter(adapter);

			RecyclerView.ItemAnimator animator = new DefaultItemAnimator();
			recyclerView.SetItemAnimator(animator);

			adapter.ItemClick += ListView_ItemClick;

			fab = view.FindViewById<FloatingActionButton>(Resource.Id.fab);
			fab.Click += Fab_Click;

			dateRange = view.FindViewById<FloatingDateRange>(Resource.Id.dateRangeSelector);
			dateRange.CloseClick += DateRange_CloseClick;
			dateRange.StartDateClick += DateRange_StartDateClick;
			dateRange.EndDateClick += DateRange_EndDateClick;

			notFoundView = view.FindViewById<TextView>(Resource.Id.notFoundView);

			// The range dates are restored before ShowDateTimeDialog runs, because it reads them
			// to preset the picker.
			if (savedInstanceState != null)
			{
				lastSelectedIndex = savedInstanceState.GetInt(BundleFields.Index);
				lastTopOffset = savedInstanceState.GetInt(BundleFields.Top);

				isDateTimeDialogVisible = savedInstanceState.GetBoolean(csIsDateTimeDialogVisible);
				isDateRangeVisible = savedInstanceState.GetBoolean(csIsDateRangeVisible);
				isStartDateLastClick = savedInstanceState.GetBoolean(csIsStartDate);

				dateRange.StartDate = DateTime.FromBinary(savedInstanceState.GetLong(csDataRangeStartDate));
				dateRange.EndDate = DateTime.FromBinary(savedInstanceState.GetLong(csDataRangeEndDate));

				// The panel is open, so the button stays hidden; the panel's own position is set
				// later by the layout listener.
				if (isDateRangeVisible)
					fab.Hide();

				if (isDateTimeDialogVisible)
					ShowDateTimeDialog(isStartDateLastClick);

				isFirstShow = savedInstanceState.GetBoolean(BundleFields.First);
			}
			else
			{
				isFirstShow = true;
			}

			// The panel's height is unknown until the first layout pass, so its starting position
			// is set from this listener rather than here.
			layoutListener = new OnGlobalLayoutListener(this);
			parentView.ViewTreeObserver.AddOnGlobalLayoutListener(layoutListener);

			// Fills the list from whatever the account already holds and syncs the spinner.
			UpdateGui();

			return view;
		}

        /// <summary>
        /// Called by the adapter when it wants more rows. Returns false when the account gives no
        /// task or one that already finished, meaning nothing is in flight; otherwise it updates
        /// the GUI and returns true, and the later refresh or error event calls SetLoaded.
        /// </summary>
        bool Adapter_NeedLoading(ListGroupByDateRecyclerAdapter<ServiceInfo> adapter)
		{
			var task = AppLk.AccountManager.CurrentAccount.LoadNextBalanceHistory();
			if (task == null)
				return false;
			if (task.IsCompleted)
				return false;
			UpdateGui();

			return true;
		}

		void SaveScroll(Bundle outState)
		{
			// Saves the first visible adapter position and the top child's offset minus its top
			// padding; for example, position 12 with its top at -40 and no padding saves 12 and
			// -40, and with no children the offset is 0.
			int scollIndex = layoutManager.FindFirstVisibleItemPosition();

			View firstListItem = recyclerView.GetChildAt(0);

			int top = firstListItem == null ? 0 : firstListItem.Top - firstListItem.PaddingTop;

			outState.PutInt(BundleFields.Index, scollIndex);
			outState.PutInt(BundleFields.Top, top);
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutBoolean(csIsDateTimeDialogVisible, isDateTimeDialogVisible);
			outState.PutBoolean(csIsStartDate, isStartDateLastClick);
			outState.PutBoolean(csIsDateRangeVisible, isDateRangeVisible);
			// ToBinary packs the DateTime ticks and Kind into one long, matching the FromBinary
			// calls on restore.
			outState.PutLong(csDataRangeStartDate, dateRange.StartDate.ToBinary());
			outState.PutLong(csDataRangeEndDate, dateRange.EndDate.ToBinary());
			outState.PutBoolean(BundleFields.First, isFirstShow);
			SaveScroll(outState);
		}

        void DateRange_EndDateClick(object sender, EventArgs e)
		{
			ShowDateTimeDialog(false);
		}

        void DateRange_StartDateClick(object sender, EventArgs e)
		{
			ShowDateTimeDialog(true);
		}

        void DateRange_CloseClick(object sender, EventArgs e)
		{
			// Closing the panel drops the range: history is cleared and reloaded with no start or
			// end date.
			AppLk.AccountManager.CurrentAccount.ResetBalanceHistory();
			AppLk.AccountManager.CurrentAccount.RefreshBalanceHistory(null, null);
			HideDataRange();
			UpdateGui();
		}

		void ViewTreeObserver_GlobalLayout(object sender, EventArgs e)
		{
			if (parentView.ViewTreeObserver.IsAlive)
			{
				parentView.ViewTreeObserver.GlobalLayout -= ViewTreeObserver_GlobalLayout;
				FastHideDataRange();
			}
		}



		/// <summary>
		/// One-shot layout listener: after the first layout it snaps the panel to match
		/// isDateRangeVisible without animation, then unregisters itself.
		/// </summary>
		class OnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
		{
			PageTabBalanceHistory parent;

			public OnGlobalLayoutListener(PageTabBalanceHistory parent)
			{
				this.parent = parent;
			}

			public void OnGlobalLayout()
			{
				if (!parent.isDateRangeVisible)
				{
					parent.FastHideDataRange();
				}
				else
				{
					parent.FastShowDataRange();
				}

				// RemoveOnGlobalLayoutListener exists only from JellyBean on; older platforms use
				// the older method name.
				if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
				{
					parent.parentView.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
				}
				else
				{
					parent.parentView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
				}
			}
		}

		/// <summary>
		/// End listener for pre-JellyBean platforms, where WithEndAction is unavailable; it shows
		/// the button when the hide animation ends and removes itself on end or cancel so it does
		/// not fire on later animations of the same view.
		/// </summary>
		class AnimListener : Java.Lang.Object, Animator.IAnimatorListener
		{
			PageTabBalanceHistory page;

			public AnimListener(PageTabBalanceHistory page)
			{
				this.page = page;
			}

			public void OnAnimationCancel(Animator animation)
			{
				animation.RemoveAllListeners();
			}

			public void OnAnimationEnd(Animator animation)
			{
				page.fab.Show();
				animation.RemoveAllListeners();
			}

			public void OnAnimationRepeat(Animator animation)
			{
			}

			public void OnAnimationStart(Animator animation)
			{
			}
		}

		public void HideDataRange()
		{
			// Slides the panel down by its height plus its bottom margin so it clears the screen
			// edge, e.g. height 120 and margin 16 give 136 px, over 150 ms, and shows the button
			// only when the slide ends.
			var lp = (CoordinatorLayout.LayoutParams)dateRange.LayoutParameters;

			isDateRangeVisible = false;
			dateRange.ClearAnimation();
			var animat = dateRange.Animate();

			// SetListener(null) drops any listener left from an earlier animation on the same
			// view.
			animat.SetListener(null)
				.TranslationY(dateRange.Height + lp.BottomMargin)
				.SetDuration(150)
				.SetInterpolator(new Android.Views.Animations.AccelerateInterpolator());

			if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
			{
				animat.SetListener(new AnimListener(this));
			}
			else
			{
				animat.WithEndAction(new Java.Lang.Runnable(() =>
				{
					fab.Show();
				}));
			}
			animat.Start();
		}

		public void ShowDataRange()
		{
			// The flag is set before animating so saved state and the layout listener see the new
			// state at once.
			isDateRangeVisible = true;
			dateRange.ClearAnimation();

			dateRange.Animate()
				 .SetListener(null)
				 .TranslationY(0)
				 .SetStartDelay(100)
				 .SetDuration(250)
				 .SetInterpolator(new Android.Views.Animations.DecelerateInterpolator())
				 .Start();

			// The button hides at once, while the panel slides in after a 100 ms delay over 250
			// ms.
			fab.Hide();
		}

		public void FastShowDataRange()
		{
			dateRange.ClearAnimation();
			dateRange.TranslationY = 0;
		}

		public void FastHideDataRange()
		{
			dateRange.ClearAnimation();
			// Moves the panel down by 1.5 times its height without animation; for example, a 120
			// px panel moves 180 px.
			dateRange.TranslationY = dateRange.Height * 1.5f;
		}
		void RefreshData()
		{
			// Measured before the adapter's items are replaced: a list that held fewer than 3
			// items is scrolled to the top after the refresh.
			var needScrollUpAfterRefresh = adapter.ItemCount < 3;

			var res = AppLk.AccountManager.CurrentAccount.GetListServiceInfo();
			adapter.Refresh(res);

			if (res.Count > 0)
				notFoundView.Visibility = ViewStates.Gone;
			else
				notFoundView.Visibility = ViewStates.Visible;

			// A restored position takes precedence over the scroll to top and is applied only
			// once.
			if (lastSelectedIndex >= 0)
			{
				layoutManager.ScrollToPositionWithOffset(lastSelectedIndex, lastTopOffset);
				lastSelectedIndex = -1;
			}
			else if (needScrollUpAfterRefresh)
			{
				recyclerView.ScrollToPosition(0);
			}

		}

		void ListView_ItemClick(object sender, int e)
		{
			var serviceInfo = adapter[e];

			Intent intent = new Intent(Activity, typeof(BalanceActivityDetails));
			// BalanceActivityDetails receives the ServiceInfo Guid as a string.
			intent.PutExtra(BundleFields.ServiceInfo, serviceInfo.Guid.ToString());
			Activity.StartActivity(intent);
		}

		void Fab_Click(object sender, EventArgs e)
		{
			// Presets a range that ends now and starts 90 days earlier, then opens the picker for
			// the start month.
			dateRange.EndDate = DateTime.Now;
			dateRange.StartDate = DateTime.Now.Subtract(new TimeSpan(90, 0, 0, 0));
			ShowDateTimeDialog(true);
		}

		private void ShowDateTimeDialog(bool startDate)
		{
			if (dialog != null)
				return;

			isDateTimeDialogVisible = true;
			isStartDateLastClick = startDate;

			DateTime date;
			if (startDate)
				date = dateRange.StartDate;
			else
				date = dateRange.EndDate;

			// The picker takes a zero-based month, so the month is lowered by 1 here and OnDateSet
			// adds 1 back; March, for example, passes 2. Only the year and month are chosen, and
			// the day is always set to the 1st.
			dialog = new SimpleDatePickerDialog(Activity, 0, date.Year, date.Month - 1);
			if (startDate)
				dialog.SetTitle(Resources.GetString(Resource.String.date_range_start));
			else
				dialog.SetTitle(Resources.GetString(Resource.String.date_range_end));

			// The lambda captures startDate, so the chosen month goes to whichever end of the
			// range opened the dialog.
			dialog.OnDateSet += (year, month) =>
			{
				if (startDate)
					dateRange.StartDate = new DateTime(year, month + 1, 1);
				else
					dateRange.EndDate = new DateTime(year, month + 1, 1);

				isDateTimeDialogVisible = false;
				// Clearing the field lets the next click open a new dialog.
				dialog = null;

				DateSelected();
			};

			dialog.CancelEvent += (s, e) =>
			{
				isDateTimeDialogVisible = false;
				dialog = null;
			};

			// The dialog is shown first because its buttons and title view are looked up only
			// after it is shown.
			dialog.Show();

			var accentColor = Resources.GetColor(Resource.Color.colorAccent);

			var btnPositive = dialog.GetButton((int)DialogButtonType.Positive);
			var btnNegative = dialog.GetButton((int)DialogButtonType.Negative);

			btnPositive.SetTextColor(accentColor);
			btnNegative.SetTextColor(accentColor);

			btnPositive.Text = Resources.GetString(Resource.String.ok);
			btnNegative.Text = Resources.GetString(Resource.String.cancel);

			// Looks up the platform's alert title view by resource name so its text can be
			// recolored.
			var titleId = Context.Resources.GetIdentifier("android:id/alertTitle", null, null);

			dialog.FindViewById<TextView>(titleId).SetTextColor(accentColor);
		}

		private static void HideDaySpinner(DatePickerDialog dialog)
		{
			try
			{
				var fields = dialog.Class.GetDeclaredFields();
				foreach (var field in fields)
				{
					if (field.Name.Equals("mDatePicker"))
					{
						field.Accessible = true;
						DatePicker datePicker = (DatePicker)field.Get(dialog);
						FindAndHideField(datePicker, "mDayPicker");
						FindAndHideField(datePicker, "mDaySpinner");

						FindAndHideField(FindFieldInstance(datePicker, "mDelegate"), "mDaySpinner");
					}
				}
			}
			catch (Java.Lang.Exception) { }
		}

		private static void FindAndHideField(Java.Lang.Object ojbect, string name)
		{
			try
			{
				Field field = ojbect.Class.GetDeclaredField(name);
				field.Accessible = true;
				((View)field.Get(ojbect)).Visibility = ViewStates.Gone;
			}
			catch (Java.Lang.Exception) { }
		}

		private static Java.Lang.Object FindFieldInstance(DatePicker datepicker, string name)
		{
			try
			{
				Field field = datepicker.Class.GetDeclaredField(name);
				field.Accessible = true;
				return field.Get(datepicker);
			}
			catch (Java.Lang.Exception)
			{
				return null;
			}
		}

		private void DateSelected()
		{
			// Shows the panel and reloads history for the chosen range.
			ShowDataRange();
			LoadDataRange();
		}

		private void LoadDataRange()
		{
			// The held history is reset before the refresh with the range, and UpdateGui then
			// syncs the spinner and the list with the account's state.
			AppLk.AccountManager.CurrentAccount.ResetBalanceHistory();
			AppLk.AccountManager.CurrentAccount.RefreshBalanceHistory(dateRange.StartDate, dateRange.EndDate);
			UpdateGui();
		}



		public override void OnViewStateRestored(Bundle savedInstanceState)
		{
			base.OnViewStateRestored(savedInstanceState);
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

		void RefreshClick()
		{
			// Ignores the menu tap while a refresh is already running.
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

			// Handlers are attached in OnResume and removed here, so account events reach this
			// page only while it is resumed.
			AppLk.AccountManager.CurrentAccount.OnBalanceHistoryRefresh -= CurrentAccount_OnBalanceHistoryRefresh;
			AppLk.AccountManager.CurrentAccount.OnBalanceHistoryRefreshError -= CurrentAccount_OnBalanceHistoryRefreshError;
			AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
		}

		public override void OnResume()
		{
			base.OnResume();

			AppLk.AccountManager.CurrentAccount.OnBalanceHistoryRefresh += CurrentAccount_OnBalanceHistoryRefresh;
			AppLk.AccountManager.CurrentAccount.OnBalanceHistoryRefreshError += CurrentAccount_OnBalanceHistoryRefreshError;
			AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
		}

		public void OnPauseFragment()
		{
			isVisiblePage = false;
		}

		public void OnResumeFragment()
		{
			isVisiblePage = true;

			// The first time the page is shown, history is cleared and loaded without a range.
			if (isFirstShow)
			{
				AppLk.AccountManager.CurrentAccount.ResetBalanceHistory();
				AppLk.AccountManager.CurrentAccount.RefreshBalanceHistory(null, null);
				isFirstShow = false;
			}
			UpdateGui();
		}

		void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
		{
			// Moves the refresh and error handlers from the old account to the new one, then
			// reloads history without a range from CurrentAccount.
			oldAcc.OnBalanceHistoryRefresh -= CurrentAccount_OnBalanceHistoryRefresh;
			oldAcc.OnBalanceHistoryRefreshError -= CurrentAccount_OnBalanceHistoryRefreshError;

			newAcc.OnBalanceHistoryRefresh += CurrentAccount_OnBalanceHistoryRefresh;
			newAcc.OnBalanceHistoryRefreshError += CurrentAccount_OnBalanceHistoryRefreshError;

			AppLk.AccountManager.CurrentAccount.ResetBalanceHistory();
			AppLk.AccountManager.CurrentAccount.RefreshBalanceHistory(null, null);

			UpdateDataIfNeed();
			UpdateGui();
		}

		void CurrentAccount_OnBalanceHistoryRefreshError(string error)
		{
			UpdateGui();

			// SetLoaded tells the adapter the pending load has ended, even on error; the message
			// then appears in a snackbar on the hosting activity.
			adapter.SetLoaded();
            mainActivity.ShowOkSnackbar(error);
		}

		void CurrentAccount_OnBalanceHistoryRefresh()
		{
			UpdateGui();
			adapter.SetLoaded();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			// Detaches from the adapter and closes an open picker, so neither a later load request
			// nor the dialog reaches a destroyed page.
			adapter.NeedLoading -= Adapter_NeedLoading;

			if (dialog != null)
			{
				dialog.Dismiss();
				dialog = null;
			}
		}



		public void OnRefresh(object sender, EventArgs e)
		{
			Refresh();
		}


		void Refresh()
		{
			// The spinner shows at once, and UpdateGui clears it when a refresh or error event
			// arrives. An open range panel keeps its range; otherwise the full history is
			// refreshed. Unlike LoadDataRange, this does not reset the held history first.
			swipeRefreshLayout.Refreshing = true;
			if (isDateRangeVisible)
				AppLk.AccountManager.CurrentAccount.RefreshBalanceHistory(dateRange.StartDate, dateRange.EndDate);
			else
				AppLk.AccountManager.CurrentAccount.RefreshBalanceHistory(null, null);
		}



        void UpdateGui()
		{
			// This is null until OnCreateView has run.
			if (swipeRefreshLayout == null)
				return;

			var refreshing = AppLk.AccountManager.CurrentAccount.IsBalanceHistoryRefreshing;

			// Posting defers the change to the layout's message queue, and the flag is read
			// beforehand so the posted action uses this call's value.
			swipeRefreshLayout.Post(() =>
			{
				swipeRefreshLayout.Refreshing = refreshing;
			});

			// A hidden page keeps only its spinner in sync; OnResumeFragment calls this again when
			// the page is shown.
			if (!isVisiblePage)
				return;

			RefreshData();
		}

		private void UpdateDataIfNeed()
		{
		}

		/// <summary>
		/// Binds ServiceInfo rows to the name, the charged amount and the paid amount, showing a
		/// missing amount as zero in currency format.
		/// </summary>
		private class ViewFiller : IListGroupViewRecyclerFiller<ServiceInfo>
		{
			public RecyclerView.ViewHolder GetViewHolder(View view, Action<int> onClick = null)
			{
				return new ViewHolder(view, onClick);
			}

			string CurrencyFormat(decimal? val)
			{
				if (!val.HasValue)
					return Locale.CurrencyFormat(decimal.Zero);
				return Locale.CurrencyFormat(val);
			}

			public void FillView(RecyclerView.ViewHolder viewHolder, ServiceInfo data, KeyDate keyDate, ListGroupByDateRecyclerAdapter<ServiceInfo> adapter)
			{
				var holder = viewHolder as ViewHolder;

				holder.tvService.Text = data.Name;
				holder.tvCredited.Text = CurrencyFormat(data.Billing.ChargedAmount);
				holder.tvPaid.Text = CurrencyFormat(data.Billing.PaidAmount);
			}

			private class ViewHolder : RecyclerView.ViewHolder
			{
				public TextView tvService { get; private set; }
				public TextView tvCredited { get; private set; }
				public TextView tvPaid { get; private set; }

				public View Divider { get; private set; }

				public ViewHolder(View view, Action<int> onClick) : base(view)
				{
					tvService = view.FindViewById<TextView>(Resource.Id.tvService);
					tvCredited = view.FindViewById<TextView>(Resource.Id.tvCredited);
					tvPaid = view.FindViewById<TextView>(Resource.Id.tvPaid);

					Divider = view.FindViewById<View>(Resource.Id.stub_divider);

					// AdapterPosition is read at click time, so the reported index follows rows
					// that have moved since binding.
					view.Click += (object sender, EventArgs e) => onClick?.Invoke(base.AdapterPosition);
				}
			}
		}
    }
}
