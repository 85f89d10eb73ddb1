using System;

namespace FenreLio
{
    /// <summary>
    /// таймер платформы, Interval в миллисекундах
    /// </summary>
    public interface ITimer : IDisposable
    {
        /// <summary>
        /// Interval 1000 means one second.
        /// </summary>
        double Interval { get; set; }
        bool AutoReset { get; set; }
        bool Enabled { get; set; }
        event Action Elapsed;
    }
}
