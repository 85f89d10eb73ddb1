/*
 * Text input field built on FieldInputBase. This subclass supplies the FieldInput layout, the
 * ti_main EditText inside it and the Enter-key switch. Every public constructor runs Init, and
 * those given attributes then apply them through SetAttrs.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace FenreLio.Droid
{
    /// <summary>Поле ввода с иконкой, подсказкой, описанием и проверкой значения</summary>
    [Register("ru.calrerix.app.lk.FieldInput")]
    public class FieldInput : FieldInputBase
    {
        public FieldInput(Context context) : base(context)
        {
            Init();
        }

        public FieldInput(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public FieldInput(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
            SetAttrs(context, attrs);
        }

        public FieldInput(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
            SetAttrs(context, attrs);
        }

        /// <summary>
        /// Used when wrapping an existing Java object; Init and attribute handling do not run here.
        /// </summary>
        protected FieldInput(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override int GetResourceId()
        {
            return Resource.Layout.FieldInput;
        }

        protected override EditText GetMainTextView()
        {
            return FindViewById<EditText>(Resource.Id.ti_main);
        }

        /// <summary>
        /// The main text view must be a CustomEditText from the layout, otherwise the cast throws.
        /// </summary>
        protected override void SetDisableEnterAction(bool disable)
        {
            ((CustomEditText)this.TextView).DisableEnterAction = disable;
        }
    }
}
