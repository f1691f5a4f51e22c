/*
 * Sets up settings handling for the service container. LoadConfiguration places the settings file
 * under the common application data folder and loads the saved settings into the container's
 * configuration through a store it builds by hand. Because the log path fallback runs after that
 * load, a saved LogPath is kept, and only an empty one points to a file beside the running
 * assembly. RegisterServices maps the settings interfaces to their file-backed classes.
 */
using System;
using System.IO;
using System.Reflection;
using Unity;

namespace Calranex.Pulse
{
    public class Registrar : IServiceRegistrar
    {
        public void LoadConfiguration()
        {
            Container.Configuration.SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calranex VNI Pulse", "settings.dat");

            var reader = new SettingsFileReader(Container.Configuration.SettingsPath);
            var writer = new SettingsFileWriter(Container.Configuration.SettingsPath);
            var store = new UserSettingsStore(reader, writer);
            store.Load(Container.Configuration);

            if (String.IsNullOrEmpty(Container.Configuration.LogPath))
            {
                var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var logFile = Path.Combine(assemblyFolder, "CalranexVNIPulse.log");
                Container.Configuration.LogPath = logFile;
            }
        }

        public void RegisterServices()
        {
            // SettingsPath is read at registration time, so LoadConfiguration must run first. If
            // the path is null or empty, the reader and writer constructors throw when the
            // container resolves them.
            Container.Services.RegisterType<ISettingsFileReader, SettingsFileReader>(new Unity.Injection.InjectionConstructor(Container.Configuration.SettingsPath));
            Container.Services.RegisterType<ISettingsFileWriter, SettingsFileWriter>(new Unity.Injection.InjectionConstructor(Container.Configuration.SettingsPath));
            Container.Services.RegisterType<IUserSettingsStore,  UserSettingsStore>();
        }
    }
}
