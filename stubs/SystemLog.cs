// Stand-in for the host platform's system log: it writes each entry as one line to standard error.
using System;

namespace PowerMeasurement.SystemLog
{
    public enum LogPriority
    {
        Error
    }

    public enum LogCategory
    {
        RemoteConnectionError
    }

    /// <summary>
    /// Writes system log entries.
    /// </summary>
    public static class Logger
    {
        public static void Write(LogPriority priority, string target, LogCategory category, string message, Exception exception)
        {
            Console.Error.WriteLine("{0} {1} [{2}] {3} {4}", priority, target, category, message, exception?.Message);
        }
    }
}
