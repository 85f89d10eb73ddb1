/*
 * Runs a callback once, after a view's first global layout pass, when its size is known. The
 * constructor registers with the view's tree observer. The first OnGlobalLayout unregisters before
 * raising OnLoadLayout, so later layout passes never call it. Dispose also unregisters and drops
 * subscribers.
 */
using System;
using Android.Views;

namespace FenreLio.Droid
{
    /// <summary>Ждёт первую разметку view (размеры известны), вызывает OnLoadLayout и отписывается</summary>
    public class OnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        View view;

        public event Action OnLoadLayout;

        public OnGlobalLayoutListener(View view)
        {
            this.view = view;
            this.view.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        public void OnGlobalLayout()
        {
            this.RemoveListener();
            this.OnLoadLayout?.Invoke();
        }

        void RemoveListener()
        {
            // After the first removal, view is null, so later calls from OnGlobalLayout or Dispose
            // do nothing.
            if (this.view != null)
            {
                this.view.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                this.view = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.RemoveListener();
                this.OnLoadLayout = null;
            }
            base.Dispose(disposing);
        }
    }
}
