/*
 * Composite control that inflates a layout holding a DelayAutoCompleteTextView and a ProgressBar
 * and links the two through a private DataLoader. When the inner field filters, the loader asks
 * the ILoadingAdapter for a task for the current text and shows the progress bar while that task
 * runs. Adapter must be assigned before the user types, because both the loader and the item-click
 * handler dereference it. Item clicks record the chosen adapter item, and writes through Text
 * clear it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.ProgressAutoCompleteTextView")]
    public class ProgressAutoCompleteTextView : FrameLayout
    {
        private const string LOG_TAG = "ProgressAutoCompleteTextView";
        /// <summary>
        /// Held here as well as on the inner field, so the loader and the click handler can call
        /// the loading-specific methods.
        /// </summary>
        private ILoadingAdapter _Adapter;
        private DelayAutoCompleteTextView _DelayAutoCompleteTextView;
        private ProgressBar progressBar;
        /// <summary>
        /// Item picked from the popup; null after a Text assignment or after a click with a
        /// negative position.
        /// </summary>
        private object lastSelectedItem;

        public ProgressAutoCompleteTextView(Context context) : base(context)
        {
            Init();
        }

        public ProgressAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public ProgressAutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
            SetAttrs(context, attrs);
        }

        protected ProgressAutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            LayoutInflater inflater = (LayoutInflater)(Context.GetSystemService(Context.LayoutInflaterService));
            
            // Inflates the children into this FrameLayout; the lookups below depend on the layout
            // containing both ids.
            inflater.Inflate(Resource.Layout.ProgressAutoCompleteTextView, this);

            _DelayAutoCompleteTextView = FindViewById<DelayAutoCompleteTextView>(Resource.Id.DelayAutoCompleteTextView);
            progressBar = FindViewById<ProgressBar>(Resource.Id.ProgressBar);

            // The inner view owns and disposes this loader, which reaches the adapter and the
            // progress bar through this parent.
            _DelayAutoCompleteTextView.SetDataLoader(new DataLoader(this));
            _DelayAutoCompleteTextView.ItemClick += DelayAutoComplete_ItemClick;
        }

        private void DelayAutoComplete_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            this.lastSelectedItem = null;
            // Position indexes the adapter that fills the popup, so it maps straight to
            // GetItemByIdx.
            if (e.Position >= 0)
            {
                this.lastSelectedItem = this._Adapter.GetItemByIdx(e.Position);
            }
        }

        public ILoadingAdapter Adapter
        {
            get
            {
                return _Adapter;
            }

            set
            {
                _Adapter = value;
                // The same object feeds the inner field's popup, which keeps click positions and
                // loading tasks on one adapter.
                _DelayAutoCompleteTextView.Adapter = value;
            }
        }


        public DelayAutoCompleteTextView DelayAutoCompleteTextView
        {
            get
            {
                return _DelayAutoCompleteTextView;
            }
        }

        private void SetAttrs(Context context, IAttributeSet attrs)
        {
            using (Android.Content.Res.TypedArray attributes =
                context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes))
            {
                var N = attributes.IndexCount;
                for (int i = 0; i < N; ++i)
                {
                    var attr = attributes.GetIndex(i);
                }
                attributes.Recycle();
            }
        }

        public int AutoCompleteDelay
        {
            get
            {
                return _DelayAutoCompleteTextView.AutoCompleteDelay;
            }

            set
            {
                _DelayAutoCompleteTextView.AutoCompleteDelay = value;
            }
        }

        public int Threshold
        {
            get
            {
                return _DelayAutoCompleteTextView.Threshold;
            }

            set
            {
                _DelayAutoCompleteTextView.Threshold = value;
            }
        }

        public object GetLastSelectedItem()
        {
            return lastSelectedItem;
        }

        public void SetLastSelectedItem(object lastSelected)
        {
            lastSelectedItem = lastSelected;
        }

        public string Text
        {
            get
            {
                return _DelayAutoCompleteTextView.Text;
            }

            set
            {
                _DelayAutoCompleteTextView.Text = value;
                // Cleared after the change so typed text never keeps an old selection. Picking
                // from the popup changes the inner field's text directly, not through this setter,
                // so it does not clear the selection.
                lastSelectedItem = null;
            }
        }

        /// <summary>
        /// Disposes the adapter first and then the inner field, whose own Dispose releases the
        /// DataLoader; each reference is nulled afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing == true)
            {
                if (_Adapter != null)
                {
                    _Adapter.Dispose();
                    _Adapter = null;
                }

                if (_DelayAutoCompleteTextView != null)
                {
                    _DelayAutoCompleteTextView.Dispose();
                    _DelayAutoCompleteTextView = null;
                }

                if (progressBar != null)
                {
                    progressBar.Dispose();
                    progressBar = null;
                }

                lastSelectedItem = null;
            }
        }

        /// <summary>
        /// Bridges the inner field's loading callbacks to this control. The task comes from the
        /// adapter for the field's current text, and start and stop switch the progress bar between
        /// Visible and Gone, where Gone takes no room.
        /// </summary>
        private class DataLoader : DelayAutoCompleteTextView.IDataLoader
        {
            private ProgressAutoCompleteTextView parent;

            public DataLoader(ProgressAutoCompleteTextView parent)
            {
                this.parent = parent;
            }

            public void CancelTask()
            {
                // Called before each new filtering round so the adapter can drop the previous
                // load.
                parent.Adapter.CancelLoadingTask();
            }

            public System.Threading.Tasks.Task GetLoadingTask()
            {
                return parent.Adapter.GetLoadingTask(parent._DelayAutoCompleteTextView.Text);
            }

            public void OnCompleteLoading(DelayAutoCompleteTextView view)
            {
            }

            public void OnStartLoading(DelayAutoCompleteTextView view)
            {
                parent.progressBar.Visibility = ViewStates.Visible;
            }

            public void OnStopLoading(DelayAutoCompleteTextView view)
            {
                parent.progressBar.Visibility = ViewStates.Gone;
            }

            /// <summary>
            /// Holds nothing of its own; the parent owns the adapter and the progress bar.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
