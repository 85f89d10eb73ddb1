/*
 * Estimates velocity as the mean of up to maxPointsCount recent speeds. Each speed is the position
 * change over the time change between successive AddPoint calls, and speeds are stored in a ring
 * buffer.
 */
namespace FenreLio
{
internal class VelocityTracker
{
    float[] data;
    int currIdx = 0;
    int count = 0;
    double prevTime = 0;
    float prevPos;

	public VelocityTracker(int maxPointsCount = 4)
    {
        data = new float[maxPointsCount];
    }

    public void Reset()
    {
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = 0;
        }

        count = 0;
        prevTime = 0;
        prevPos = 0;
    }

    /// <summary>
    /// добавить точку (позиция двигателя)
    /// тут https://github.com/android/platform_frameworks_base/blob/master/core/java/android/widget/Scroller.java
    /// написано, что для скролла они используют расчёт по времени
    /// </summary>
    public void AddPoint(double time, float position)
    {
        // A prevTime of 0 means there is no earlier point, so the first call, or any call with
        // time 0, only records the sample.
        if (prevTime > 0)
        {
            double d = time - prevTime;
            const double dMin = 0.00001f;
            const double dZero = 0.000001f;

            if (d > dMin)
            {
                if (d< dZero) d =dZero;
                // Example: position 10 at time 1, then 14 at time 1.5, gives a speed of 8.
                float speed = (float)((position - prevPos) / d);

                data[currIdx++] = speed;
                if (count < data.Length)
                    count++;
                if (currIdx >= data.Length)
                {
                    currIdx = 0;
                }
            }
        }

        
        prevTime = time;
        prevPos = position;
        
    }

    public float CalcVelocity()
    {
        float sum = 0;
        foreach (var d in data)
        {
            sum += d;
        }

        // Divides by count, the number of stored speeds, and returns 0 when none are stored.
        return count == 0 ? 0 : sum / count;
    }
}
}
