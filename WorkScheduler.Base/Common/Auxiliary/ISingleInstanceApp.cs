/*
 * Declares one method that receives a list of argument strings and returns a bool.
 */
using System.Collections.Generic;

namespace WorkScheduler.Base.Common.Auxiliary
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
