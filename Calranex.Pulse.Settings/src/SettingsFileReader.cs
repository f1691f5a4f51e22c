using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Calranex.Pulse
{
    /// <summary>
    /// Reads UserSettings from a fixed path, falling back to defaults.
    /// </summary>
    internal class SettingsFileReader : ISettingsFileReader
    {
        private string path;
        public string Path { get { return path; } }

        public SettingsFileReader(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (filePath == "") throw new ArgumentException("filePath");
            path = filePath;
        }

        public UserSettings Read()
        {
            FileStream fs = null;
            try
            {
                // FileShare.Read lets other readers open the file at the same time.
                fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                DataContractSerializer serializer = new DataContractSerializer(typeof(UserSettings));
                return (UserSettings)serializer.ReadObject(fs);
            }
            // A missing file gives the defaults; a file that a writer still holds throws, so the
            // caller can try again.
            catch (IOException) when (!File.Exists(path))
            {
                return new UserSettings();
            }
            catch (SerializationException)
            {
                return new UserSettings();
            }
            catch (XmlException)
            {
                // An empty or broken file, such as the one created before the first save.
                return new UserSettings();
            }
            finally
            {
                // Closes the stream on every path, including the fallback ones.
                if (fs != null) fs.Close();
            }
        }
    }
}
