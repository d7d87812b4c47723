using System;
using System.Collections.Generic;
using PowerMeasurement.SystemLog;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// Allows for limiting rotations in the system log.
    /// </summary>
    public static class AlarmSystemLog
    {
        #region Constants
        private const string SYSTEM_LOG_TARGET = "ENM Alarm Reader";
        #endregion

        #region Fields
        /// <summary>
        /// The set grows with each distinct message for the life of the process. Messages that
        /// embed varying exception text are each logged.
        /// </summary>
        private static readonly HashSet<string> LoggedMessages = new HashSet<string>();
        #endregion

        /// <summary>
        /// Writes an error entry to the PME service system log if this specific
        /// message has not been written previously.
        /// </summary>
        /// <param name="message">A message description for the error.</param>
        /// <param name="exception">The exception to write.</param>
        /// <returns>True if the message was written, false if it had been written before.</returns>
        public static bool Write(string message, Exception exception)
        {
            // only record a message the first time we see it to prevent flooding the log
            if (LoggedMessages.Add(message))
            {
#pragma warning disable S3236
                PowerMeasurement.SystemLog.Logger.Write(
                    LogPriority.Error,
                    SYSTEM_LOG_TARGET,
                    LogCategory.RemoteConnectionError,
                    message,
                    exception);
#pragma warning restore S3236

                // The return value lets AlarmReader raise an error event only on the first
                // occurrence of a message.
                return true;
            }

            return false;
        }
    }
}
