using System;
using System.Linq;
using System.Text;
using SharpPcap.Packets;

namespace Calranex.Pulse.Extensions
{
  public static class TCPPacketExtensions
  {
    private static readonly byte[] _http200Response = Encoding.ASCII.GetBytes("HTTP/1.1 200");
    private static readonly byte[] _http206Response = Encoding.ASCII.GetBytes("HTTP/1.1 206");

    /// <summary>
    /// Returns only the media type, with parameters after ';' dropped. For example, "Content-Type:
    /// text/html; charset=utf-8" gives "text/html". Returns null when the packet does not start a
    /// 200 or 206 response or carries no Content-Type header.
    /// </summary>
    public static string GetContentType(this TCPPacket packet)
    {
      if (IsHttpResponse(packet.Data))
      {
        // The whole payload is decoded as ASCII, so any body bytes within the same segment become
        // extra lines as well. Only lines that start with the header name are matched.
        string[] headers = Encoding.ASCII.GetString(packet.Data).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // get the content type header.  There may exist multiple values on this header if deemed to be video content
        var contentType = headers.FirstOrDefault(s => s.StartsWith("Content-Type:", StringComparison.InvariantCultureIgnoreCase));
        if (contentType != null)
        {
          var split = contentType.Split(new char[] { ':', ';' });
          if (split.Length > 1)
          {
            return split[1].Trim();
          }
        }
      }
      return null;
    }

    public static string[] GetRequestHeaders(this TCPPacket packet)
    {
      return Encoding.ASCII.GetString(packet.Data).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Each byte may match either prefix independently. Both prefixes are equal in length and
    /// differ only in the last two bytes, so a prefix mixing the two, such as "HTTP/1.1 206" versus
    /// "HTTP/1.1 200", is still accepted.
    /// </summary>
    private static bool IsHttpResponse(byte[] packetData)
    {
      
      var isResponse = true;
      if (packetData.Length < _http200Response.Length)
      {
        isResponse = false;
      }
      else
      {
        // loop through bytes looking for a matching response header. Return true if a match is found.
        for (int i = 0; i < _http200Response.Length; i++)
        {
          if (_http200Response[i] != packetData[i] &&
            _http206Response[i] != packetData[i])
          {
            isResponse = false;
            break;
          }
        }
      }
      return isResponse;
    }
  }
}
