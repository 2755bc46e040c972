/*
 * Declares a logging contract made of a severity enum and a plugin interface. Each per-level
 * method captures the caller's member name, file path and line number through compiler attributes,
 * while Write takes the caller, stack and level explicitly.
 */
using System;
using System.Runtime.CompilerServices;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Members are declared from least to most severe, so their numeric values rise with severity.
    /// </summary>
    public enum LogLevel { Trace, Debug, Warning, Error }

    public interface ILogProvider : IPlugin
    {
        LogLevel MinLogLevel { get; set; }
        // Trace
        void Trace(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0);
        // Debug
        void Debug(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0);
        // Warning
        void Warning(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0);
        // Error
        void Error(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0);
        void Error(Exception exc);
        // Logging
        void Write(string caller, string message, string stack, LogLevel level);
    }
}
