using System;

namespace Calranex.Pulse
{
    /// <summary>
    /// An object that monitors the application's own activity.
    /// </summary>
    public interface ISelfMonitor
    {
        /// <summary>
        /// SetThrottlingCommand sets both limits before calling Start, so Start sees the new
        /// thresholds. It accepts zero limits and rejects negative ones.
        /// </summary>
        event EventHandler<ResourceMonitorEventArgs> HighMemoryUsage;
        event EventHandler<ResourceMonitorEventArgs> HighProcessorUsage;

        /// <summary>
        /// Gets or sets the low limit on CPU usage, in percentage, beyond which
        /// we raise events.
        /// </summary>
        int MaxCPUPercent { get; set; }

        /// <summary>
        /// Gets or sets the low limit on memory usage, in megabytes, beyond
        /// which we raise events.
        /// </summary>
        int MaxMemoryMb { get; set; }

        /// <summary>
        /// Starts monitoring.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops monitoring, throwing away any past data it may have collected.
        /// </summary>
        void Stop();
    }
}
