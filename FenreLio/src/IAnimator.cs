using System;

namespace FenreLio
{
    /// <summary>
    /// анимация платформы
    /// </summary>
    public interface IAnimator : IDisposable
    {
        long Duration { get; set; }
        long StartDelay { get; set; }
        bool IsStarted { get; }
        event EventHandler AnimationEnd;
        void SetInterpolator(ITimeInterpolator value);
        void Start();
        void Cancel();
    }

    /// <summary>
    /// закон изменения анимации во времени: input и результат от 0 до 1
    /// </summary>
    public interface ITimeInterpolator : IDisposable
    {
        /// <summary>
        /// A linear interpolator returns its input unchanged, so 0.5 maps to 0.5.
        /// </summary>
        double GetInterpolation(double input);
    }
}
