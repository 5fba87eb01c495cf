/*
 * Implements ILog with a CloseLog that does nothing and an empty constructor.
 */
using Zalrotor.LogicAnalyzer.Common;

internal class CSystemLog : ILog
{
    public virtual void CloseLog()
    {
    }

    public CSystemLog()
    {
    }
}
