/*
 * Logging contract with one method group per severity: debug, info, warning, error and fatal. Each
 * group takes a plain message or a format string with arguments, and the warning, error and fatal
 * groups also take a message with an exception. Level gets or sets the current LogLevel.
 */
using System;

namespace Calranex.Pulse
{
    /// <summary>
    /// An object that can log progress information.
    /// </summary>
    public interface ILogger
    {
        LogLevel Level { get; set; }
        void LogDebug(string message);
        void LogDebug(string format, params object[] args);
        void LogInfo(string message);
        void LogInfo(string format, params object[] args);
        void LogWarning(string message);
        void LogWarning(string format, params object[] args);
        void LogWarning(string message, Exception exception);
        void LogError(string message);
        void LogError(string format, params object[] args);
        void LogError(string message, Exception exception);
        void LogFatal(string message);
        void LogFatal(string format, params object[] args);
        void LogFatal(string message, Exception exception);
    }
}
