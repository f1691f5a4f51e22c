/*
 * Saves user settings as DataContract XML and creates the settings folder first if it is missing.
 * The settings reader parses the same format back.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
    internal class SettingsFileWriter : ISettingsFileWriter
    {
        private string path;
        public string Path { get { return path; } }

        public SettingsFileWriter(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (filePath == "") throw new ArgumentException("filePath");
            path = filePath;
        }

        public void Write(UserSettings settings)
        {
            String folder = System.IO.Path.GetDirectoryName(path);
            Directory.CreateDirectory(folder);
            // File.Create truncates any old file and holds it unshared until it is disposed. A
            // concurrent read therefore fails with an IOException and does not see a half-written
            // file.
            using (FileStream fs = File.Create(path))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(UserSettings));
                serializer.WriteObject(fs, settings);
            }
        }
    }
}
