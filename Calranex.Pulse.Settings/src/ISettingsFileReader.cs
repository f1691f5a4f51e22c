/*
 * Reads user settings from the file at the path it exposes.
 */
namespace Calranex.Pulse
{
    public interface ISettingsFileReader
    {
        string Path { get; }
        UserSettings Read();
    }
}
