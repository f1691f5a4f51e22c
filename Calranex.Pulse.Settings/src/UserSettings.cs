/*
 * Holds the persisted settings. Each public field name doubles as a configuration key when
 * settings are loaded and saved.
 */
using System;

namespace Calranex.Pulse
{
    [Serializable]
    public class UserSettings
    {
        public UserSettings() { }

        public bool ThrottlingEnabled;
        public int MaxMemoryMb = 125;
        public int MaxCPUPercent = 80;
        public int LogLevel;
        public String LogPath;
        public bool IntroShown;
    }
}
