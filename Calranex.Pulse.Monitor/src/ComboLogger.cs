/*
 * Fans every logging call out to a fixed set of loggers, so one ILogger can feed several
 * destinations at once. The set is copied at construction and never changes, and each method
 * passes its arguments unchanged through the ForEach extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Pulse.Extensions;

namespace Calranex.Pulse
{
    public class ComboLogger : ILogger
    {
        ILogger[] loggers;
        LogLevel level;

        public ComboLogger(IEnumerable<ILogger> loggers)
        {
            if (loggers == null)
                throw new ArgumentNullException("loggers");
            // Null and empty sequences are both rejected, so the array below always holds at least
            // one logger.
            if (loggers.Count() == 0)
                throw new ArgumentException("loggers");

            // Copying to an array fixes the set; later changes to the caller's collection are not
            // seen.
            this.loggers = loggers.ToArray();
        }

        #region ILogger Members

        public LogLevel Level
        {
            get
            {
                // Reports the last value set through this object, not the levels of the inner
                // loggers; before any set it is the enum's default value.
                return level;
            }
            set
            {
                // Only a change is forwarded, so setting the same value again leaves the inner
                // loggers' levels untouched even if they were altered directly.
                if (value != level)
                {
                    level = value;
                    loggers.ForEach(l => l.Level = value);
                }
            }
        }

        public void LogDebug(string message)
        {
            loggers.ForEach(l => l.LogDebug(message));
        }

        public void LogDebug(string format, params object[] args)
        {
            loggers.ForEach(l => l.LogDebug(format, args));
        }

        public void LogInfo(string message)
        {
            loggers.ForEach(l => l.LogInfo(message));
        }

        public void LogInfo(string format, params object[] args)
        {
            loggers.ForEach(l => l.LogInfo(format, args));
        }

        public void LogWarning(string message)
        {
            loggers.ForEach(l => l.LogWarning(message));
        }

        public void LogWarning(string format, params object[] args)
        {
            loggers.ForEach(l => l.LogWarning(format, args));
        }

        public void LogWarning(string message, Exception exception)
        {
            loggers.ForEach(l => l.LogWarning(message, exception));
        }

        public void LogError(string message)
        {
            loggers.ForEach(l => l.LogError(message));
        }

        public void LogError(string format, params object[] args)
        {
            loggers.ForEach(l => l.LogError(format, args));
        }

        public void LogError(string message, Exception exception)
        {
            loggers.ForEach(l => l.LogError(message, exception));
        }

        public void LogFatal(string message)
        {
            loggers.ForEach(l => l.LogFatal(message));
        }

        public void LogFatal(string format, params object[] args)
        {
            loggers.ForEach(l => l.LogFatal(format, args));
        }

        public void LogFatal(string message, Exception exception)
        {
            loggers.ForEach(l => l.LogFatal(message, exception));
        }

        #endregion
    }
}
