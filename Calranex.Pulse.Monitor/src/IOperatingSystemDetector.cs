namespace Calranex.Pulse
{
    /// <summary>
    /// An object that knows how to tell us what kind of device we're running on.
    /// </summary>
    public interface IOperatingSystemDetector
    {
        /// <summary>
        /// Gets the kind of device the application is running on.
        /// </summary>
        DeviceType CurrentOperatingSystem { get; }
    }
}
