/*
 * Implements IRenderer on top of an Android Canvas, which must be assigned before any drawing
 * call. SetPaint stores the native form of the caller's paint, and path, text, circle and line
 * drawing use it. Clear and gradient rectangles use the private fillPaint, so they never alter the
 * caller's paint. Begin/End and SaveState/RestoreState both map to Canvas save and restore and
 * must be paired.
 */
namespace FenreLio
{
    using FenreLio.Rendering;

    /// <summary>Отрисовка графиков (ChartBase) на Canvas текущего кадра</summary>
    public class RendererImpl : IRenderer
    {
        /// <summary>
        /// Native paint from the last SetPaint call; it belongs to the caller's PaintImpl, so
        /// Dispose leaves it alone.
        /// </summary>
        Android.Graphics.Paint paint;
        PaintImpl fillPaint = new PaintImpl();

        /// <summary>Canvas кадра: задаёт view в OnDraw перед отрисовкой графика</summary>
        public Android.Graphics.Canvas Canvas { get; set; }

        public IPaint CreatePaint()
        {
            return new PaintImpl();
        }

        public IPath CreatePath()
        {
            return new PathImpl();
        }

        public void Begin()
        {
            Canvas.Save();
        }

        public void End()
        {
            Canvas.Restore();
        }

        public void SetPaint(IPaint paint)
        {
            // Only PaintImpl objects, as returned by CreatePaint, can be passed; any other IPaint
            // fails the cast.
            this.paint = ((PaintImpl)paint).GetNativePaint();
        }

        public void Clear(Color color, int width, int height)
        {
            // Removes any effect left on fillPaint so the fill is a plain color.
            fillPaint.SetEffect(null);
            fillPaint.Color = color;
            Canvas.DrawRect(0, 0, width, height, fillPaint.GetNativePaint());
        }

        public void SaveState()
        {
            Canvas.Save();
        }

        public void RestoreState()
        {
            Canvas.Restore();
        }

        public void ClipRect(float left, float top, float right, float bottom)
        {
            Canvas.ClipRect(left, top, right, bottom);
        }

        public void DrawGradientRect(float x, float y, float width, float height, PointF start, PointF end, Color startColor, Color endColor)
        {
            using (var effect = new GradientEffect())
            {
                effect.Init(start.X, start.Y, end.X, end.Y, startColor, endColor);
                // Opaque white so the gradient's colors are drawn at full alpha.
                fillPaint.Color = Color.FromArgb(255, 255, 255);
                fillPaint.SetEffect(effect);
                Canvas.DrawRect(x, y, x + width, y + height, fillPaint.GetNativePaint());
                // The effect is detached before the using block disposes it.
                fillPaint.SetEffect(null);
            }
        }

        public void DrawPath(IPath path)
        {
            Canvas.DrawPath(((PathImpl)path).GetNativePath(), paint);
        }

        public void DrawText(string text, float x, float y)
        {
            Canvas.DrawText(text, x, y, paint);
        }

        public void DrawCircle(float cx, float cy, float radius)
        {
            Canvas.DrawCircle(cx, cy, radius, paint);
        }

        public void DrawLine(float x0, float y0, float x1, float y1)
        {
            Canvas.DrawLine(x0, y0, x1, y1, paint);
        }

        public void Dispose()
        {
            if (fillPaint != null)
            {
                fillPaint.Dispose();
                fillPaint = null;
            }
        }
    }
}
