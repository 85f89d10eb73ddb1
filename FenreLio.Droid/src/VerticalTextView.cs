/*
 * Draws a TextView's text turned a quarter turn, reading top to bottom, or bottom to top when the
 * vertical gravity is Bottom. Measuring treats the text as horizontal with width and height
 * swapped. Drawing rotates the canvas before painting the text layout.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.VerticalTextView")]
    public class VerticalTextView : TextView
    {
        private bool topDown;

        public VerticalTextView(Context context) : base(context)
        {
            Init();
        }

        public VerticalTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public VerticalTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public VerticalTextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected VerticalTextView(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            GravityFlags gravity = Gravity;
            // Bottom gravity selects bottom-up reading and is stripped, leaving only the
            // horizontal part; any other gravity reads top-down.
            if (Android.Views.Gravity.IsVertical(gravity) && (gravity & GravityFlags.VerticalGravityMask) == GravityFlags.Bottom)
            {
                Gravity = gravity & GravityFlags.HorizontalGravityMask;
                topDown = false;
            }
            else
            {
                topDown = true;
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Swapped specs let the base class lay the text out horizontally across the available
            // height, and the measured size is then swapped back. Example: offered 100 wide by 400
            // tall, a 400x40 horizontal result becomes 40x400.
            base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
            SetMeasuredDimension(MeasuredHeight, MeasuredWidth);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The paint is prepared by hand because the base OnDraw, which would set the colour
            // and drawable state, is not called.
            TextPaint textPaint = Paint;
            textPaint.Color = new Color(CurrentTextColor);
            textPaint.DrawableState = this.GetDrawableState();

            canvas.Save();

            canvas.ClipRect(0, 0, Width, Height);

            if (topDown)
            {
                // Top-down moves the origin to the top-right corner and turns 90 degrees, so lines
                // run downward; bottom-up uses the bottom-left corner and 270 degrees, so lines
                // run upward.
                canvas.Translate(Width, 0);
                canvas.Rotate(90);
            }
            else
            {
                canvas.Translate(0, Height);
                canvas.Rotate(270);
            }

            // Padding is applied in the rotated frame, just before the text layout is drawn.
            canvas.Translate(CompoundPaddingLeft, CompoundPaddingTop);

            Layout.Draw(canvas);
            canvas.Restore();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
