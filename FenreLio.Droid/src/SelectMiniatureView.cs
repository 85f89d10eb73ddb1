/*
 * Lets the user frame part of a photo inside a circular overlay and cut it out as a round bitmap.
 * An ImageView lies under a CircleSelectView. Pinch gestures scale the image between 1x and 4x and
 * drags pan it, and after each change ValidateTranslation limits the pan. The image's
 * TranslationX/Y and ScaleX/Y are the shared state: GetRealPhotoRect turns them into the photo's
 * on-screen rectangle, which both the limiting and GetMiniature read. Photos arrive as a bitmap or
 * as a Uri that is downsampled to the screen size, and Rotate swaps in a rotated copy.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;

namespace FenreLio.Droid
{
    [Register("ru.calrerix.app.lk.SelectMiniatureView")]
    public class SelectMiniatureView : FrameLayout
    {
        /// <summary>
        /// Shows the photo; its scale and translation carry the user's zoom and pan.
        /// </summary>
        private ImageView imageView;
        /// <summary>
        /// Overlay added second so it draws on top of the image; its circle rectangle defines the
        /// crop.
        /// </summary>
        private CircleSelectView circleSelectView;
        private ScaleGestureDetector scaleDetector;
        private GestureDetector gestureDetector;
        private const string LOG_TAG = "SelectMiniatureView";

        public SelectMiniatureView(Context context) : base(context)
        {
            Init();
        }

        public SelectMiniatureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public SelectMiniatureView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public SelectMiniatureView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected SelectMiniatureView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }
        
        private void Init()
        {
            imageView = new ImageView(Context);
            circleSelectView = new CircleSelectView(Context);
           
            AddView(imageView);
            AddView(circleSelectView);

            // Both detectors are fed every touch from OnTouchEvent.
            scaleDetector = new ScaleGestureDetector(Context, new ScaleListener(this));
            gestureDetector = new GestureDetector(Context, new GestureListener(this));
        }
        
        public void SetPhoto(Bitmap bmp)
        {
            imageView.SetImageBitmap(bmp);
        }

        public void SetPhoto(Android.Net.Uri uri)
        {
            SetImageWithResize(uri);
        }

        /// <summary>
        /// Unlike the Bitmap overload, this decodes the file itself with downsampling.
        /// </summary>
        private void SetImageWithResize(Android.Net.Uri uri)
        {
            try
            {
                // The screen size is the target the photo is reduced toward.
                Display display = this.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;
                Point screenSize = new Point();
                display.GetSize(screenSize);
                int screenWidth = screenSize.X;//Screen width
                int screenHeight = screenSize.Y;//Screen height

                // The Uri is turned into a file path because BitmapFactory.DecodeFile needs one.
                string path = FileUtils.GetRealPathFromURI(Context, uri);

                // Get the dimensions of the bitmap
                BitmapFactory.Options bmOptions = new BitmapFactory.Options();
                bmOptions.InJustDecodeBounds = true;
                // With InJustDecodeBounds set, only OutWidth and OutHeight are filled and no
                // pixels are allocated.
                BitmapFactory.DecodeFile(path, bmOptions);
                int photoWidth = bmOptions.OutWidth;
                int photoHeight = bmOptions.OutHeight;

                // Определите, во сколько раз нужно уменьшить изображение
                int scaleFactor = System.Math.Min(photoWidth / screenWidth, photoHeight / screenHeight);

                // Установить размер inSampleSize
                // Это значение должно быть кратно степени двойки,
                // поскольку декодер округляет наше значение
                // к следующей степени 2.
                bmOptions.InJustDecodeBounds = false;
                // Integer division makes the factor the smaller whole ratio. Example: a 4000x3000
                // photo on a 1080x1920 screen gives min(3, 1) = 1, so the photo is decoded at full
                // size. A 4320x7680 photo gives min(4, 4) = 4, a quarter-size bitmap.
                bmOptions.InSampleSize = scaleFactor;
                bmOptions.InPurgeable = true;

                // Декодируем файл изображения в Bitmap с заполненными данными
                // и помещаем его в представление
                Bitmap bitmap = BitmapFactory.DecodeFile(path, bmOptions);

                imageView.SetImageBitmap(bitmap);
            }
            catch (System.Exception ex)
            {
                // An exception anywhere above is logged and skips SetImageBitmap, so the current
                // image stays.
                Log.Error(LOG_TAG, ex);
            }
        }

        /// <summary>
        /// Builds a rotated, filtered copy of the shown bitmap, then resets pan and zoom because
        /// the old offsets applied to the unrotated image. Does nothing when the image view holds
        /// no bitmap drawable.
        /// </summary>
        public void Rotate(float angle)
        {
            using (Bitmap bitmap = (imageView.Drawable as Android.Graphics.Drawables.BitmapDrawable)?.Bitmap)
            {
                if (bitmap != null)
                {
                    using (Matrix matrix = new Matrix())
                    {
                        // PostRotate turns about the origin, and CreateBitmap sizes the result to
                        // the rotated bounds, so 90 degrees swaps width and height.
                        matrix.PostRotate(angle);
                        using (Bitmap rotated = Bitmap.CreateBitmap(bitmap,
                                                    0,
                                                    0,
                                                    bitmap.Width,
                                                    bitmap.Height,
                                                    matrix,
                                                    true))
                        {
                            SetPhoto(rotated);
                            imageView.TranslationX = 0;
                            imageView.TranslationY = 0;
                            imageView.ScaleX = 1;
                            imageView.ScaleY = 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the circle's screen rectangle into the bitmap's pixel space through the photo's
        /// on-screen rectangle. It then crops that region and masks it to a circle on a transparent
        /// square. The returned bitmap belongs to the caller.
        /// </summary>
        public Bitmap GetMiniature()
        {
            using (Rect imageRect = GetRealPhotoRect())
            {
                using (Rect circleRect = circleSelectView.GetCircleRect())
                {
                    using (Bitmap bitmap = ((Android.Graphics.Drawables.BitmapDrawable)imageView.Drawable).Bitmap)
                    {
                        // Edges are expressed as fractions of the displayed photo size. Example:
                        // the photo spans 0 to 1000 on screen, the circle 200 to 800, and the
                        // bitmap is 2000 wide. point1X = 0.2 gives a start of 400; point2X = (800
                        // - 1000) / 1000 = -0.2 gives an end of 2000 - 400 = 1600.
                        float point1X = (float)(circleRect.Left - imageRect.Left) / imageRect.Width();
                        int croppedStartX = (int)(bitmap.Width * point1X);
                        float point2X = (float)(circleRect.Right - imageRect.Right) / imageRect.Width();
                        int croppedTmpEndX = (int)(bitmap.Width + bitmap.Width * point2X);

                        float point1Y = (float)(circleRect.Top - imageRect.Top) / imageRect.Height();
                        int croppedStartY = (int)(bitmap.Height * point1Y);
                        float point2Y = (float)(circleRect.Bottom - imageRect.Bottom) / imageRect.Height();
                        int croppedTmpEndY = (int)(bitmap.Height + bitmap.Height * point2Y);

                        // Abs keeps the size positive; in the example above the width is 1600 -
                        // 400 = 1200.
                        int croppedWidth = System.Math.Abs(croppedTmpEndX - croppedStartX);
                        int croppedHeight = System.Math.Abs(croppedTmpEndY - croppedStartY);

                        // Clamping keeps the crop inside the bitmap when the circle reaches past
                        // the photo, as it can when the photo is smaller than the circle and the
                        // pan is held at zero.
                        if (croppedStartX < 0)
                            croppedStartX = 0;
                        if (croppedStartY < 0)
                            croppedStartY = 0;

                        if (croppedStartX + croppedWidth > bitmap.Width)
                            croppedWidth = bitmap.Width - croppedStartX;
                        if (croppedStartY + croppedHeight > bitmap.Height)
                            croppedHeight = bitmap.Height - croppedStartY;

                        using (Bitmap bitmapCropped = Bitmap.CreateBitmap(bitmap, croppedStartX, croppedStartY, croppedWidth, croppedHeight))
                        {
                            // The square's side is the crop width, and the circle is inscribed in
                            // it.
                            int squareLength = croppedWidth;
                            Bitmap scaledBitmap = Bitmap.CreateBitmap(squareLength,
                                squareLength, Bitmap.Config.Argb8888);
                            Canvas canvas = new Canvas(scaledBitmap);
                            Paint paint = new Paint();
                            Rect rect = new Rect(0, 0, squareLength, squareLength);
                            paint.AntiAlias = true;
                            paint.FilterBitmap = true;
                            paint.Dither = true;
                            // Clears to fully transparent so everything outside the circle stays
                            // transparent.
                            canvas.DrawARGB(0, 0, 0, 0);
                            // The circle acts only as a mask. With SrcIn below, the cropped pixels
                            // are kept where the circle was drawn, weighted by its alpha, and the
                            // circle's own colour does not show.
                            paint.Color = Resources.GetColor(2131427403);
                            canvas.DrawCircle(squareLength * 0.5f + 0.7f, squareLength * 0.5f + 0.7f,
                                squareLength * 0.5f + 0.1f, paint);
                            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
                            // The same rect is used for source and destination, so the cropped
                            // pixels are copied unscaled from its top-left corner.
                            canvas.DrawBitmap(bitmapCropped, rect, rect, paint);

                            rect.Dispose();
                            paint.Dispose();
                            canvas.Dispose();
                            bitmapCropped.Dispose();
                            // The intermediate objects are released here; scaledBitmap is not,
                            // since it is returned.
                            return scaledBitmap;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scratch array for the 3x3 image matrix, overwritten on every GetRealPhotoRect call.
        /// </summary>
        private float[] values = new float[9];

        /// <summary>
        /// Computes where the photo is drawn inside this view. Entries 0 and 4 of the image matrix
        /// are its x and y scale, ScaleX/Y multiply them, and the rectangle is centred on this
        /// view's centre plus the translation. Example: view 1000x1000, drawable 500x400, matrix
        /// scale 2, ScaleX 1.5 and no translation. This gives a 1500x1200 rectangle from (-250,
        /// -100) to (1250, 1100).
        /// </summary>
        private Rect GetRealPhotoRect()
        {
            // With no drawable both sizes are 0, and the rectangle collapses to a point at the
            // centre plus the translation.
            int imageWidth = imageView.Drawable?.IntrinsicWidth ?? 0;
            int imageHeight = imageView.Drawable?.IntrinsicHeight ?? 0;

            imageView.ImageMatrix.GetValues(values);
            
            int realPhotoWidth = (int)(values[0] * imageWidth * imageView.ScaleX);
            int realPhotoHeight = (int)(values[4] * imageHeight * imageView.ScaleY);

            int imageBoundLeft = (int)(imageView.TranslationX - realPhotoWidth * 0.5f + Width * 0.5f);
            int imageBoundTop = (int)(imageView.TranslationY - realPhotoHeight * 0.5f + Height * 0.5f);

            return new Rect(imageBoundLeft, imageBoundTop, imageBoundLeft + realPhotoWidth, imageBoundTop + realPhotoHeight);
        }
        
        /// <summary>
        /// On each axis where the photo is at least as large as the circle, the shift may be at
        /// most half the size difference either way; where the photo is smaller, the shift is reset
        /// to zero. Example: a photo 1500 wide and a circle 600 wide give a limit of 450, so a
        /// TranslationX of 600 becomes 450.
        /// </summary>
        private void ValidateTranslation()
        {
            Rect imageRect = GetRealPhotoRect();
            Rect circleRect = circleSelectView.GetCircleRect();

            if (imageRect.Width() < circleRect.Width())
            {
                imageView.TranslationX = 0;
            }
            else
            {
                int maxShift = (imageRect.Width() - circleRect.Width()) / 2;
                if (imageView.TranslationX > maxShift)
                {
                    imageView.TranslationX = maxShift;
                }
                else if (imageView.TranslationX < -maxShift)
                {
                    imageView.TranslationX = -maxShift;
                }
            }

            if (imageRect.Height() < circleRect.Height())
            {
                imageView.TranslationY = 0;
            }
            else
            {
                int maxShift = (imageRect.Height() - circleRect.Height()) / 2;
                if (imageView.TranslationY > maxShift)
                {
                    imageView.TranslationY = maxShift;
                }
                else if (imageView.TranslationY < -maxShift)
                {
                    imageView.TranslationY = -maxShift;
                }
            }    
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
        }

        /// <summary>
        /// Both detectors see every event, and returning true claims the whole gesture so the later
        /// move events keep arriving.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            base.OnTouchEvent(e);

            scaleDetector.OnTouchEvent(e);
            gestureDetector.OnTouchEvent(e);
            
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing == true)
            {
                if (imageView != null)
                {
                    imageView.Dispose();
                    imageView = null;
                }

                if (circleSelectView != null)
                {
                    circleSelectView.Dispose();
                    circleSelectView = null;
                }

                if (scaleDetector != null)
                {
                    scaleDetector.Dispose();
                    scaleDetector = null;
                }

                if (gestureDetector != null)
                {
                    gestureDetector.Dispose();
                    gestureDetector = null;
                }
            }
        }

        /// <summary>
        /// Multiplies the current zoom by the gesture's step factor, clamps it to 1 to 4 and
        /// applies it to both axes. The pan is then limited again because its bounds depend on the
        /// zoom. Example: a zoom of 3.5 with a step of 1.2 would give 4.2 and is held at 4.
        /// </summary>
        private class ScaleListener : Java.Lang.Object, ScaleGestureDetector.IOnScaleGestureListener
        {
            private SelectMiniatureView parent;
            public ScaleListener(SelectMiniatureView parent)
            {
                this.parent = parent;
            }

            public bool OnScale(ScaleGestureDetector detector)
            {
                float factor = this.parent.imageView.ScaleX * detector.ScaleFactor;

                if (factor < 1)
                {
                    factor = 1;
                }

                if (factor > 4)
                {
                    factor = 4;
                }

                this.parent.imageView.ScaleX = factor;
                this.parent.imageView.ScaleY = factor;

                this.parent.ValidateTranslation();

                return true;
            }

            /// <summary>
            /// Returning true lets the detector go on to report OnScale.
            /// </summary>
            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                return true;
            }

            public void OnScaleEnd(ScaleGestureDetector detector)
            {
            }
        }

        private class GestureListener : Java.Lang.Object, GestureDetector.IOnGestureListener
        {
            private SelectMiniatureView parent;
            public GestureListener(SelectMiniatureView parent)
            {
                this.parent = parent;
            }

            public bool OnDown(MotionEvent e)
            {
                return false;
            }

            public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }

            public void OnLongPress(MotionEvent e)
            {
            }

            /// <summary>
            /// distanceX/Y are the previous position minus the current one, so subtracting moves
            /// the image with the finger; ValidateTranslation then pulls it back inside its limits.
            /// </summary>
            public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                this.parent.imageView.TranslationX = this.parent.imageView.TranslationX - distanceX;
                this.parent.imageView.TranslationY = this.parent.imageView.TranslationY - distanceY;

                this.parent.ValidateTranslation();

                return true;
            }

            public void OnShowPress(MotionEvent e)
            {
            }

            public bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }
        }
    }
}
