using System;
using System.Globalization;

namespace Shared.Debug
{
    /// <summary>
    /// Writes log lines to standard error, each with a timestamp and the level name. Lines below
    /// <see cref="Level"/> are dropped. The level is read once from the environment variable
    /// SECURITY_LOG_LEVEL (a LogLevel name, case-insensitive) and defaults to Info.
    /// </summary>
    public static class Log
    {
        private const string LevelVariable = "SECURITY_LOG_LEVEL";

        private static readonly object WriteLock = new object();

        public static LogLevel Level { get; } = ReadLevel();

        public static void Trace(string message)
        {
            Write(LogLevel.Trace, message);
        }

        public static void Dump(string message)
        {
            Write(LogLevel.Dump, message);
        }

        public static void Debug(string message)
        {
            Write(LogLevel.Debug, message);
        }

        public static void Info(string message)
        {
            Write(LogLevel.Info, message);
        }

        public static void Warn(string message)
        {
            Write(LogLevel.Warn, message);
        }

        public static void Error(string message)
        {
            Write(LogLevel.Error, message);
        }

        public static void Fatal(string message)
        {
            Write(LogLevel.Fatal, message);
        }

        private static void Write(LogLevel level, string message)
        {
            if (level < Level)
            {
                return;
            }

            var timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            var line = $"{timestamp} [{level}] {message}";
            // One lock keeps lines from different threads whole.
            lock (WriteLock)
            {
                try
                {
                    Console.Error.WriteLine(line);
                }
                catch (Exception)
                {
                    // Logging must never take the caller down (e.g. a closed stderr).
                }
            }
        }

        private static LogLevel ReadLevel()
        {
            var value = Environment.GetEnvironmentVariable(LevelVariable);
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Only names are accepted, numbers are not.
                foreach (LogLevel level in Enum.GetValues(typeof(LogLevel)))
                {
                    if (string.Equals(level.ToString(), value.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        return level;
                    }
                }
            }

            return LogLevel.Info;
        }
    }
}
