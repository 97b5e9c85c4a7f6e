using System;
using System.Diagnostics;

namespace PribeMex.Common.Helpers
{
    public static class EventErrorLogger
    {
        /// <summary>
        /// Writes the error, with its stack trace, to the machine's Application event log.
        /// </summary>
        public static void LogError(Exception exception)
        {
            EventLog.WriteEntry("Application", exception.ToString(), EventLogEntryType.Error);
        }
    }
}
