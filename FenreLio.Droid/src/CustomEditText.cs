/*
 * A text field that adds two keyboard behaviours on top of the design-library input field. The
 * Next action moves focus explicitly. The hardware Enter key inserts a line break at the cursor
 * unless DisableEnterAction is set. DisableEnterAction also changes the editor flags handed to the
 * keyboard when an input connection is created, so its value counts when that connection is made.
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
using Android.Support.Design.Widget;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.CustomEditText")]
    public class CustomEditText : TextInputEditText
    {
        public CustomEditText(Context context) : base(context) { }

        public CustomEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected CustomEditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnEditorAction([Android.Runtime.GeneratedEnum] ImeAction actionCode)
        {
            base.OnEditorAction(actionCode);
            // After the base handling, Next sends focus to the view named by NextFocusForwardId
            // when that id is 0 or more. Otherwise it goes to the next focusable view found by a
            // forward focus search. A null result leaves focus where it is.
            if (actionCode == ImeAction.Next)
            {
                if (NextFocusForwardId >= 0)
                    RootView.FindViewById(NextFocusForwardId)?.RequestFocus();
                else
                    FocusSearch(FocusSearchDirection.Forward)?.RequestFocus();
            }
        }

        bool _DisableEnterAction = false;
        public bool DisableEnterAction { get => _DisableEnterAction; set => _DisableEnterAction = value; }

        public override bool OnKeyDown([Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Enter is handled here only while DisableEnterAction is false. The newline goes in at
            // SelectionStart, the cursor moves one past it, and returning true stops the base
            // handling. Example: with the cursor at 4 in "abcdef" the text becomes "abcd\nef" with
            // the cursor at 5. A negative selection start falls through to the base handler.
            if (!DisableEnterAction && (keyCode == Keycode.Enter))
            {
                var position = SelectionStart;
                if (position >= 0)
                {
                    Text = Text.Insert(position, "\n");
                    SetSelection(position + 1);
                    return true;
                }
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            var connection = base.OnCreateInputConnection(outAttrs);
            // With DisableEnterAction on, the no-enter-action flag is cleared from the editor
            // options, so the keyboard may show the editor action in place of a plain Enter key.
            if (_DisableEnterAction)
                outAttrs.ImeOptions &= ~ImeFlags.NoEnterAction;
            outAttrs.Dispose();
            return connection;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
