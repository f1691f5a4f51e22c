/*
 * Copies user settings into the configuration: each public field of UserSettings, static ones
 * included, is written to the config entry of the same name. Properties are not copied, and
 * entries for other names are left as they are.
 */
using System;
using System.Reflection;

namespace Calranex.Pulse.Commands
{
    internal class UpdateConfigurationCommand : ICommand
    {
        Configuration config;
        UserSettings settings;

        public UpdateConfigurationCommand(Configuration config, UserSettings settings)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (settings == null)
                throw new ArgumentNullException("settings");

            this.config = config;
            this.settings = settings;
        }

        #region ICommand Members

        public void Execute()
        {
            foreach (FieldInfo field in typeof(UserSettings).GetFields())
            {
                config[field.Name] = field.GetValue(settings);
            }
        }

        #endregion
    }
}
