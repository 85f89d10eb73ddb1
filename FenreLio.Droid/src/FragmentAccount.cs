/*
 * Shows the current account's details in a swipe-to-refresh screen of collapsible groups of
 * FieldInfo rows and keeps them in step with three separate account refreshes (account info, 1C
 * info and VDGO info). OnCreateView collects the FieldInfo rows into listFieldInfo in a fixed
 * order, and UpdateGui then fills them by index from AppLk.AccountManager.CurrentAccount. OnResume
 * subscribes to the account's refresh and error events, starts any refresh whose data is over an
 * hour old and redraws. OnPause undoes those subscriptions, and an account switch moves them to
 * the new account. Every refresh or error event ends in UpdateGui, which also sets the spinner
 * from the account's three refreshing flags.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace FenreLio.Droid
{
	/// <summary>
	/// Fragment for the account screen; its view must be created before the resume and refresh
	/// handlers run, since they all use swipeRefreshLayout and listFieldInfo.
	/// </summary>
	[System.Runtime.InteropServices.Guid("554A90E7-77F9-4ECB-8C6D-6D09E68CB3BF")]
	public class FragmentAccount : Fragment
	{
       private Android.Support.V4.Widget.SwipeRefreshLayout swipeRefreshLayout;
		private MainActivity mainActivity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            View view = inflater.Inflate(Resource.Layout.fragment_account, container, false);

            mainActivity = Activity as MainActivity;
            HasOptionsMenu = true;

            // The spinner is started by a swipe (OnRefresh) or by the menu item (RefreshClick),
            // and UpdateGui turns it off from the account's refreshing flags.
            swipeRefreshLayout = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            swipeRefreshLayout.Refresh += OnRefresh;
            swipeRefreshLayout.SetColorSchemeResources(Resource.Color.AppColor);

            // Tapping the meter-model row opens the meter screen through
            // MainActivity.LoadFragment.
            FieldInfo fieldMeterModel = view.FindViewById<FieldInfo>(Resource.Id.fieldMeterModel);
            fieldMeterModel.Click += FieldMeterModel_Click;

            // Заполним список полей вручную. Чтобы не искать рекурсивно все FieldInfo в ContentView.

            List<CollapseGroup> listGroup = new List<CollapseGroup>();

            // The order of these groups sets the indexes UpdateGui uses, so inserting or
            // reordering a group shifts every later field index.
            listGroup.Add(view.FindViewById<CollapseGroup>(Resource.Id.groupMain));
            listGroup.Add(view.FindViewById<CollapseGroup>(Resource.Id.groupCalc));
            listGroup.Add(view.FindViewById<CollapseGroup>(Resource.Id.groupOneC));
            listGroup.Add(view.FindViewById<CollapseGroup>(Resource.Id.groupVDGO));
               
            // Cleared first so that a recreated view does not append a second set of rows behind
            // the indexes of the old one.
            listFieldInfo.Clear();
            foreach (CollapseGroup item in listGroup)
            {
                AddFieldsFromGroup(item);
                item.Expanded += Item_Expanded;
            }

            // UpdateGui waits for the layout-loaded event so that the rows exist and have been
            // laid out before they are filled.
            OnGlobalLayoutListener listener = new OnGlobalLayoutListener(view);
            listener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;

            return view;
		}

        private void Item_Expanded(CollapseGroup obj)
        {
        }

        private void GlobalLayoutListener_OnLoadLayout()
        {
            UpdateGui();
        }

        /// <summary>
        /// Writes the current account's values into listFieldInfo by fixed index (0 to 15), so the
        /// groups must hold at least 16 FieldInfo rows in total, in the order the layout lists
        /// them.
        /// </summary>
        private void UpdateGui()
        {
		    // The spinner stays on while any one of the three refreshes is still running, for
		    // example when account info has finished but VDGO info has not.
		    bool refreshing = AppLk.AccountManager.CurrentAccount.IsAccountInfoRefreshing || AppLk.AccountManager.CurrentAccount.IsVDGORefreshing || AppLk.AccountManager.CurrentAccount.IsAccountOneCRefreshing;

            // Posted to the layout's message queue rather than set directly, so the change is
            // applied on the UI thread after any pending layout pass.
            swipeRefreshLayout.Post(() =>
			{
				swipeRefreshLayout.Refreshing = refreshing;
			});

			listFieldInfo[0].Text = AppLk.AccountManager.CurrentAccount.Number.ToStringAllowNull("Нет данных");
			listFieldInfo[1].Text = AppLk.AccountManager.CurrentAccount.Name.ToStringAllowNull("Нет данных");
			listFieldInfo[2].Text = AppLk.AccountManager.CurrentAccount.Address.ToStringAllowNull("Нет данных");
            listFieldInfo[3].Text = AppLk.AccountManager.CurrentAccount.Phone.ToStringAllowNull("");
            listFieldInfo[4].Text = AppLk.AccountManager.CurrentAccount.Email.ToStringAllowNull("Нет данных");
            listFieldInfo[5].Text = AppLk.AccountManager.CurrentAccount.AccountingType.ToStringAllowNull("Нет данных");
            // Numeric values are shown as they are; the heated area gets a " кв.м." suffix, so
            // 54.5 is shown as "54.5 кв.м.".
            listFieldInfo[6].Text = AppLk.AccountManager.CurrentAccount.TenantCount.ToString();
            listFieldInfo[7].Text = AppLk.AccountManager.CurrentAccount.HeatedSquare.ToString() + " кв.м.";
            listFieldInfo[8].Text = AppLk.AccountManager.CurrentAccount.LastInventoryDate.HasValue ? AppLk.AccountManager.CurrentAccount.LastInventoryDate.Value.ToString("dd.MM.yyyy") : "Нет данных";

            // Both branches set the text, colour, underline and icon colour, so a row redrawn
            // after the meter name becomes null loses its link styling.
            if (AppLk.AccountManager.CurrentAccount.MainGasMeterName != null)
            {
                listFieldInfo[9].Text = AppLk.AccountManager.CurrentAccount.MainGasMeterName.ToString();
                listFieldInfo[9].SetTextColor(Resource.Color.LinkColor);
				listFieldInfo[9].TextUnderline = true;
				listFieldInfo[9].SetIconColor(Resource.Color.LinkColor);
			}
			else
			{
				listFieldInfo[9].Text = "Нет данных";
				listFieldInfo[9].SetTextColor(Resource.Color.TextColorS3);
				listFieldInfo[9].TextUnderline = false;
				listFieldInfo[9].SetIconColor(Resource.Color.AppColor);
			}

			listFieldInfo[10].Text = AppLk.AccountManager.CurrentAccount.MainGasMeterLastInspectionDate.HasValue ? AppLk.AccountManager.CurrentAccount.MainGasMeterLastInspectionDate.Value.ToString("dd.MM.yyyy") : "Нет данных";
           
            // The next inspection date is coloured with the "good" colour when present and with
            // the "unknown" colour otherwise.
            if (AppLk.AccountManager.CurrentAccount.MainGasMeterNextInspectionDate.HasValue)
            {
                listFieldInfo[11].Text = AppLk.AccountManager.CurrentAccount.MainGasMeterNextInspectionDate.Value.ToString("dd.MM.yyyy");
                listFieldInfo[11].SetTextColor(Resource.Color.VDGOGoodColor);
			}
			else
			{
				listFieldInfo[11].Text = "Нет данных";
				listFieldInfo[11].SetTextColor(Resource.Color.VDGOUnknownColor);
			}

            // The last reading gets a " от dd.MM.yyyy" suffix only when its date is also set; for
            // example a reading of 1234 with no date is shown as just "1234".
            if (AppLk.AccountManager.CurrentAccount.MainGasMeterLastIndicationValue != null)
            {
                listFieldInfo[12].Text = AppLk.AccountManager.CurrentAccount.MainGasMeterLastIndicationValue.ToString();

                if (AppLk.AccountManager.CurrentAccount.MainGasMeterLastIndicationDate != null)
                {
                    listFieldInfo[12].Text += " от " + AppLk.AccountManager.CurrentAccount.MainGasMeterLastIndicationDate.Value.ToString("dd.MM.yyyy");
				}
			}
			else
			{
				listFieldInfo[12].Text = "Нет данных";
			}

            // ВДГО
			listFieldInfo[13].Text = AppLk.AccountManager.CurrentAccount.LastVDGODateStr.ToStringAllowNull("Нет данных");
            listFieldInfo[14].Text = AppLk.AccountManager.CurrentAccount.NextVDGODateStr.ToStringAllowNull("Нет данных");
            listFieldInfo[15].Text = AppLk.AccountManager.CurrentAccount.VDGOInfoText.ToStringAllowNull("");
		}

		/// <summary>
		/// Starts each of the three refreshes on its own, only when that data was last refreshed
		/// more than one hour ago, so a refresh 61 minutes old is started and one 59 minutes old is
		/// not.
		/// </summary>
		private void UpdateDataIfNeed()
        {
            if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastAccountInfoRefreshTime > new TimeSpan(1, 0, 0))
            {
                AppLk.AccountManager.CurrentAccount.RefreshAccountInfo();
            }

            if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastAccountOneCInfoRefreshTime > new TimeSpan(1, 0, 0))
            {
                AppLk.AccountManager.CurrentAccount.RefreshAccountOneCInfo();
            }

            if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastVDGOInfoRefreshTime > new TimeSpan(1, 0, 0))
            {
                AppLk.AccountManager.CurrentAccount.RefreshVDGOInfo();
            }
        }

        /// <summary>
        /// Only direct children that are FieldInfo are taken, in child order; FieldInfo rows nested
        /// deeper inside a group are not collected and would not get an index.
        /// </summary>
        private void AddFieldsFromGroup(ViewGroup group)
        {
            for (int i = 0; i < group.ChildCount; ++i)
            {
                FieldInfo fieldInfo = group.GetChildAt(i) as FieldInfo;
                if (fieldInfo != null)
                {
                    listFieldInfo.Add(fieldInfo);
                }
            }
        }

        private void FieldMeterModel_Click(object sender, EventArgs e)
        {
            mainActivity.LoadFragment(Resource.Id.nav_main_meter, true, true);
        }

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.menu_refresh, menu);
			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int itemID = item.ItemId;
			if (itemID == Resource.Id.menuRefresh)
			{
				RefreshClick();
			}
			return base.OnOptionsItemSelected(item);
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
		}

		/// <summary>
		/// A menu refresh is ignored while the spinner is already showing, so the three refresh
		/// requests are not sent again.
		/// </summary>
		private void RefreshClick()
		{
            if (swipeRefreshLayout.Refreshing)
            {
                return;
            }

			Refresh();
		}

		public override void OnResume()
		{
			base.OnResume();
            // The same OnInfoRefresh and OnInfoRefreshError handlers serve all three kinds of
            // data, so any completion or error triggers a full redraw.
            AppLk.AccountManager.CurrentAccount.OnAccountInfoRefresh += OnInfoRefresh;
            AppLk.AccountManager.CurrentAccount.OnAccountInfoRefreshError += OnInfoRefreshError;
            AppLk.AccountManager.CurrentAccount.OnAccountOneCInfoRefresh += OnInfoRefresh;
            AppLk.AccountManager.CurrentAccount.OnAccountInfoOneCRefreshError += OnInfoRefreshError;
            AppLk.AccountManager.CurrentAccount.OnVDGOInfoRefresh += OnInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnVDGOInfRefreshError += OnInfoRefreshError;

			// Stale data is requested before the first redraw, so the GUI is drawn after those
			// refreshes have been started.
			UpdateDataIfNeed();
			UpdateGui();
            AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
		}

		public override void OnPause()
		{
			base.OnPause();
			// These must mirror the subscriptions in OnResume; otherwise each pause and resume
			// cycle adds another handler and UpdateGui runs several times per event.
			AppLk.AccountManager.CurrentAccount.OnAccountInfoRefresh -= OnInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnAccountInfoRefreshError -= OnInfoRefreshError;
            AppLk.AccountManager.CurrentAccount.OnAccountOneCInfoRefresh -= OnInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnAccountInfoOneCRefreshError -= OnInfoRefreshError;
			AppLk.AccountManager.CurrentAccount.OnVDGOInfoRefresh -= OnInfoRefresh;
			AppLk.AccountManager.CurrentAccount.OnVDGOInfRefreshError -= OnInfoRefreshError;
            AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;

            // Resets the spinner on pause so that it does not stay visible after the fragment
            // comes back.
            if (swipeRefreshLayout != null)
            {
                swipeRefreshLayout.Refreshing = false;
                swipeRefreshLayout.DestroyDrawingCache();
                swipeRefreshLayout.ClearAnimation();
            }
		}

        /// <summary>
        /// The OnResume handlers were attached to the account that was current at that time, so
        /// they are moved from oldAcc to newAcc, and the new account's data is then refreshed if it
        /// is stale and redrawn.
        /// </summary>
        private void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
        {
			oldAcc.OnAccountInfoRefresh -= OnInfoRefresh;
			oldAcc.OnAccountInfoRefreshError -= OnInfoRefreshError;
            oldAcc.OnAccountOneCInfoRefresh -= OnInfoRefresh;
            oldAcc.OnAccountInfoOneCRefreshError -= OnInfoRefreshError;
            oldAcc.OnVDGOInfoRefresh -= OnInfoRefresh;
            oldAcc.OnVDGOInfRefreshError -= OnInfoRefreshError;
            
            newAcc.OnAccountInfoRefresh += OnInfoRefresh;
            newAcc.OnAccountInfoRefreshError += OnInfoRefreshError;
            newAcc.OnAccountOneCInfoRefresh += OnInfoRefresh;
            newAcc.OnAccountInfoOneCRefreshError += OnInfoRefreshError;
            newAcc.OnVDGOInfoRefresh += OnInfoRefresh;
            newAcc.OnVDGOInfRefreshError += OnInfoRefreshError;

            swipeRefreshLayout.Refreshing = false;
            UpdateDataIfNeed();
            UpdateGui();
		}

		/// <summary>
		/// Redraws first so the spinner reflects any refreshes that are still running, then shows
		/// the error text in a snackbar.
		/// </summary>
		private void OnInfoRefreshError(string error)
		{
			UpdateGui();
            mainActivity.ShowOkSnackbar(error);
		}

		private void OnInfoRefresh()
		{
			UpdateGui();
		}

		public void OnRefresh(object sender, EventArgs e)
		{
			Refresh();
		}

        List<FieldInfo> listFieldInfo = new List<FieldInfo>();

		/// <summary>
		/// Sets the spinner and starts all three refreshes without awaiting them; their refresh and
		/// error events later run UpdateGui, which turns the spinner off once no refresh is still
		/// running.
		/// </summary>
		private void Refresh()
		{
            swipeRefreshLayout.Refreshing = true;

            AppLk.AccountManager.CurrentAccount.RefreshAccountInfo();
            AppLk.AccountManager.CurrentAccount.RefreshAccountOneCInfo();
            AppLk.AccountManager.CurrentAccount.RefreshVDGOInfo();
		}
	}
}
