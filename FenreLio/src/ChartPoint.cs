/*
 * Pairs an integer index with a float value as one chart point.
 */
namespace FenreLio
{
    public struct ChartPoint
    {
        public int Idx;
        public float Value;

        public ChartPoint(int idx, float value)
        {
            this.Idx = idx;
            this.Value = value;
        }
    }
}
