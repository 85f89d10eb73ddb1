/*
 * Shows the current account's VDGO dates and info text in three FieldInfo views taken from the
 * layout, and lets the user refresh them by swipe or by menu action. While resumed it listens to
 * the current account's refresh and error events, moves those handlers when the account changes,
 * and detaches them on pause. Refresh turns the spinner on and asks the account to reload. The
 * account's events then call UpdateGui, which sets the spinner from IsVDGORefreshing and rewrites
 * the texts.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;


namespace FenreLio.Droid
{
    public class FragmentVDGO : Android.Support.V4.App.Fragment
    {
        SwipeRefreshLayout swipeRefreshLayout;
        /// <summary>
        /// Holds the FieldInfo children of llGroupFields in layout order. UpdateGui writes indexes
        /// 0, 1 and 2, so the layout must hold at least three.
        /// </summary>
        List<FieldInfo> listFieldInfo = new List<FieldInfo>();
        MainActivity mainActivity;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.tab_vdgo, container, false);
            mainActivity = Activity as MainActivity;
            HasOptionsMenu = true;

            swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshVdgo);
            swipeRefreshLayout.Refresh += OnRefresh;
            swipeRefreshLayout.SetColorSchemeResources(Resource.Color.colorAccent);

            var llGroupFields = view.FindViewById<LinearLayout>(Resource.Id.llGroupFields);
            // OnCreateView can run again when the view is recreated; without clearing, the list
            // would keep the old views at indexes 0 to 2.
            listFieldInfo.Clear();
            AddFieldsFromGroup(llGroupFields);

            var layoutListener = new OnGlobalLayoutListener(view);
            layoutListener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;
            return view;
        }

        private void GlobalLayoutListener_OnLoadLayout()
        {
            UpdateGui();
        }

        void UpdateGui()
        {
            bool isRefreshing = AppLk.AccountManager.CurrentAccount.IsVDGORefreshing;
            // The value is read now and applied through Post, so the change runs from the view's
            // message queue rather than inside the current call.
            swipeRefreshLayout.Post(()=> { swipeRefreshLayout.Refreshing = isRefreshing; });

            listFieldInfo[0].Text = AppLk.AccountManager.CurrentAccount.LastVDGODateStr.ToStringAllowNull("Нет данных");
            listFieldInfo[1].Text = AppLk.AccountManager.CurrentAccount.NextVDGODateStr.ToStringAllowNull("Нет данных");
            listFieldInfo[2].Text = AppLk.AccountManager.CurrentAccount.VDGOInfoText.ToStringAllowNull("");
        }

        void UpdateDataIfNeed()
        {
            // Data older than one hour is reloaded. A last refresh at 10:00 and a resume at 11:30
            // gives 1.5 h and triggers a refresh; a resume at 10:40 does not.
            if (System.DateTime.Now - AppLk.AccountManager.CurrentAccount.LastVDGOInfoRefreshTime > new TimeSpan(1, 0, 0))
            {
                AppLk.AccountManager.CurrentAccount.RefreshVDGOInfo();
            }
        }


        void AddFieldsFromGroup(ViewGroup group)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                var fieldInfo = group.GetChildAt(i) as FieldInfo;
                if (fieldInfo != null)
                {
                    listFieldInfo.Add(fieldInfo);
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.vdgo_menu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int res_id = item.ItemId;
            if (res_id == Resource.Id.action_refresh)
                RefreshClick();
            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        void RefreshClick()
        {
            // A refresh already shown as running is not started a second time.
            if (swipeRefreshLayout.Refreshing)
                return;

            Refresh();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Handlers are attached before UpdateDataIfNeed starts a reload, so its completion or
            // error reaches this fragment.
            AppLk.AccountManager.CurrentAccount.OnVDGOInfoRefresh += OnInfoRefresh;
            AppLk.AccountManager.CurrentAccount.OnVDGOInfRefreshError += OnInfoRefreshError;
            UpdateDataIfNeed();
            UpdateGui();
            AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
        }
        /// <summary>
        /// Detaches exactly what OnResume attached, so a paused fragment gets no account events.
        /// The spinner is stopped, and its state is read again on resume.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            AppLk.AccountManager.CurrentAccount.OnVDGOInfoRefresh -= OnInfoRefresh;
            AppLk.AccountManager.CurrentAccount.OnVDGOInfRefreshError -= OnInfoRefreshError;
            AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
            if (swipeRefreshLayout != null)
            {
                swipeRefreshLayout.Refreshing = false;
                swipeRefreshLayout.DestroyDrawingCache();
                swipeRefreshLayout.ClearAnimation();
            }
        }

        /// <summary>
        /// Moves the refresh handlers from the old account to the new one, stops the spinner, and
        /// then reloads or redraws for the new account.
        /// </summary>
        void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
        {
            oldAcc.OnVDGOInfoRefresh -= OnInfoRefresh;
            oldAcc.OnVDGOInfRefreshError -= OnInfoRefreshError;

            newAcc.OnVDGOInfoRefresh += OnInfoRefresh;
            newAcc.OnVDGOInfRefreshError += OnInfoRefreshError;

            swipeRefreshLayout.Refreshing = false;
            UpdateDataIfNeed();
            UpdateGui();
        }

        void OnInfoRefreshError(string error)
        {
            // UpdateGui runs first so the spinner follows IsVDGORefreshing before the error is
            // shown.
            UpdateGui();
            mainActivity.ShowOkSnackbar(error);
        }

        void OnInfoRefresh()
        {
            UpdateGui();
        }

        public void OnRefresh(object sender, EventArgs e)
        {
            Refresh();
        }

        void Refresh()
        {
            swipeRefreshLayout.Refreshing = true;
            AppLk.AccountManager.CurrentAccount.RefreshVDGOInfo();
        }
    }
}
