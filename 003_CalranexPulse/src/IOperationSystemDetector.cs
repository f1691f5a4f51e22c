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

    /// <summary>
    /// Defines types of devices the application can run on.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// The values use default numbering, PC 0, Mac 1 and Ipad 2, so reordering them changes
        /// their numbers.
        /// </summary>
        PC,
        Mac,
        Ipad
    }
}
