/*
 * Appends formatted log lines to a file and echoes each one to the console, dropping levels below
 * MinLogLevel. Every write opens the file in append mode and closes it afterwards, rotating it
 * first once it is too large. The constructor immediately logs the file name through the same
 * path, so a bad path fails at construction.
 */
using System;
using System.IO;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Provider
{
    public class FileLogProvider : ILogProvider, IPlugin
    {
        private LogLevel _minLogLevel;
        private string _fileName;

        /// <summary>
        /// 4194304 bytes is 4 MiB. The size is checked before each write, so the file can exceed it
        /// by one entry before rotating.
        /// </summary>
        private const long _maxFileSize = 4194304;
        private const uint _maxFiles = 4;

        public FileLogProvider(string fileName)
        {
            _fileName = fileName;
            Write(PluginName, "Logfile: " + fileName, null, LogLevel.Trace);
        }

        public string PluginName
        {
            get { return "FileLogProvider"; }
        }

        public LogLevel MinLogLevel
        {
            get { return _minLogLevel; }
            set { _minLogLevel = value; }
        }

        void ILogProvider.Trace(string message, string memberName, string filePath, int lineNumber)
        {
            Write(Common.LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Trace);
        }

        void ILogProvider.Debug(string message, string memberName, string filePath, int lineNumber)
        {
            Write(Common.LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Debug);
        }

        void ILogProvider.Warning(string message, string memberName, string filePath, int lineNumber)
        {
            Write(Common.LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Warning);
        }

        void ILogProvider.Error(string message, string memberName, string filePath, int lineNumber)
        {
            Write(Common.LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Error);
        }

        void ILogProvider.Error(Exception exc)
        {
            Write(exc.Source ?? "<null>", exc.Message, Common.LogProxyFacade.GetStackTraceAndData(exc), LogLevel.Error);
        }

        public void Write(string caller, string message, string stack, LogLevel level)
        {
            if (level < _minLogLevel)
                return;

            // The timestamp is followed by the first letter of the level, upper-cased ("Error"
            // gives "E"). The caller keeps only its last 30 characters and is left-aligned in a
            // 30-wide column.
            string token = string.Format("{0:yyyyMMdd HH:mm:ss} [{1}] {2,-30} {3}", DateTime.Now, level.ToString().Substring(0, 1).ToUpper(), caller.Substring(Math.Max(0, caller.Length - 30)), message);

            lock (_fileName)
            {
                // The stream is released after every entry, so the file is not held open between
                // writes.
                using (FileStream stream = RotateAndGetStream(_fileName))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(token);
                    Console.WriteLine(token);

                    if (string.IsNullOrEmpty(stack) == false)
                    {
                        writer.WriteLine(stack);
                        Console.WriteLine(stack);
                    }
                }
            }
        }

        public string Filename
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        /// <summary>
        /// Rotation keeps up to four backups named file.ba1 to file.ba4, with ba1 the newest. For
        /// example: ba4 is deleted, then ba3 becomes ba4, ba2 becomes ba3, ba1 becomes ba2, and the
        /// current file becomes ba1.
        /// </summary>
        private static FileStream RotateAndGetStream(string fileName)
        {
            FileInfo info = new FileInfo(fileName);

            if (info.Exists && info.Length > _maxFileSize)
            {
                // Move the old files
                string oldToken = "{0}.ba{1}";

                // Guarantees at least one backup slot, even if the limit were zero.
                uint maxFiles = Math.Max(1, _maxFiles);
                string oldname = string.Format(oldToken, info.FullName, maxFiles);

                if (File.Exists(oldname))
                    File.Delete(oldname);

                // Runs for maxFiles 4, 3 and 2, shifting backups 3, 2 and 1 up by one. A backup
                // that does not exist yet is skipped by the catch.
                while (maxFiles > 1)
                {
                    try
                    {
                        oldname = string.Format(oldToken, info.FullName, maxFiles);
                        string lowername = string.Format(oldToken, info.FullName, maxFiles - 1);
                        File.Move(lowername, oldname);
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    maxFiles--;
                }

                oldname = string.Format(oldToken, info.FullName, maxFiles);
                // After the move, the append-mode stream below creates a new empty file under the
                // original name.
                File.Move(info.FullName, oldname);
            }

            return new FileStream(info.FullName, FileMode.Append, FileAccess.Write);
        }
    }
}
