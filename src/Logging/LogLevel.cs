namespace Talvavan.Logging
{
    /// <summary>
    /// Severity of a log or console message. The files use several spellings for one level:
    /// the upper-case, short and console names are aliases of the level they stand for.
    /// </summary>
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        INFO = Info,
        ConsoleInfo = Info,
        Warning = 2,
        Warn = Warning,
        WARN = Warning,
        WARNING = Warning,
        ConsoleWarning = Warning,
        Error = 3,
        ERROR = Error,
        Fatal = 4,
        Critical = 5
    }
}
