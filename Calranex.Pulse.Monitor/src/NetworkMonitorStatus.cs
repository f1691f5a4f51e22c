namespace Calranex.Pulse
{
    /// <summary>
    /// Defines the status of a network monitor.
    /// </summary>
    public enum NetworkMonitorStatus
    {
        Stopped = 1,
        Running = 2,
        WaitingForDevices = 3,
        WaitingForNetwork = 4,
        WaitingForResume = 5,
        /// <summary>
        /// None is 0, so it is the default value of this enum even though it is listed last.
        /// </summary>
        None = 0
    }
}
