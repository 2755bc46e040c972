using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;

using WorkScheduler.Base.Interface;

using AppConfigurationManager = System.Configuration.ConfigurationManager;

namespace WorkScheduler.Base.Common {
    /// <summary>
    /// Log にかかわる操作
    /// </summary>
    public static class LogProxyFacade {
        /// <summary>
        /// 呼出し場所情報の文字列を取得
        /// </summary>
        /// <param name="memberName">The member name.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string CreateCaller([CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
            => $"[{filePath}:{lineNumber}] {memberName}";

        /// <summary>Gets the entire string representing the specified exception.</summary>
        /// <param name="exc">The exception.</param>
        /// <returns>a string representing the stack trace details at the point at which the exception was raised</returns>
        public static string GetStackTraceAndData(Exception exc) {
            // Entries in Exception.Data are appended after the full ToString output, one "key =
            // value" per line.
            return exc.ToString() + (
                exc.Data == null || exc.Data.Count == 0
                ? string.Empty
                : Environment.NewLine + "  Data:" + Environment.NewLine
                    + string.Join(Environment.NewLine, exc.Data.OfType<DictionaryEntry>().Select(x => $"   {x.Key} = {x.Value}")));
        }
    } // class
} // namespace
