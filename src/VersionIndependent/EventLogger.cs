using System.Diagnostics;

namespace VALNEVIK.Huxley.VersionIndependent.Utilities
{
    /// <summary>
    /// Writes entries to the event log.
    /// </summary>
    public static class EventLogger
    {
        /// <summary>
        /// Writes an error entry, creating the source in the given log when needed.
        /// </summary>
        public static void LogError(string source, string message, string logName)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, logName);
            }

            EventLog.WriteEntry(source, message, EventLogEntryType.Error);
        }
    }
}
