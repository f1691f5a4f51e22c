/*
 * Watches one settings file. On each write to it, the settings are read and CommandAvailable is
 * raised once per command built from them, in order: throttling, log level, then configuration.
 * The constructor creates the file and its folder if they are missing, then starts a
 * FileSystemWatcher limited to that file name and to last-write changes. A read that throws
 * IOException is retried up to three times with a half-second pause. If every attempt fails, that
 * change raises no commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Calranex.Pulse.Commands
{
    /// <summary>
    /// Monitors a settings file and converts settings in the file to commands.
    /// </summary>
    class SettingsFileCommandProvider : ICommandProvider
    {
        FileSystemWatcher watcher;
        ISelfMonitor monitor;
        ILogger logger;
        ISettingsFileReader reader;

        /// <summary>
        /// Create an instance of the SettingsFileCommandProvider class.
        /// </summary>
        /// <param name="monitor">The monitor to start, stop, and update thresholds on as
        /// settings are updated.</param>
        /// <param name="logger">For debugging so we know what we're doing.</param>
        public SettingsFileCommandProvider(ISelfMonitor monitor, ILogger logger, ISettingsFileReader reader)
        {
            if (monitor == null)
            {
                throw new ArgumentNullException("monitor");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Create the file if it doesn't exist...
            if (!File.Exists(reader.Path))
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(reader.Path));
                FileStream s = File.Create(reader.Path);
                // Closing the stream at once leaves an empty file and releases the handle so that
                // later reads can open it.
                s.Close();
            }

            watcher = new FileSystemWatcher();
            watcher.Path = Path.GetDirectoryName(reader.Path);
            watcher.Filter = Path.GetFileName(reader.Path);
            // Only last-write changes are reported. A single save can raise Changed more than
            // once, and each event rebuilds and raises all three commands.
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += watcher_Changed;
            watcher.EnableRaisingEvents = true;

            this.monitor = monitor;
            this.logger = logger;
            this.reader = reader;

            this.logger.LogDebug("SettingsFileCommandProvider initialized");
        }

        IEnumerable<ICommand> CreateCommands()
        {
            const int maxAttempts = 3;

            // Example: if the file is still locked on the first two reads, the third read succeeds
            // after one second of sleeping in total. Only IOException leads to a retry; any other
            // exception from Read or from a command constructor leaves the event handler.
            for (int i = 0; i < maxAttempts; i++)
            {
                try
                {
                    UserSettings s = GetSettings();

                    return new ICommand[]
                    {
                        new SetThrottlingCommand(s.ThrottlingEnabled, s.MaxMemoryMb, s.MaxCPUPercent, monitor, logger),
                        new SetLogLevelCommand((LogLevel)s.LogLevel, logger),
                        new UpdateConfigurationCommand(Container.Configuration, s)
                    };
                }
                catch (IOException)
                {
                    Thread.Sleep(500);
                }
            }

            // Reached when all three attempts failed; the empty array means no command is raised.
            return new ICommand[0];
        }

        UserSettings GetSettings()
        {
            return reader.Read();
        }

        #region ICommandProvider Members

        public event EventHandler<CommandEventArgs> CommandAvailable;

        void OnCommandAvailable(ICommand command)
        {
            // With no subscribers, the command is dropped and never executed.
            if (CommandAvailable != null)
            {
                CommandAvailable(this, new CommandEventArgs(command));
            }
        }

        #endregion

        void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            logger.LogDebug("SettingsFileCommandProvider file system watcher detected a change.");

            foreach (ICommand c in CreateCommands())
            {
                OnCommandAvailable(c);
            }
        }
    }
}
