/*
 * A command that changes a logger's level. The level is stored at construction and applied only by
 * Execute, which sets it first and then logs the change as an info message.
 */
using System;

namespace Calranex.Pulse.Commands
{
    class SetLogLevelCommand : ICommand
    {
        private LogLevel level;
        private ILogger logger;

        public SetLogLevelCommand(LogLevel level, ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            this.logger = logger;
            this.level = level;
        }
        #region ICommand Members

        public void Execute()
        {
            logger.Level = level;
            logger.LogInfo("SetLogLevelCommand: Log level set to {0}.", level);
        }
        #endregion
    }
}
