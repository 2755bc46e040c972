/*
 * Formats the caller tag and the exception text that LogProxy and FileLogProvider attach to log
 * entries.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Common
{
    public static class LogProxyFacade
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string CreateCaller([CallerMemberName] string memberName = null,
                                          [CallerFilePath]   string filePath   = null,
                                          [CallerLineNumber] int    lineNumber = 0)
        {
            return string.Format("[{0}:{1}] {2}", filePath, lineNumber, memberName);
        }

        public static string GetStackTraceAndData(Exception exc)
        {
            // When the exception has Data entries, it appends a "  Data:" heading and one "   key
            // = value" line per entry. Otherwise it returns only exc.ToString().
            return exc.ToString() + (exc.Data == null || exc.Data.Count == 0 ? string.Empty : Environment.NewLine + "  Data:" + Environment.NewLine + string.Join(Environment.NewLine, exc.Data.OfType<DictionaryEntry>().Select((x) => string.Format("   {0} = {1}", x.Key, x.Value))));
        }
    }
}
