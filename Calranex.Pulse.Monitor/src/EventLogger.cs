/*
 * Writes warnings, errors and fatal messages to the Windows Application event log under a named
 * source, and drops debug and info messages. The constructor registers the source on first use;
 * each write then goes straight to the event log, with fatal messages recorded as errors.
 */
using System;
using System.Diagnostics;

namespace Calranex.Pulse
{
    public class EventLogger : ILogger
    {
        EventLog eventLog;

        public EventLogger(string eventSourceName)
        {
            if (eventSourceName == null)
                throw new ArgumentNullException("eventSourceName");
            // An empty name is rejected like a null one.
            if (eventSourceName == "")
                throw new ArgumentNullException("eventSourceName");

            // Registering a source normally needs administrative rights, so the first run for a
            // new name may fail here when run without them.
            if (!EventLog.SourceExists(eventSourceName))
            {
                EventSourceCreationData data = new EventSourceCreationData(eventSourceName, "Application");
                EventLog.CreateEventSource(data);
            }

            eventLog = new EventLog("Application");
            eventLog.Source = eventSourceName;
        }

        #region ILogger Members

        public LogLevel Level
        {
            get
            {
                // The level is fixed at Warning and the setter ignores its value, matching the
                // methods that actually write.
                return LogLevel.Warning;
            }
            set
            {
            }
        }

        public void LogDebug(string message)
        {
        }

        public void LogDebug(string format, params object[] args)
        {
        }

        public void LogInfo(string message)
        {
        }

        public void LogInfo(string format, params object[] args)
        {
        }

        public void LogWarning(string message)
        {
            eventLog.WriteEntry(message, EventLogEntryType.Warning);
        }

        public void LogWarning(string format, params object[] args)
        {
            eventLog.WriteEntry(string.Format(format, args), EventLogEntryType.Warning);
        }

        public void LogWarning(string message, Exception exception)
        {
            // Only the exception's Message goes into the entry, in the form "message: exception
            // message"; the stack trace and inner exceptions are not written.
            eventLog.WriteEntry(string.Format("{0}: {1}", message, exception.Message), EventLogEntryType.Warning);
        }

        public void LogError(string message)
        {
            eventLog.WriteEntry(message, EventLogEntryType.Error);
        }

        public void LogError(string format, params object[] args)
        {
            eventLog.WriteEntry(string.Format(format, args), EventLogEntryType.Error);
        }

        public void LogError(string message, Exception exception)
        {
            eventLog.WriteEntry(string.Format("{0}: {1}", message, exception.Message), EventLogEntryType.Error);
        }

        public void LogFatal(string message)
        {
            // Fatal entries use the Error entry type, so they look the same as LogError entries in
            // the event log.
            eventLog.WriteEntry(message, EventLogEntryType.Error);
        }

        public void LogFatal(string format, params object[] args)
        {
            eventLog.WriteEntry(string.Format(format, args), EventLogEntryType.Error);
        }

        public void LogFatal(string message, Exception exception)
        {
            eventLog.WriteEntry(string.Format("{0}: {1}", message, exception.Message), EventLogEntryType.Error);
        }

        #endregion
    }
}
