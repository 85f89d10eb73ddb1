/*
 * A large tappable tile with an image, a title and an optional description, built by inflating a
 * layout into this view. Init caches the child views and forwards clicks on the inner container
 * through the Click event, with this control as sender. The attribute constructors then apply XML
 * attributes through SetAttrs.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Runtime;
using Java.Lang;
using Android.Util;
using Android.Views.InputMethods;
using Android.OS;
using Android.Support.V7.Widget;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.LargeImageButton")]
    public class LargeImageButton : LinearLayout
    {
        TextView textView, descriptionView;
        AppCompatImageView imageView;
        LinearLayout container;

        /// <summary>
        /// Raised from the inner container's click, with this control as sender.
        /// </summary>
        public event EventHandler Click;

        public LargeImageButton(Context context) : base(context)
        {
            Init();
        }

        public LargeImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public LargeImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public LargeImageButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
            SetAttrs(context, attrs);
        }

        /// <summary>
        /// Used by the runtime to wrap an existing Java object. Init is not called here, so the
        /// child-view fields stay null.
        /// </summary>
        protected LargeImageButton(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Inflates the layout into this view, looks up its children by id and hooks the
        /// container's click.
        /// </summary>
        void Init()
        {
            LayoutInflater inflater = (LayoutInflater)Context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.largeimagebutton, this);
            textView = FindViewById<TextView>(Resource.Id.textView);
            descriptionView = FindViewById<TextView>(Resource.Id.idTextViewDescription);
            imageView = FindViewById<AppCompatImageView>(Resource.Id.idImageView);
            container = FindViewById<LinearLayout>(Resource.Id.idContLayout);
            container.Click += ContainerClick;
        }

        private void ContainerClick(object sender, EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        /// <summary>
        /// Applies only the attributes set in XML, in the order the typed array reports them.
        /// </summary>
        void SetAttrs(Context context, IAttributeSet attrs)
        {
            using (var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes, 0, 0))
            {
                var count = a.IndexCount;
                for (var i = 0; i < count; ++i)
                {
                    var attr = a.GetIndex(i);
                    switch (attr)
                    {
                        case Resource.Styleable.CustomAttributes_minLines:
                            // The current line limits are the fallbacks when the attribute holds
                            // no integer.
                            textView.SetMinLines(a.GetInteger(attr, textView.MinLines));
                            break;
                        case Resource.Styleable.CustomAttributes_maxLines:
                            textView.SetMaxLines(a.GetInteger(attr, textView.MaxLines));
                            break;
                        case Resource.Styleable.CustomAttributes_text:
                            textView.Text = a.GetString(attr);
                            break;
                        case Resource.Styleable.CustomAttributes_description:
                            // The description view is collapsed when the attribute gives empty
                            // text, so it takes no space, and shown otherwise.
                            descriptionView.Text = a.GetString(attr);
                            if (descriptionView.Text == "")
                                descriptionView.Visibility = ViewStates.Gone;
                            else
                                descriptionView.Visibility = ViewStates.Visible;
                            break;
                        case Resource.Styleable.CustomAttributes_imgSrc:
                            // Both image attributes take a drawable resource id and fall back to
                            // SelSettingsIco when none can be read.
                            int res = a.GetResourceId(attr, Resource.Drawable.SelSettingsIco);
                            imageView.SetImageResource(res);
                            break;
                        case Resource.Styleable.CustomAttributes_srcCompat:
                            int srcCompatRes = a.GetResourceId(attr, Resource.Drawable.SelSettingsIco);
                            imageView.SetImageResource(srcCompatRes);
                            break;
                        default:
                            break;
                    }
                }
                // Returns the typed array to the framework before the using block releases its
                // wrapper.
                a.Recycle();
            }
        }

        /// <summary>
        /// Disposes the child view wrappers, detaching the container's click handler before
        /// disposing it, and clears Click.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!(textView is null))
                {
                    textView.Dispose();
                    textView = null;
                }
                if (!(descriptionView is null))
                {
                    descriptionView.Dispose();
                    descriptionView = null;
                }
                if (!(imageView is null))
                {
                    imageView.Dispose();
                    imageView = null;
                }
                if (!(container is null))
                {
                    container.Click -= ContainerClick;
                    container.Dispose();
                    container = null;
                }
                Click = null;
            }
        }
    }
}
