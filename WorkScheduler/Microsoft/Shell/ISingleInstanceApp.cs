/*
 * Declares one method that takes a list of strings and returns a bool.
 */
using System.Collections.Generic;

namespace Microsoft.Shell
{
  public interface ISingleInstanceApp
  {
    bool SignalExternalCommandLineArgs(IList<string> args);
  }
}
