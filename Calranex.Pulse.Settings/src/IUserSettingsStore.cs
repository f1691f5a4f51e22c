/*
 * Loads settings into a Configuration and saves them back from it.
 */
namespace Calranex.Pulse
{
    public interface IUserSettingsStore
    {
        void Load(Configuration config);
        void Save(Configuration config);
    }
}
