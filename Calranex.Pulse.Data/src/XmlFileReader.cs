/*
 * Resolves a file name against the folder of the executing assembly and loads it as XML. The path
 * is fixed at construction, and each Read loads the file again from disk.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Calranex.Pulse.Data
{
  internal class XmlFileReader : IXmlFileReader
  {
    private string path;

    public XmlFileReader(string fileName)
    {
      if (fileName == null)
        throw new ArgumentNullException("fileName");

      if (fileName == "")
        throw new ArgumentException("fileName");

      string module = Assembly.GetExecutingAssembly().Location;
      string directory = Path.GetDirectoryName(module);

      path = Path.Combine(directory, fileName);
    }

    public XElement Read()
    {
      return XElement.Load(path);
    }
  }
}
