namespace Calranex.Pulse
{
    /// <summary>
    /// Defines logging output levels.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Settings store this level as an int and cast it, so these numbers must stay as they are.
        /// </summary>
        Off = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5
    }
}
