using System;
using System.IO;
using System.Runtime.CompilerServices;
using Talvavan.CommonUtils;

namespace Talvavan.Logging
{
    /// <summary>
    /// Writes console messages and the program's log file. ConsoleLog prints to the console;
    /// the Log* methods write to the file that Initialize opens and Stop closes.
    /// </summary>
    public static class Logger
    {
        private static readonly object syncRoot = new object();
        private static StreamWriter logWriter;
        private static string consoleLoggerName = string.Empty;

        /// <summary>
        /// Opens the log file of this run under the program's data folder.
        /// </summary>
        public static void Initialize(string processName)
        {
            lock (syncRoot)
            {
                try
                {
                    string logFolder = Path.Combine(Constants.PcatDataFolder(), "Logs");
                    Directory.CreateDirectory(logFolder);
                    string fileName = string.Format("{0}_{1:yyyyMMdd_HHmmss}_{2}.log", processName, DateTime.Now, System.Diagnostics.Process.GetCurrentProcess().Id);
                    logWriter = new StreamWriter(new FileStream(Path.Combine(logFolder, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                }
                catch (Exception)
                {
                    // Without a log file the program still runs; the Log* calls then write nothing.
                    logWriter = null;
                }
            }
            LogInfo(string.Format("**************** Starting Application Name - {0} ****************", processName));
        }

        /// <summary>
        /// Names the console logger; the name heads every log line written from the console.
        /// </summary>
        public static void InitializeConsoleLogger(string name)
        {
            consoleLoggerName = name ?? string.Empty;
        }

        /// <summary>
        /// Prints a message on the console in the colour of its level and writes it to the log.
        /// With decorate false the text is printed bare (help, tables, blank lines).
        /// </summary>
        public static void ConsoleLog(string message, LogLevel level = LogLevel.Info, Exception exception = null, bool decorate = true)
        {
            string text = message ?? string.Empty;
            if (exception != null) text += " " + exception.Message;
            lock (syncRoot)
            {
                ConsoleColor previous = Console.ForegroundColor;
                ConsoleColor color = ColorOf(level, previous);
                if (color != previous) Console.ForegroundColor = color;
                Console.WriteLine(decorate ? string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-8} : {2}", DateTime.Now, level.ToString().ToUpper(), text) : text);
                if (color != previous) Console.ForegroundColor = previous;
            }
            Write(level, "[" + consoleLoggerName + "] " + text);
        }

        public static void LogInfo(string message)
        {
            Write(LogLevel.Info, message);
        }

        public static void LogDebug(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Write(LogLevel.Debug, string.Format("{0} ({1}:{2} {3})", message, Path.GetFileName(filePath.Replace('\\', '/')), lineNumber, memberName));
        }

        public static void LogWarning(string message)
        {
            Write(LogLevel.Warn, message);
        }

        public static void LogError(string message)
        {
            Write(LogLevel.Error, message);
        }

        public static void LogException(Exception exception, string message = null)
        {
            Write(LogLevel.Error, (message == null ? string.Empty : message + " - ") + exception);
        }

        /// <summary>
        /// Closes the log file.
        /// </summary>
        public static void Stop()
        {
            lock (syncRoot)
            {
                if (logWriter != null)
                {
                    logWriter.Dispose();
                    logWriter = null;
                }
            }
        }

        private static ConsoleColor ColorOf(LogLevel level, ConsoleColor normal)
        {
            switch (level)
            {
                case LogLevel.Debug: return ConsoleColor.Gray;
                case LogLevel.Warn: return ConsoleColor.Yellow;
                case LogLevel.Error:
                case LogLevel.Fatal:
                case LogLevel.Critical: return ConsoleColor.Red;
            }
            return normal;
        }

        private static void Write(LogLevel level, string message)
        {
            lock (syncRoot)
            {
                if (logWriter == null) return;
                logWriter.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-8} {3}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, level, message));
            }
        }
    }
}
