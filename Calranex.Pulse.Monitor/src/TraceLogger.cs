/*
 * Writes messages at five levels through the process-wide Trace listeners when they pass the
 * minimum level. Every public overload ends in Log, which filters, timestamps and flushes. The
 * exception overloads first fold the exception's type and message into the text. The logToFile
 * constructor adds a listener that appends to a log file beside the executing assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Calranex.Pulse
{
  /// <summary>
  /// Logs information to any trace listener
  /// </summary>
  public class TraceLogger : ILogger
  {
    #region fields
    private LogLevel minLevel;
    #endregion

    /// <summary>
    /// Trace.Listeners is shared by the whole process. Each instance created with logToFile adds
    /// one more listener, and every instance writes to all listeners present. This constructor
    /// leaves minLevel at the enum's default until Level is set.
    /// </summary>
    public TraceLogger(bool logToFile)
    {
      if (logToFile)
      {
        // Add a new TextWriterTraceListener for a log file
        string modulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string filePath = Path.Combine(modulePath, "CalranexVNIPulse.log");
        // OpenOrCreate with a seek to the end appends to an existing file instead of overwriting
        // it.
        var stream = new FileStream(filePath, FileMode.OpenOrCreate);
        stream.Seek(0, SeekOrigin.End);
        var writer = new TextWriterTraceListener(stream);
        Trace.Listeners.Add(writer);
      }
    }

    public TraceLogger(LogLevel minLevel, bool logToFile)
      : this(logToFile)
    {
      this.minLevel = minLevel;
    }

    public LogLevel Level
    {
      get { return minLevel; }
      set { minLevel = value; }
    }

    #region ILogger methods

    public void LogDebug(string message)
    {
      Log(LogLevel.Debug, message);
    }

    public void LogDebug(string format, params object[] args)
    {
      // Formatting happens before the level check in Log, so a filtered message is still
      // formatted. A format string whose placeholders exceed args throws FormatException.
      Log(LogLevel.Debug, string.Format(format, args));
    }

    public void LogInfo(string message)
    {
      Log(LogLevel.Information, message);
    }

    public void LogInfo(string format, params object[] args)
    {
      Log(LogLevel.Information, string.Format(format, args));
    }

    public void LogWarning(string message)
    {
      Log(LogLevel.Warning, message);
    }

    public void LogWarning(string format, params object[] args)
    {
      Log(LogLevel.Warning, string.Format(format, args));
    }

    public void LogWarning(string message, Exception exception)
    {
      // Adds a period so the exception text reads as a new sentence: "Save failed" with an
      // IOException saying "Disk full" logs "Save failed. System.IO.IOException: Disk full".
      if (!message.EndsWith("."))
      {
        message += ".";
      }
      Log(LogLevel.Warning, string.Format(
                              "{0} {1}: {2}", 
                              message, 
                              exception.GetType().FullName, 
                              exception.Message));
    }

    public void LogError(string message)
    {
      Log(LogLevel.Error, message);
    }

    public void LogError(string format, params object[] args)
    {
      Log(LogLevel.Error, string.Format(format, args));
    }

    public void LogError(string message, Exception exception)
    {

      if (!message.EndsWith("."))
      {
        message += ".";
      }
      Log(LogLevel.Error, string.Format(
                          "{0} {1}: {2}",
                          message,
                          exception.GetType().FullName,
                          exception.Message));
    }

    public void LogFatal(string message)
    {
      Log(LogLevel.Fatal, message);
    }

    public void LogFatal(string format, params object[] args)
    {
      Log(LogLevel.Fatal, string.Format(format, args));
    }

    public void LogFatal(string message, Exception exception)
    {
      if (!message.EndsWith("."))
      {
        message += ".";
      }
      Log(LogLevel.Fatal, string.Format(
                          "{0} {1}: {2}",
                          message,
                          exception.GetType().FullName,
                          exception.Message));
    }

    #endregion

#region private methods

    /// <summary>
    /// Messages are written only when minLevel is not Off and the level is at or above minLevel.
    /// This comparison relies on the LogLevel values being ordered by severity.
    /// </summary>
    private void Log(LogLevel level, string message)
    {
      if (minLevel != LogLevel.Off && level >= minLevel)
      {
        // Local time on a 12-hour clock with AM/PM and no year, then the level name and the
        // message, separated by tabs.
        string output = string.Format("{0:MM/dd hh:mm:ss tt}\t{1}\t{2}", 
                                          DateTime.Now, level, message);
        Trace.WriteLine(output);
        // Flushing after each line keeps the file current if the process ends abruptly.
        Trace.Flush();
      }
    }
    #endregion
  }
}
