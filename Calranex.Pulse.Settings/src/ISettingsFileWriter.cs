/*
 * Writes user settings to the file at the path it exposes.
 */
namespace Calranex.Pulse
{
    public interface ISettingsFileWriter
    {
        string Path { get; }
        void Write(UserSettings settings);
    }
}
