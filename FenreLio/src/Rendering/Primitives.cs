/*
 * Defines small value types for drawing: a colour packed into one ARGB int, a size, a point that
 * can be shifted by a size, and an integer rectangle, plus the enum for fill, stroke or both.
 */
namespace FenreLio.Rendering
{
    /// <summary>
    /// цвет ARGB
    /// </summary>
    public struct Color
    {
        private readonly int argb;

        private Color(int argb)
        {
            this.argb = argb;
        }

        public static Color FromArgb(int argb)
        {
            return new Color(argb);
        }

        public static Color FromArgb(int a, int r, int g, int b)
        {
            // Each channel is masked to its low 8 bits before shifting, so out-of-range values
            // wrap instead of spilling into other channels. For example, r = 256 becomes 0, and
            // FromArgb(255, 0x12, 0x34, 0x56) packs to 0xFF123456, which is negative as an int
            // because alpha fills the sign bit.
            return new Color((a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF));
        }

        public static Color FromArgb(int r, int g, int b)
        {
            // Alpha is fixed at 255, so three-component colours are fully opaque.
            return FromArgb(255, r, g, b);
        }

        public int ToArgb()
        {
            return argb;
        }
    }

    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }
        public float Height { get; set; }
    }

    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }

        public static PointF operator +(PointF p, SizeF s)
        {
            return new PointF(p.X + s.Width, p.Y + s.Height);
        }
    }

    /// <summary>
    /// прямоугольник в целых координатах (границы текста)
    /// </summary>
    public struct RectR
    {
        public RectR(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        /// <summary>
        /// Width and Height are plain differences, so a rectangle with Right less than Left gives a
        /// negative width.
        /// </summary>
        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }

    /// <summary>
    /// способ рисования фигуры (Fill и Stroke - те же значения под именами реализации)
    /// </summary>
    public enum ERenderType { fill, stroke, FillAndStroke, Fill = fill, Stroke = stroke }
}
