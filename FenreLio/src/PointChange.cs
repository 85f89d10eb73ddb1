/*
 * Chart point keyed by X. It starts with Value and OldValue at 0 and keeps the constructor's value
 * as TargetValue.
 */
namespace FenreLio
{
    internal class PointChange
    {
        public int X;
        public float Value;
        public float TargetValue;
        /// <summary>
        /// предыдущее значение, для производных
        /// </summary>
        public float OldValue;
        public PointChange(int x, float value)
        {
            this.X = x;
            this.TargetValue = value;
            this.OldValue = 0;
            this.Value = 0;
        }
    }
}
