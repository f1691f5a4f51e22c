/*
 * Copies user settings between a Configuration and the settings file, and copies the user id
 * between the Configuration and the machine registry. Load reads the file through the reader and
 * reads the id from HKLM\Software\Calranex Pulse VNI. Save writes the file through the writer
 * first, then writes the id. The public fields of UserSettings, matched by name, decide which
 * configuration keys are carried.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Reflection;

namespace Calranex.Pulse
{
    internal class UserSettingsStore : IUserSettingsStore
    {
        private ISettingsFileReader reader;
        private ISettingsFileWriter writer;

        public UserSettingsStore(ISettingsFileReader reader, ISettingsFileWriter writer)
        {
            if (reader == null) throw new ArgumentNullException("reader");
            if (writer == null) throw new ArgumentNullException("writer");
            this.reader = reader;
            this.writer = writer;
        }

        public void Load(Configuration config)
        {
            if (config == null) throw new ArgumentNullException("config");

            UserSettings settings = reader.Read();

            // Every public field is copied, so a missing or unreadable file still sets the
            // defaults, for example MaxMemoryMb 125 and MaxCPUPercent 80.
            foreach (FieldInfo info in typeof(UserSettings).GetFields())
            {
                config[info.Name] = info.GetValue(settings);
            }

            const string PULSE_SOFTWARE_KEY = "Calranex Pulse VNI";
            const string USER_ID_KEY = "UserID";
            // Software is only read here, so loading needs no rights to write to that hive.
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software");
            // Key names are compared without case, as the registry does; Mono lists them in lower
            // case.
            if (key.GetSubKeyNames().Contains(PULSE_SOFTWARE_KEY, StringComparer.OrdinalIgnoreCase))
            {
                key = key.OpenSubKey(PULSE_SOFTWARE_KEY);
                string userId = key.GetValue(USER_ID_KEY) as string;
                if ( userId != null )
                {
                    // A value that is not a well-formed Guid makes this constructor throw a
                    // FormatException.
                    config.UserId = new Guid(userId);
                }
            }
        }

        public void Save(Configuration config)
        {
            if (config == null) throw new ArgumentNullException("config");

            // Starting from a new instance means that any field with no configuration key is saved
            // with its default value.
            UserSettings settings = new UserSettings();

            foreach (String name in config.Keys)
            {
                FieldInfo info = typeof(UserSettings).GetField(name);
                // Keys with no public field of exactly that name are skipped, and a value of the
                // wrong type makes SetValue throw.
                if (info != null)
                {
                    info.SetValue(settings, config[name]);
                }
            }
            writer.Write(settings);

            const string PULSE_SOFTWARE_KEY = "Calranex Pulse VNI";
            const string USER_ID_KEY = "UserID";
            // The key is opened writable, so saving needs write rights under HKLM\Software.
            RegistryKey key = Registry.LocalMachine.OpenSubKey("Software", true);
            // The user id is written only once the configuration has one; the first write creates
            // the key.
            if ( !key.GetSubKeyNames().Contains(PULSE_SOFTWARE_KEY, StringComparer.OrdinalIgnoreCase) && config.HasValue("UserId"))
            {
                RegistryKey newKey = key.CreateSubKey(PULSE_SOFTWARE_KEY);
                // SetValue stores the Guid as its string form, which Load parses back.
                newKey.SetValue(USER_ID_KEY, config.UserId);
            }
            else if (config.HasValue("UserId"))
            {
                RegistryKey pulseKey = key.OpenSubKey(PULSE_SOFTWARE_KEY, true);
                pulseKey.SetValue(USER_ID_KEY, config.UserId);
            }
        }
    }
}
