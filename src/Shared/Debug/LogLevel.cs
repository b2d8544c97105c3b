namespace Shared.Debug
{
    /// <summary>
    /// Log levels from most to least verbose. The numeric values are exchanged with native code,
    /// so the order must not change.
    /// </summary>
    public enum LogLevel
    {
        Trace = 0,
        Dump = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Fatal = 6
    }
}
