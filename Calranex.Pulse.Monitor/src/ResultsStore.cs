/*
 * Persists test results as a DataContractSerializer-written TestResultPC array in a file next to
 * the running assembly, and reads them back. Save replaces the whole file; Load returns an empty
 * array when the folder or file is missing, damaged or hits an I/O error.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using System.Xml;
using Calranex.Pulse.Extensions;

namespace Calranex.Pulse
{
    internal class ResultsStore
    {
        public ResultsStore()
        {
        }

        public IEnumerable<TestResultPC> Load()
        {
            string folder = GetResultsFolder();

            if (!Directory.Exists(folder))
                return new TestResultPC[0];

            try
            {
                using (FileStream stream = File.OpenRead(GetResultsFilePath()))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(TestResultPC[]));
                    return (TestResultPC[])serializer.ReadObject(stream);
                }
            }
            catch (SerializationException)
            {
            }
            catch (XmlException)
            {
            }
            catch (IOException)
            {
                // just ignore the file
            }

            // A missing file throws FileNotFoundException, an IOException, and also ends here;
            // other exceptions, such as UnauthorizedAccessException, are not caught.
            return new TestResultPC[0];
        }

        public void Save(IEnumerable<TestResultPC> results)
        {
            string folder = GetResultsFolder();

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            using (FileStream stream = File.Create(GetResultsFilePath()))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(TestResultPC[]));
                // The sequence is materialised with ToArray because the serializer was built for
                // TestResultPC[], the same type Load casts back to.
                serializer.WriteObject(stream, results.ToArray());
            }
        }

        string GetResultsFilePath()
        {
            return Path.Combine(GetResultsFolder(), "Results.bin");
        }

        string GetResultsFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}
