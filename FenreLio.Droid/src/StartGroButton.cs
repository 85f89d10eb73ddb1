/*
 * Compound button built as a LinearLayout. It inflates the layout returned by GetLayout, looks up
 * three text views, an image and a clickable container, and re-raises the container's clicks
 * through its own Click event. Custom XML attributes fill the texts, the icon and the line limits
 * of the first text. Subclasses can supply another layout or change setup through the virtual
 * GetLayout, Init, SetAttrs and SetImageResource. Any layout they supply must contain the same
 * ids.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.StartGroButton")]
    public class StartGroButton : LinearLayout
    {
        private TextView textView;
        private TextView textViewAdd;
        private TextView textViewDescr;
        /// <summary>
        /// Protected so subclasses can work with the icon directly.
        /// </summary>
        protected AppCompatImageView imageView;
        private LinearLayout container;
        private const string LOG_TAG = "StartGroButton";

        public StartGroButton(Context context) : base(context)
        {
            Init();
        }

        public StartGroButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public StartGroButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public StartGroButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
            SetAttrs(context, attrs);
        }

        protected StartGroButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        
        /// <summary>
        /// Called from Init during construction, so an override runs before the subclass
        /// constructor body.
        /// </summary>
        protected virtual int GetLayout()
        {
            return Resource.Layout.StartGroButton;
        }

        protected virtual void Init()
        {
            LayoutInflater inflater = (LayoutInflater)(Context.GetSystemService(Context.LayoutInflaterService));
            try
            {
                // An inflation failure is logged, and construction goes on with the lookups below.
                inflater.Inflate(GetLayout(), this);
            }
            catch (System.Exception ex)
            {
                Log.Error(LOG_TAG, ex);
            }

            textView = FindViewById<TextView>(Resource.Id.TextView1);
            textViewAdd = FindViewById<TextView>(Resource.Id.TextView2);
            textViewDescr = FindViewById<TextView>(Resource.Id.TextView3);
            imageView = FindViewById<AppCompatImageView>(Resource.Id.imageView);
            container = FindViewById<LinearLayout>(Resource.Id.Container);
            // Clicks on the inner container are what subscribers of Click receive.
            container.Click += ContainerClick;
        }

        private void ContainerClick(object sender, System.EventArgs e)
        {
            // The sender becomes this control rather than the inner container, so handlers can
            // compare it with the button they subscribed to.
            this.Click?.Invoke(this, e);
        }

        /// <summary>
        /// Declared here with the same name as the inherited view event; only code that subscribes
        /// through this type's Click receives the container clicks.
        /// </summary>
        public event System.EventHandler Click;

        /// <summary>
        /// Walks IndexCount and GetIndex, which cover only attributes set in XML, so unset
        /// attributes leave the inflated layout's values untouched.
        /// </summary>
        protected virtual void SetAttrs(Context context, IAttributeSet attrs)
        {
            using (Android.Content.Res.TypedArray attributes =
                context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes))
            {
                var N = attributes.IndexCount;
                for (int i = 0; i < N; ++i)
                {
                    var attr = attributes.GetIndex(i);
                    switch (attr)
                    {
                        case Resource.Styleable.CustomAttributes_text_first:
                            textView.Text = attributes.GetString(attr);
                            break;
                        case Resource.Styleable.CustomAttributes_text_second:
                            textViewAdd.Text = attributes.GetString(attr);
                            // The second line takes space only when it has text; an empty string
                            // collapses it with Gone.
                            if (textViewAdd.Text != "")
                            {
                                textViewAdd.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                textViewAdd.Visibility = ViewStates.Gone;
                            }
                            break;
                        case Resource.Styleable.CustomAttributes_text_descr:
                            textViewDescr.Text = attributes.GetString(attr);
                            break;
                        // drawableStart and drawableLeft both set the same icon, each with the
                        // same fallback resource when the attribute holds no resource id.
                        case Resource.Styleable.CustomAttributes_drawableStart:

                            int resource = attributes.GetResourceId(attr, 2130837637);

                            imageView.SetImageResource(resource);
                            break;
                        case Resource.Styleable.CustomAttributes_drawableLeft:

                            resource = attributes.GetResourceId(attr, 2130837637);

                            imageView.SetImageResource(resource);
                            break;
                        case Resource.Styleable.CustomAttributes_maxLines:
                            // The current limit is passed as the default, so it stays when the
                            // attribute yields no value.
                            textView.SetMaxLines(attributes.GetInteger(attr, textView.MaxLines));
                            break;
                        case Resource.Styleable.CustomAttributes_minLines:
                            textView.SetMinLines(attributes.GetInteger(attr, textView.MinLines));
                            break;
                    }

                }
                // Recycle hands the TypedArray back, and the using block then disposes its managed
                // wrapper.
                attributes.Recycle();
            }
        }

        public void SetBitmap(Bitmap bmp)
        {
            imageView.SetImageBitmap(bmp);
        }

        /// <summary>
        /// Virtual so subclasses can redirect icon changes; SetBitmap above sets the same view
        /// directly.
        /// </summary>
        public virtual void SetImageResource(int resource)
        {
            imageView.SetImageResource(resource);
        }

        /// <summary>
        /// Removes the container handler before disposing the container, so it no longer refers
        /// back to this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing == true)
            {
                if (textView != null)
                {
                    textView.Dispose();
                    textView = null;
                }

                if (textViewAdd != null)
                {
                    textViewAdd.Dispose();
                    textViewAdd = null;
                }

                if (textViewDescr != null)
                {
                    textViewDescr.Dispose();
                    textViewDescr = null;
                }

                if (imageView != null)
                {
                    imageView.Dispose();
                    imageView = null;
                }

                if (container != null)
                {
                    container.Click -= ContainerClick;
                    container.Dispose();
                    container = null;
                }                
            }
        }
    }
}
