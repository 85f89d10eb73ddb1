/*
 * ILog declares platform logging. The static Log forwards only its two Error overloads and Warn to
 * the ILog obtained from Ioc.Curr on each call. The other ILog members need that instance
 * directly.
 */
using System;

namespace FenreLio
{
    /// <summary>
    /// журнал (реализация платформы)
    /// </summary>
    public interface ILog
    {
        void Error(string tag, string msg);
        void Error(string tag, string msg, Exception ex);
        void Error(string tag, Exception ex);
        void Warn(string tag, string msg);
        void Debug(string tag, string msg);
        void Info(string tag, string msg);
    }

    public static class Log
    {
        public static void Error(string tag, Exception ex)
        {
            Ioc.Curr.GetInstance<ILog>().Error(tag, ex);
        }

        public static void Error(string tag, string msg)
        {
            Ioc.Curr.GetInstance<ILog>().Error(tag, msg);
        }

        public static void Warn(string tag, string msg)
        {
            Ioc.Curr.GetInstance<ILog>().Warn(tag, msg);
        }
    }
}
