/*
 * Extends AutoCompleteTextView so that filtering waits a configurable pause after the last edit.
 * When an IDataLoader is attached, filtering also waits for the loader's task before the base
 * filter runs. Each PerformFiltering call cancels the previous pending delay and the loader's
 * current task, so only the newest text goes on to the filter. The loader gets start, complete and
 * stop callbacks around its task. Enter becomes a line break while the popup is closed, Next moves
 * focus forward, and the input connection borrows a hint from an enclosing TextInputLayout.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.DelayAutoCompleteTextView")]
    public class DelayAutoCompleteTextView : AutoCompleteTextView
    {
        /// <summary>
        /// Pause in milliseconds passed to Task.Delay; zero or less skips the wait and filters at
        /// once.
        /// </summary>
        private int _AutoCompleteDelay;
        /// <summary>
        /// Token source of the newest pending delay; it is replaced on each call so that the
        /// previous wait can be canceled by the next one.
        /// </summary>
        private CancellationTokenSource tokenSourceDelay;
        private IDataLoader dataLoader;
        private bool _DisableEnterAction;

        public DelayAutoCompleteTextView(Context context) : base(context)
        {
        }
        public DelayAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
        public DelayAutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }
        protected DelayAutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int AutoCompleteDelay
        {
            get
            {
                return _AutoCompleteDelay;
            }

            set
            {
                _AutoCompleteDelay = value;
            }
        }

        /// <summary>
        /// Runs as async void on each text change, so several calls can be in flight at once.
        /// Example with a 500 ms delay: the user types a, then b 200 ms later. The first wait is
        /// canceled and that call returns early, so only the call for the second text loads data
        /// and filters.
        /// </summary>
        protected override async void PerformFiltering(Java.Lang.ICharSequence text, int keyCode)
        {
            if (tokenSourceDelay != null)
            {
                tokenSourceDelay.Cancel();
            }

            // If canceling makes an earlier call's awaited task fail or cancel, that call lands in
            // its catch, hides the progress and skips filtering.
            if (dataLoader != null)
            {
                dataLoader.CancelTask();
            }

            if (_AutoCompleteDelay > 0)
            {
                if (tokenSourceDelay != null)
                {
                    tokenSourceDelay.Dispose();
                }

                tokenSourceDelay = new CancellationTokenSource();
                
                try
                {
                    await Task.Delay(_AutoCompleteDelay, tokenSourceDelay.Token);
                }
                catch(OperationCanceledException)
                {
                    return;
                }
            }

            if (dataLoader != null)
            {
                try
                {
                    Task task = dataLoader.GetLoadingTask();
                    // A null task means the loader has nothing to load for this text, and the base
                    // filter is then not run for it.
                    if (task == null)
                    {
                        return;
                    }
                    dataLoader.OnStartLoading(this);
                    await task;
                    // Completion is reported before stop; stop is also called in the catch, so the
                    // stop callback runs whether the load succeeds or throws.
                    dataLoader.OnCompleteLoading(this);
                    dataLoader.OnStopLoading(this);
                }
                catch(System.Exception)
                {
                    dataLoader.OnStopLoading(this);
                    return;
                }
            }

            // Reached only when no loader is set or its task finished without throwing; the base
            // class then filters the adapter against the text.
            base.PerformFiltering(text, keyCode);
        }

        public void SetDataLoader(IDataLoader loader)
        {
            this.dataLoader = loader;
        }

        /// <summary>
        /// Contract that PerformFiltering relies on: CancelTask before each new round,
        /// GetLoadingTask after the delay, then OnStartLoading, OnCompleteLoading and OnStopLoading
        /// around the awaited task. This view disposes the loader in its own Dispose.
        /// </summary>
        public interface IDataLoader : System.IDisposable
        {
            Task GetLoadingTask();
            void CancelTask();
            void OnStartLoading(DelayAutoCompleteTextView view);
            void OnCompleteLoading(DelayAutoCompleteTextView view);
            void OnStopLoading(DelayAutoCompleteTextView view);
        }

        public override void OnFilterComplete(int count)
        {
            base.OnFilterComplete(count);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Releases the loader and the pending token source only on an explicit dispose; once
            // set, the loader is owned by this view.
            if (disposing == true)
            {
                if (dataLoader != null)
                {
                    dataLoader.Dispose();
                    dataLoader = null;
                }

                if (tokenSourceDelay != null)
                {
                    tokenSourceDelay.Dispose();
                    tokenSourceDelay = null;
                }
            }
        }

        public override void OnEditorAction([GeneratedEnum] ImeAction actionCode)
        {
            base.OnEditorAction(actionCode);
            if (actionCode == ImeAction.Next)
            {
                // When no id is set the value is View.NoId (-1), so a non-negative value names an
                // explicit next view; otherwise a forward focus search picks the neighbour.
                if (NextFocusForwardId >= 0)
                {
                    RootView.FindViewById(NextFocusForwardId)?.RequestFocus();
                }
                else
                {
                    FocusSearch(FocusSearchDirection.Forward)?.RequestFocus();
                }
            }
        }

        public bool DisableEnterAction { get => _DisableEnterAction; set => _DisableEnterAction = value; }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // While the popup is open, Enter is left to the base class so it can act on the
            // suggestions; otherwise the key inserts a line break at the cursor. Example: text ab
            // with the cursor at 1 becomes a, newline, b, and the cursor moves to 2.
            if (!_DisableEnterAction && keyCode == Keycode.Enter && !IsPopupShowing)
            {
                int pos = SelectionStart;
                // SelectionStart is -1 when there is no cursor, and the key then goes to the base
                // class.
                if (pos >= 0)
                {
                    Text = Text.Insert(pos, "\n");
                    SetSelection(pos + 1);
                    return true;
                }
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            var conn = base.OnCreateInputConnection(outAttrs);

            if (_DisableEnterAction)
            {
                // Clears the NoEnterAction flag the base class may have set, so the keyboard's
                // action key is not suppressed.
                outAttrs.ImeOptions &= ~ImeFlags.NoEnterAction;
            }

            // Only when the field has no hint of its own: the hint of a TextInputLayout found as
            // the direct parent, or else three levels up, is copied so the keyboard can show it.
            if (conn != null && outAttrs.HintText == null)
            {
                var textInputLayout = this.Parent as Android.Support.Design.Widget.TextInputLayout;

                if (textInputLayout != null)
                {
                    outAttrs.HintText = new Java.Lang.String(textInputLayout.Hint);
                    return conn;
                }
                else
                {
                    textInputLayout = this.Parent?.Parent?.Parent as Android.Support.Design.Widget.TextInputLayout;
                    if (textInputLayout != null)
                    {
                        outAttrs.HintText = new Java.Lang.String(textInputLayout.Hint);
                    }
                }
            }

            return conn;
        }

    }
}
