/*
 * Writes log lines to a file and rotates it by size. Each string write method first finds the
 * method that called it on the stack, skipping the number of extra frames that LogProviderProxy
 * reports, and turns it into a "Type.Method" label; the exception overload uses the exception's
 * Source as the label. Write then drops messages below MinLogLevel, locks on the file name,
 * rotates the file if it is too large, and appends one formatted line, followed by the stack trace
 * if there is one. The size limit and the number of backups are static, so they apply to every
 * instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
    public class FileLogProvider : ILogProvider
    {
        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304 bytes. Rotation happens only when the existing file is
        /// strictly larger than this.
        /// </summary>
        public static long _maxFileSize = 1024 * 1024 * 4;
        /// <summary>
        /// Number of numbered backups kept. Rotation treats 0 as 1 through Math.Max.
        /// </summary>
        public static uint _maxFiles = 4;

        string _fileName;

        public FileLogProvider(string fileName)
        {
            _fileName = fileName;
        }

        public string PluginName { get { return "FileLogProvider"; } }

        /// <summary>
        /// Starts at the enum's zero value until it is set. Write compares each message against it.
        /// </summary>
        LogLevel _minLogLevel;
        public LogLevel MinLogLevel { get { return _minLogLevel; } set { _minLogLevel = value; } }

        public void WriteTrace(string message)
        {
            // GetCallingMethode skips its own frame, so frame 0 is this method and frame 1 is its
            // caller. A larger count from LogProviderProxy skips wrapper frames as well.
            MethodBase method = GetCallingMethode(LogProviderProxy.GetNumberOfIgnoreCallers());
            Write(GetCallingMethod(method), message, null, LogLevel.Trace, DateTime.Now);
        }

        public void WriteDebug(string message)
        {
            MethodBase method = GetCallingMethode(LogProviderProxy.GetNumberOfIgnoreCallers());
            Write(GetCallingMethod(method), message, null, LogLevel.Debug, DateTime.Now);
        }

        public void WriteWarning(string message)
        {
            MethodBase method = GetCallingMethode(LogProviderProxy.GetNumberOfIgnoreCallers());
            Write(GetCallingMethod(method), message, null, LogLevel.Warning, DateTime.Now);
        }

        public void WriteError(string message)
        {
            MethodBase method = GetCallingMethode(LogProviderProxy.GetNumberOfIgnoreCallers());
            Write(GetCallingMethod(method), message, null, LogLevel.Error, DateTime.Now);
        }

        public void WriteError(Exception exc)
        {
            // The stack trace passed here is written on its own line after the message line.
            Write(exc.Source, exc.Message, exc.StackTrace, LogLevel.Error, DateTime.Now);
        }

        public string Filename { get { return _fileName; } set { _fileName = value; } }

        /// <summary>
        /// Gets the calling methode from the current stack trace.
        /// </summary>
        /// <returns>The calling methode.</returns>
        private MethodBase GetCallingMethode(int numberOfCallersToIgnore = 1)
        {
            // Skipping 1 frame leaves out GetCallingMethode itself. The true argument asks for
            // file and line information.
            StackTrace currentStackTrace = new StackTrace(1, true);
            // The index counts upward from the method that called GetCallingMethode.
            StackFrame callingMethode = currentStackTrace.GetFrame(numberOfCallersToIgnore);
            return callingMethode.GetMethod();

        }

        /// <summary>
        /// Gets the calling methode name from the given method.
        /// </summary>
        /// <returns>The calling methode name.</returns>
        private string GetCallingMethod(MethodBase oMB)
        {
            // A null method gives an empty label, which Write pads to 30 spaces.
            if (oMB == null) return "";
            else return oMB.DeclaringType.FullName + "." + oMB.Name;
        }

        /// <summary>
        /// Example with _maxFiles = 4 and an oversized "app.log": app.log.ba4 is deleted, then ba3
        /// moves to ba4, ba2 to ba3 and ba1 to ba2, and finally app.log moves to app.log.ba1. The
        /// stream returned then starts a fresh app.log.
        /// </summary>
        private FileStream RotateAndGetStream(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            if (fileInfo.Exists && fileInfo.Length > _maxFileSize)
            {
                string rotateFileSchema = fileInfo.FullName + ".ba{0}";

                // Math.Max keeps at least one backup slot when _maxFiles is 0.
                uint maxCounter = Math.Max(1, _maxFiles);
                string destFile = String.Format(rotateFileSchema, maxCounter);
                //make sure that we find an unused file name
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                // The loop shifts from the highest index down, so every move goes to a name that
                // has just been freed. A missing lower backup only throws FileNotFoundException,
                // which is skipped.
                while (maxCounter > 1)
                {
                    try
                    {
                        destFile = String.Format(rotateFileSchema, maxCounter);
                        File.Move(String.Format(rotateFileSchema, maxCounter - 1), destFile);
                    }
                    catch (FileNotFoundException)
                    {
                        //ignore
                    }

                    maxCounter--;
                }
                // The loop ends with maxCounter at 1, so the live file always becomes ".ba1".
                destFile = String.Format(rotateFileSchema, maxCounter);
                File.Move(fileInfo.FullName, destFile);
            }

            // Append mode creates the file if it is missing and positions at its end.
            return new FileStream(fileInfo.FullName, FileMode.Append, FileAccess.Write);
        }

        private void Write(string caller, string message, string stack, LogLevel level, DateTime time)
        {
            // The filter uses the enum's numeric order: only levels at or above MinLogLevel are
            // written.
            if (level < _minLogLevel)
                return;

            // The lock is on the string object in _fileName, so it serializes writes only among
            // callers that share that same string reference.
            lock (_fileName)
            {
                // The file is opened anew for each message, so the size check runs on every write.
                // Disposing the writer flushes it and closes the file.
                using (var fileStream = RotateAndGetStream(_fileName))
                using (var sw = new StreamWriter(fileStream))
                {
                    // separate caller information at the end by "::" because of Log level display
                    var callerInfo = caller.PadRight(30);
                    // The caller is padded to at least 30 characters and then its last 30 are
                    // taken. Long names keep their tail, which is the method name, and short ones
                    // are padded on the right. The level appears as its uppercase first letter,
                    // for example Warning becomes "W".
                    sw.WriteLine(string.Format(
                          "{3:yyyyMMdd HH:mm:ss} [{2}] {0} - {1}",
                          callerInfo.Substring(callerInfo.Length - 30, 30), message, level.ToString().Substring(0, 1).ToUpper(), time));

                    // Only the exception overload passes a stack, so string messages produce a
                    // single line.
                    if (!string.IsNullOrEmpty(stack))
                        sw.WriteLine(stack);
                }
            }
        }
    }
}
