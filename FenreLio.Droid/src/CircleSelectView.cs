/*
 * Draws a half-transparent white overlay over the whole view, with a fully transparent circle cut
 * out of its centre, and exposes that circle's bounding square through GetCircleRect.
 * PreapareBitmap builds the overlay into an offscreen bitmap on attach and on every size change.
 * OnDraw only copies that bitmap onto the screen. The bitmap is freed on detach and on explicit
 * disposal.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using System;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.CircleSelectView")]
    public class CircleSelectView : View
    {
        /// <summary>
        /// The largest diameter that fits is divided by this value, so the hole spans about 83% of
        /// the limiting dimension.
        /// </summary>
        private const float circleKoef = 1.2f;
        private Bitmap bmp;        
        /// <summary>
        /// Allocated once and refilled in place by PreapareBitmap. GetCircleRect returns this same
        /// instance, so callers see later updates, and it stays all zeros until the first non-empty
        /// size.
        /// </summary>
        private Rect currentCircleRect = new Rect();

        public CircleSelectView(Context context) : base(context)
        {
            Init();
        }

        public CircleSelectView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public CircleSelectView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public CircleSelectView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected CircleSelectView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Width and Height are often still zero here; PreapareBitmap then returns early and
            // OnSizeChanged builds the bitmap later.
            PreapareBitmap(Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            DestroyBitmap();
        }

        private void DestroyBitmap()
        {
            if (bmp != null)
            {
                bmp.Dispose();
                bmp = null;
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            PreapareBitmap(w, h);
        }


        public Rect GetCircleRect()
        {
            return currentCircleRect;
        }

        private void PreapareBitmap(int width, int height)
        {
            // CreateBitmap rejects a zero dimension, so nothing is rebuilt and the previous bitmap
            // and rectangle are kept.
            if (width == 0 || height == 0)
                return;

            DestroyBitmap();

            // For 1080x1920, if Convert.DpToPx(60) returned 180, min(900, 1920) / 1.2 * 0.5 gives
            // a radius of 375.
            float radius = Math.Min(width - Convert.DpToPx(60), height) / circleKoef * 0.5f; //радиус круга
            float cx = width / 2f; //центр круга
            float cy = height / 2f; //центр круга

            using (Paint p = new Paint())
            {
                p.AntiAlias = true;
                // In Clear mode the circle erases the pixels it covers to full transparency
                // instead of painting over them.
                p.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.Clear)); //режим очистки композиции

                bmp = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888); //виртальный битмап
                using (Canvas c = new Canvas(bmp)) //прорисовка очерченного, совопупности слоев композиции
                {
                    c.DrawColor(new Color(255, 255, 255, 128)); //заливка всего холста
                    c.DrawCircle(cx, cy, radius, p); //переносим прорисованный фильтр(p) на битмап
                }
            }

            // Continuing the example, the centre is (540, 960), so the square spans 165..915
            // horizontally and 585..1335 vertically, truncated to whole pixels.
            currentCircleRect.Left = (int)(cx - radius);
            currentCircleRect.Right = (int)(cx + radius);
            currentCircleRect.Top = (int)(cy - radius);
            currentCircleRect.Bottom = (int)(cy + radius);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            if (bmp != null)
            {
                canvas.DrawBitmap(bmp, 0f, 0f, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                DestroyBitmap();
            }
        }
    }
}
