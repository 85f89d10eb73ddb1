using System;

namespace FenreLio
{
    /// <summary>
    /// элемент списка, сгруппированного по месяцам
    /// </summary>
    public interface IDate
    {
        /// <summary>
        /// Items with an equal Month fall into the same group.
        /// </summary>
        DateTime Month { get; }
    }

    /// <summary>
    /// элемент с временем последнего изменения
    /// </summary>
    public interface IUpdatable
    {
        DateTime UpdateTime { get; }
    }
}
