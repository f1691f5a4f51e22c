using System;

namespace Calranex.Pulse.Commands
{
    /// <summary>
    /// A provider of commands.
    /// </summary>
    public interface ICommandProvider
    {
        /// <summary>
        /// May be raised from any thread; the settings file provider raises it from its watcher
        /// callback.
        /// </summary>
        event EventHandler<CommandEventArgs> CommandAvailable;
    }
}
