namespace Calranex.Pulse
{
    /// <summary>
    /// An object that can monitor network traffic.
    /// </summary>
    public interface INetworkMonitor
    {
        /// <summary>
        /// Gets the number of bytes classified so far.
        /// </summary>
        long ClassifiedBytes { get; }

        /// <summary>
        /// Gets the number of bytes received we're watching so far.
        /// </summary>
        long ReceivedBytes { get; }

        /// <summary>
        /// Gets the status of the network monitor.
        /// </summary>
        NetworkMonitorStatus Status { get; }

        /// <summary>
        /// Starts monitoring network traffic.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops monitoring network traffic.
        /// </summary>
        void Stop();

        /// <summary>
        /// Reports any results we have now, even if they're partial.
        /// </summary>
        void ReportResults();
    }
}
