/*
 * Shows the current account's callback conversation as a chat list and lets the user send new
 * questions. OnCreate wires the RecyclerView, its adapter and the input box. OnResume fills the
 * adapter from the account's cached callback lists and subscribes to the account's events, and
 * OnPause unsubscribes them, so incoming questions, answers and load results reach the list only
 * while the screen is in the foreground. The adapter asks for older pages through NeedLoading. The
 * progress overlay and the adapter's loading flag are recomputed after each account event. The
 * last visible position is saved when the activity is recreated and is scrolled back to on the
 * next fill.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    [Activity(Label = "@string/callback_caption", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ActivityCallback : AppCompatActivity
    {
        /// <summary>
        /// True only when the activity starts fresh rather than being recreated from saved state.
        /// </summary>
        bool isFirstLoad = true;

        private CallbackMessagesAdapter adapter;
        private RecyclerView recyclerView;

        private LinearLayoutManager layoutManager;

        private View progressCont;

        private LinearLayout inputContainerView;

        private EditText inputMessageView;

        /// <summary>
        /// Position to restore after recreation, where -1 means nothing is pending; OnCreate sets
        /// it from the saved bundle and AddData uses it once.
        /// </summary>
        int lastSelectedIndex = -1;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.isFirstLoad = savedInstanceState == null;

            SetContentView(Resource.Layout.activity_callbacks);

            Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            this.progressCont = this.FindViewById(Resource.Id.callbacksProgressLoadCont);
            var listener = new OnGlobalLayoutListener(this.FindViewById(Android.Resource.Id.Content));
            listener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;

            this.inputContainerView = this.FindViewById<LinearLayout>(Resource.Id.newMessageContainer);
            this.inputMessageView = this.FindViewById<EditText>(Resource.Id.newMessageText);
            this.inputMessageView.TextChanged += InputMessageView_TextChanged;
            this.recyclerView = (RecyclerView)this.FindViewById(Resource.Id.callbacksMessageListView);
            this.layoutManager = new LinearLayoutManager(this);
            // StackFromEnd makes the list fill from the bottom, so a short conversation sits next
            // to the input box as in a chat.
            this.layoutManager.StackFromEnd = true;
            this.adapter = new CallbackMessagesAdapter(this, this.layoutManager, this.recyclerView);
            this.adapter.NeedLoading += this.Adapter_OnNeedLoading;
            this.recyclerView.SetLayoutManager(this.layoutManager);
            this.recyclerView.SetAdapter(this.adapter);
            this.recyclerView.SetItemAnimator(new DefaultItemAnimator());
            this.recyclerView.SetAdapter(this.adapter);
            // Runs after inputContainerView and inputMessageView are found, because InitInupt may
            // resize the input container at once.
            this.InitInupt(savedInstanceState);
            // On recreation the account's callbacks are kept and only the scroll position is read
            // back; on a fresh start ResetCallbacks runs instead.
            if (savedInstanceState != null)
                this.lastSelectedIndex = savedInstanceState.GetInt(FenreLio.Droid.BundleFields.Index);
            else
                AppLk.AccountManager.CurrentAccount.ResetCallbacks();
        }

        /// <summary>
        /// Starts loading the next page and tells the adapter whether loading is still in progress:
        /// true while the returned task is running, false when it finished synchronously. The
        /// result reaches the UI later through OnCallbacksLoadNext or OnCallbacksLoadNextError.
        /// </summary>
        private bool Adapter_OnNeedLoading(CallbackMessagesAdapter adapter)
        {
            var task = AppLk.AccountManager.CurrentAccount.LoadNextCallbacks();
            if (task.IsCompleted)
                return false;
            return true;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            SaveScroll(outState);
        }

        /// <summary>
        /// Запомнить скролл на последнем видимом пройе
        /// </summary>
        /// <param name="outState"></param>
        private void SaveScroll(Bundle outState)
        {
            // The saved index is the last visible row, which AddData later scrolls to; with rows
            // 10 to 17 on screen, 17 is saved.
            var index = this.layoutManager.FindLastVisibleItemPosition();
            var v = this.recyclerView.GetChildAt(0);
            // Top is the offset of the first attached child minus its top padding, or 0 when the
            // list has no children.
            var top = v == null ? 0 : (v.Top - v.PaddingTop);

            outState.PutInt(FenreLio.Droid.BundleFields.Index, index);
            outState.PutInt(FenreLio.Droid.BundleFields.Top, top);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The account's callbacks are reset and then persisted before the views are released.
            AppLk.AccountManager.CurrentAccount.ResetCallbacks();
            AppLk.AccountManager.CurrentAccount.SaveCallbacks();
            // Each field is nulled after disposal, so a repeated pass skips it.
            if (this.adapter != null)
            {
                this.adapter.Dispose();
                this.adapter = null;
            }
            if (this.recyclerView != null)
            {
                this.recyclerView.Dispose();
                this.recyclerView = null;
            }
            if (this.layoutManager != null)
            {
                this.layoutManager.Dispose();
                this.layoutManager = null;
            }
            if (this.progressCont != null)
            {
                this.progressCont.Dispose();
                this.progressCont = null;
            }
            this.Dispose();
            System.GC.Collect();
        }

        bool wasPaused;

        protected override void OnResume()
        {
            base.OnResume();
            if (this.wasPaused)
            {
                this.wasPaused = false;
            }
            // A refresh is requested and the adapter is filled from the lists already cached in
            // the account before any event handler is attached.
            AppLk.AccountManager.CurrentAccount.RefreshCallbacks();
            this.UpdateGui();
            // Each handler attached here is detached in OnPause; while attached, the account's
            // events hold a reference to this activity.
            AppLk.AccountManager.CurrentAccount.OnAnswerAdd += this.CurrentAccaunt_OnAnswerAdd;
            AppLk.AccountManager.CurrentAccount.OnQuestionAdd += CurrentAccount_OnQuestionAdd;
            AppLk.AccountManager.CurrentAccount.OnCallbackAdd += CurrentAccaunt_OnCallbackAdd;
            AppLk.AccountManager.CurrentAccount.OnCallbackUpdate += CurrentAccount_OnCallbackUpdate;
            AppLk.AccountManager.CurrentAccount.OnCallbackSendError += CurrentAccount_OnCallbackSendError;
            AppLk.AccountManager.CurrentAccount.OnCallbacksRefresh += CurrentAccount_OnCallbacksRefresh;
            AppLk.AccountManager.CurrentAccount.OnCallbacksRefreshError += CurrentAccount_OnCallbacksRefreshError;
            AppLk.AccountManager.CurrentAccount.OnCallbacksLoadNext += this.CurrentAccount_OnCallbacksLoadNext;
            AppLk.AccountManager.CurrentAccount.OnCallbacksLoadNextError += this.CurrentAccount_OnCallbacksLoadNextError;
            // Automatic callback updates run only while the screen is resumed, and OnPause
            // switches them off again.
            AppLk.AccountManager.CurrentAccount.EnableAutoUpdateCallbacks = true;
        }

        private void CurrentAccount_OnCallbacksLoadNextError(string error)
        {
            // Progress state is recomputed before the toast, so the loading indicator stops even
            // when the page failed to load.
            this.UpdateProgressVisibility();
            UiHelper.ShowToast(error);
        }

        private void CurrentAccount_OnCallbacksLoadNext()
        {
            this.UpdateProgressVisibility();
        }

        private void CurrentAccount_OnCallbackSendError(string error)
        {
            UiHelper.ShowToast(error);
        }

        private void CurrentAccount_OnCallbackUpdate(CallbackPair obj)
        {
            this.adapter.UpdateCallback(obj);
        }

        private void UpdateGui()
        {
            this.AddData();
            this.UpdateProgressVisibility();
        }

        /// <summary>
        /// The full-screen progress is shown only for a first load: a refresh is running, no data
        /// has been loaded yet and the adapter is empty. Once any row exists, the overlay stays
        /// gone and only the adapter's IsLoading flag shows that older items are being paged in.
        /// </summary>
        private void UpdateProgressVisibility()
        {
            var isCallbacksRefreshing = AppLk.AccountManager.CurrentAccount.IsCallbacksRefreshing;
            var isLoadedData = AppLk.AccountManager.CurrentAccount.IsCallbacksDataLoaded;
            if (isCallbacksRefreshing && !isLoadedData && this.adapter.ItemCount == 0)
                this.progressCont.Visibility = ViewStates.Visible;
            else
                this.progressCont.Visibility = ViewStates.Gone;

            var isLoading = AppLk.AccountManager.CurrentAccount.IsCallbacksLoadingNext;
            this.adapter.IsLoading = isLoading;
        }

        private void CurrentAccount_OnCallbacksRefreshError(string error)
        {
            UiHelper.ShowToast(error);
            this.UpdateProgressVisibility();
        }

        private void CurrentAccount_OnCallbacksRefresh()
        {
            this.UpdateProgressVisibility();
        }

        protected override void OnPause()
        {
            base.OnPause();
            this.wasPaused = true;
            AppLk.AccountManager.CurrentAccount.OnAnswerAdd -= this.CurrentAccaunt_OnAnswerAdd;
            AppLk.AccountManager.CurrentAccount.OnQuestionAdd -= CurrentAccount_OnQuestionAdd;
            AppLk.AccountManager.CurrentAccount.OnCallbackAdd -= CurrentAccaunt_OnCallbackAdd;
            AppLk.AccountManager.CurrentAccount.OnCallbackUpdate -= CurrentAccount_OnCallbackUpdate;
            AppLk.AccountManager.CurrentAccount.OnCallbackSendError -= CurrentAccount_OnCallbackSendError;
            AppLk.AccountManager.CurrentAccount.OnCallbacksRefresh -= CurrentAccount_OnCallbacksRefresh;
            AppLk.AccountManager.CurrentAccount.OnCallbacksRefreshError -= CurrentAccount_OnCallbacksRefreshError;
            AppLk.AccountManager.CurrentAccount.OnCallbacksLoadNext -= this.CurrentAccount_OnCallbacksLoadNext;
            AppLk.AccountManager.CurrentAccount.OnCallbacksLoadNextError -= this.CurrentAccount_OnCallbacksLoadNextError;
            AppLk.AccountManager.CurrentAccount.EnableAutoUpdateCallbacks = false;
        }

        /// <summary>
        /// Adds the question and, when present, its answer. A valid answer index takes precedence
        /// over the question's index for the scroll check, and a negative index from the adapter
        /// means nothing was inserted, so no scroll happens.
        /// </summary>
        private void CurrentAccaunt_OnCallbackAdd(CallbackPair cb)
        {
            // Exceptions are logged and swallowed, so a failure while updating the list does not
            // propagate into the code that raised the account event.
            try
            {
                var addIdx = this.adapter.AddQuestion(cb.Question, true);
                if (cb.Answer != null)
                {
                    var idx = this.adapter.AddAnswer(cb.Answer, cb.Question);
                    if (idx >= 0)
                        addIdx = idx;
                }
                this.UpdateProgressVisibility();

                if (addIdx >= 0)
                    this.ScrollToLastIfNeed(addIdx);
            }
            catch(Exception ex)
            {
                Log.Error("tag", ex);
            }
        }

        /// <summary>
        /// Auto-scrolls only when the user is already near the bottom and the new row is the last
        /// one. For example, with 20 rows and last visible position 16, the check 16 &gt;= 20 - 4
        /// holds, and a row added at 19 triggers the scroll; if the user has scrolled up to row 10,
        /// nothing moves.
        /// </summary>
        private void ScrollToLastIfNeed(int addIdx)
        {
            var lastVisibldPosition = this.layoutManager.FindLastVisibleItemPosition();
            var rowCnt = this.adapter.ItemCount;
            if (lastVisibldPosition >= rowCnt - 4 && addIdx == this.adapter.ItemCount - 1)
            {
                // Posting defers the scroll until the view runs its queued work, after the adapter
                // change has been handled; ItemCount is read again at that point.
                this.recyclerView.Post(() => {
                    recyclerView.ScrollToPosition(adapter.ItemCount - 1);
                });
            }
        }

        /// <summary>
        /// Same handling as CurrentAccaunt_OnCallbackAdd, but without the exception guard.
        /// </summary>
        private void CurrentAccount_OnQuestionAdd(CallbackPair cb)
        {
            var addIdx = this.adapter.AddQuestion(cb.Question, true);
            if (cb.Answer != null)
            {
                var idx = this.adapter.AddAnswer(cb.Answer, cb.Question);
                if (idx >= 0)
                    addIdx = idx;
            }
            this.UpdateProgressVisibility();

            if (addIdx >= 0)
                this.ScrollToLastIfNeed(addIdx);
        }

        /// <summary>
        /// Only an answer is inserted here; a pair without one still updates the progress state.
        /// </summary>
        private void CurrentAccaunt_OnAnswerAdd(CallbackPair cbp)
        {
            if (cbp.Answer != null)
            {
                int addIdx = this.adapter.AddAnswer(cbp.Answer, cbp.Question);
                if (addIdx >= 0)
                    this.ScrollToLastIfNeed(addIdx);
            }
            this.UpdateProgressVisibility();
        }

        private void InitInupt(Bundle savedInstanceState)
        {
            var button = this.FindViewById<ImageButton>(Resource.Id.buttonSend);
            button.Click += ButtonSend_Click;
            // After recreation the restored text may span several lines, so the input height is
            // recalculated at once rather than on the next text change.
            if (savedInstanceState != null)
                this.ResizeInput();
        }

        private void ButtonSend_Click(object sender, EventArgs e)
        {
            // Whitespace-only input is ignored, and the box is cleared only after a message has
            // been handed to Send.
            var text = this.inputMessageView.Text.Trim();
            if(text != "")
            {
                this.Send(text);
                this.inputMessageView.Text = "";
            }
        }

        private void Send(string message)
        {
            AppLk.AccountManager.CurrentAccount.SendQuestion(message);
            // Scrolls to the row that was last before the send; the guard avoids
            // ScrollToPosition(-1) on an empty list.
            if (this.adapter.ItemCount > 0)
                this.recyclerView.ScrollToPosition(this.adapter.ItemCount - 1);
        }

        private void InputMessageView_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            this.ResizeInput();
        }

        /// <summary>
        /// Input height follows the line count. Zero or one line gives 44dp, and each extra line
        /// adds 20dp, so 2 lines give 64dp and 4 lines give 104dp. From 5 lines on, the height is
        /// capped at 110dp.
        /// </summary>
        private void ResizeInput()
        {
            float height = Convert.DpToPx(44);
            int lineCount = this.inputMessageView.LineCount;
            if(lineCount > 4)
                height = Convert.DpToPx(110);
            else if(lineCount >= 1)
                height = Convert.DpToPx(lineCount * 20 + 24);
            // The layout params are assigned back, so the container is laid out again with the new
            // height.
            var vg = (LinearLayout.LayoutParams)this.inputContainerView.LayoutParameters;
            vg.Height = (int)height;
            this.inputContainerView.LayoutParameters = vg;
        }

        private void GlobalLayoutListener_OnLoadLayout()
        {
        }

        private void AddData()
        {
            // Server callbacks are added before the client's own. Any pending position from saved
            // state is then applied once and cleared, so later resumes do not jump back to it.
            var callbacksList = AppLk.AccountManager.CurrentAccount.GetCallbacksList();
            var clientCallbacksList = AppLk.AccountManager.CurrentAccount.GetClientCallbacksList();
            this.AddCallbacks(callbacksList);
            this.AddCallbacks(clientCallbacksList);
            if(this.lastSelectedIndex >= 0)
            {
                this.recyclerView.ScrollToPosition(this.lastSelectedIndex);
                this.lastSelectedIndex = -1;
            }
        }

        /// <summary>
        /// Pairs without a question are skipped entirely, so an answer is never added without its
        /// question.
        /// </summary>
        private void AddCallbacks(IReadOnlyList<CallbackPair> listCallbacks)
        {
            foreach (var cb in listCallbacks)
            {
                if (cb.Question != null)
                {
                    this.adapter.AddQuestion(cb.Question, true);
                    if (cb.Answer != null)
                        this.adapter.AddAnswer(cb.Answer, cb.Question);
                }
            }
        }

        /// <summary>
        /// Returns true for every item, so each menu event counts as handled; Home closes the
        /// activity.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.Finish();
                    break;
                default:
                    break;
            }
            return true;
        }

    }
}
