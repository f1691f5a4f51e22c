/*
 * Declares a single Read call that yields an XML element.
 */
using System.Xml.Linq;

namespace Calranex.Pulse.Data
{
    public interface IXmlFileReader
    {
        XElement Read();
    }
}
