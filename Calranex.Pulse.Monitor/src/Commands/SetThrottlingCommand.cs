/*
 * Holds a snapshot of the throttling settings and applies it to an ISelfMonitor when executed. The
 * two limits are assigned first, then the monitor is started or stopped, and the new state is
 * logged. The constructor refuses negative limits and null dependencies, so Execute needs no
 * checks of its own.
 */
using System;

namespace Calranex.Pulse.Commands
{
    /// <summary>
    /// A command that contains the state of the throttling settings.
    /// </summary>
    class SetThrottlingCommand : ICommand
    {
        bool enabled;
        int maxMemoryMb;
        int maxCPUPercent;
        ISelfMonitor monitor;
        ILogger logger;

        /// <summary>
        /// Constructs a command to set the throttling state.
        /// </summary>
        public SetThrottlingCommand(bool enabled, int maxMemoryMb, int maxCPUPercent, ISelfMonitor monitor, ILogger logger)
        {
            // Zero passes this check; only values below zero are refused, and no upper bound is
            // enforced here.
            if (maxMemoryMb < 0)
            {
                throw new ArgumentOutOfRangeException("maxMemoryMb");
            }

            if (maxCPUPercent < 0)
            {
                throw new ArgumentOutOfRangeException("maxCPUPercent");
            }

            if (monitor == null)
            {
                throw new ArgumentNullException("monitor");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this.enabled = enabled;
            this.maxMemoryMb = maxMemoryMb;
            this.maxCPUPercent = maxCPUPercent;
            this.monitor = monitor;
            this.logger = logger;
        }

        /// <summary>
        /// Sets the throttling state.
        /// </summary>
        public void Execute()
        {
            // The limits are assigned even when throttling is disabled, and always before Start or
            // Stop is called.
            monitor.MaxCPUPercent = maxCPUPercent;
            monitor.MaxMemoryMb = maxMemoryMb;

            if (enabled)
            {
                monitor.Start();
            }
            else
            {
                monitor.Stop();
            }

            logger.LogInfo("SetThrottlingCommand: Monitor is {0}.  Max CPU set to {1}%, max memory set to {2}Mb.", (enabled ? "enabled" : "disabled"), maxCPUPercent, maxMemoryMb);
        }
    }
}
