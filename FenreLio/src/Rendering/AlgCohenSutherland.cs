/*
 * Clips a line segment to an axis-aligned rectangle with the Cohen–Sutherland method. Each end
 * gets a 4-bit region code. The loop accepts the segment when both codes are zero and rejects it
 * when they share an outside bit. Otherwise it moves one outside end onto the rectangle edge it
 * crosses and recomputes that end's code.
 */
namespace FenreLio.Rendering
{
    /// <summary>
    /// отсечение отрезка прямоугольником (алгоритм Коэна - Сазерленда)
    /// </summary>
    internal static class AlgCohenSutherland
    {
        public struct Rect
        {
            public Rect(float xMin, float yMin, float xMax, float yMax)
            {
                this.xMin = xMin;
                this.yMin = yMin;
                this.xMax = xMax;
                this.yMax = yMax;
            }

            public float xMin;
            public float yMin;
            public float xMax;
            public float yMax;
        }

        const int INSIDE = 0;
        const int LEFT = 1;
        const int RIGHT = 2;
        const int BOTTOM = 4;
        const int TOP = 8;

        /// <summary>
        /// Both axes can contribute a bit: with rectangle (0,0)-(10,10), the point (-5,20) gets
        /// LEFT|TOP = 9.
        /// </summary>
        private static int ComputeCode(Rect r, float x, float y)
        {
            int code = INSIDE;
            if (x < r.xMin)
                code |= LEFT;
            else if (x > r.xMax)
                code |= RIGHT;
            if (y < r.yMin)
                code |= BOTTOM;
            else if (y > r.yMax)
                code |= TOP;
            return code;
        }

        /// <summary>
        /// true, если часть отрезка p0-p1 видна; её концы пишутся в result[0], result[1]
        /// </summary>
        public static bool CohenSutherlandLineClip(Rect r, PointF p0, PointF p1, PointF[] result)
        {
            float x0 = p0.X, y0 = p0.Y, x1 = p1.X, y1 = p1.Y;
            int code0 = ComputeCode(r, x0, y0);
            int code1 = ComputeCode(r, x1, y1);

            while (true)
            {
                if ((code0 | code1) == 0)
                {
                    // result needs at least two slots and is written only when some part is
                    // visible.
                    result[0] = new PointF(x0, y0);
                    result[1] = new PointF(x1, y1);
                    return true;
                }
                // A shared bit means both ends lie beyond the same edge: codes 9 and 8 share TOP,
                // so nothing is visible.
                if ((code0 & code1) != 0)
                    return false;

                // The first end is moved first when both lie outside.
                int codeOut = code0 != 0 ? code0 : code1;
                float x, y;
                if ((codeOut & TOP) != 0)
                {
                    // This branch runs only when one end has TOP and the other does not, so y1 ≠
                    // y0. Example: (0,5)-(10,15) in (0,0)-(10,10) gives x = 0 + 10·5/10 = 5, point
                    // (5,10).
                    x = x0 + (x1 - x0) * (r.yMax - y0) / (y1 - y0);
                    y = r.yMax;
                }
                else if ((codeOut & BOTTOM) != 0)
                {
                    x = x0 + (x1 - x0) * (r.yMin - y0) / (y1 - y0);
                    y = r.yMin;
                }
                else if ((codeOut & RIGHT) != 0)
                {
                    y = y0 + (y1 - y0) * (r.xMax - x0) / (x1 - x0);
                    x = r.xMax;
                }
                else
                {
                    y = y0 + (y1 - y0) * (r.xMin - x0) / (x1 - x0);
                    x = r.xMin;
                }

                // The moved end gets a fresh code, since landing on one edge can still leave it
                // outside another.
                if (codeOut == code0)
                {
                    x0 = x;
                    y0 = y;
                    code0 = ComputeCode(r, x0, y0);
                }
                else
                {
                    x1 = x;
                    y1 = y;
                    code1 = ComputeCode(r, x1, y1);
                }
            }
        }
    }
}
