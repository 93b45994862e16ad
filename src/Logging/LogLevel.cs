namespace Talvavan.Logging
{
    /// <summary>
    /// Severity of a log or console message.
    /// </summary>
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Fatal = 4,
        Critical = 5
    }
}
