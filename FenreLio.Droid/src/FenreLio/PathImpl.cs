/*
 * Wraps an Android Path so the rendering layer can build shapes through IPath. The point overloads
 * forward to the coordinate versions, and GetNativePath exposes the result for drawing. Dispose
 * frees the native path and leaves the wrapper unusable.
 */
namespace FenreLio
{
    using FenreLio.Rendering;

    public class PathImpl : IPath, System.IDisposable
    {
        Android.Graphics.Path path;

        public PathImpl() : base()
        {
            path = new Android.Graphics.Path();
        }

        public Android.Graphics.Path GetNativePath()
        {
            return path;
        }

        public void LineTo(PointF p)
        {
            LineTo(p.X, p.Y);
        }

        public void LineTo(float x, float y)
        {
            path.LineTo(x, y);
        }

        public void MoveTo(PointF p)
        {
            MoveTo(p.X, p.Y);
        }

        public void MoveTo(float x, float y)
        {
            path.MoveTo(x, y);
        }

        public void Dispose()
        {
            if (path != null)
            {
                path.Dispose();
                path = null;
            }
        }

        /// <summary>
        /// Both shapes are added clockwise; the direction matters when overlapping contours are
        /// filled under a winding fill rule.
        /// </summary>
        public void AddCircle(float x, float y, float radius)
        {
            path.AddCircle(x, y, radius, Android.Graphics.Path.Direction.Cw);
        }
        
        public void AddRect(float left, float top, float right, float bottom)
        {
            path.AddRect(left, top, right, bottom, Android.Graphics.Path.Direction.Cw);
        }
    }
}
