using System;
using System.Collections.Generic;

namespace Calranex.Pulse.Commands
{
    /// <summary>
    /// Runs commands from one or more providers.
    /// </summary>
    class CommandRunner : ICommandRunner
    {
        /// <summary>
        /// False until Start is called, so commands raised before Start are discarded, not queued.
        /// </summary>
        bool enabled;
        List<ICommandProvider> providers = new List<ICommandProvider>();

        /// <summary>
        /// Create an instance of the CommandRunner class.
        /// </summary>
        /// <param name="provider">The first provider of commands to run.</param>
        public CommandRunner(ICommandProvider provider)
        {
            AddProvider(provider);
        }

        public void AddProvider(ICommandProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            providers.Add(provider);
            // Adding the same provider twice subscribes twice, so each of its commands would then
            // run twice.
            provider.CommandAvailable += provider_CommandAvailable;
        }

        public void Start()
        {
            enabled = true;
        }

        public void Stop()
        {
            enabled = false;
        }

        void provider_CommandAvailable(object sender, CommandEventArgs e)
        {
            // When we're not enabled, we throw away the provided command.
            if (enabled)
            {
                // Runs on whichever thread raised the event.
                e.Command.Execute();
            }
        }
    }
}
