using System;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// An item shown in the scheduler from its start to its end.
    /// </summary>
    public interface ITimeItem
    {
        DateTime From { get; }

        DateTime Till { get; }
    }
}
