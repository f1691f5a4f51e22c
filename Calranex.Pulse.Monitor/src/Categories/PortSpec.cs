/*
 * Classifies a packet by protocol and source port. TCP and UDP packets are checked against a
 * copied set of port ranges keyed by protocol name, and every other packet type fails. Each match
 * is logged at debug level with a running count.
 */
using System;
using System.Linq;
using SharpPcap.Packets;

namespace Calranex.Pulse.Categories
{
  class PortSpec : IPacketCategorySpecification
  {
    private PortRangeCollection portRanges;
    private int counter;
    private ILogger log;

    public PortSpec(System.Collections.Generic.IEnumerable<PortRange> portRanges, 
                    ILogger log)
    {
      // The sequence is enumerated here by Count() and again when it is copied below, so a lazily
      // built sequence is produced twice.
      Guard(portRanges);
      if (log == null)
        throw new ArgumentNullException("log");
      this.portRanges = new PortRangeCollection(portRanges);
      this.log = log;
    }
    #region IPacketCategorySpecification

    public bool IsSatisfiedBy(Packet packet)
    {
      string protocol = null;
      int port = 0;
      if (packet is TCPPacket)
      {
        // Ranges are looked up under this exact protocol name, paired with the packet's source
        // port.
        protocol = "TCP";
        port = ((TCPPacket)packet).SourcePort;
      }
      else if (packet is UDPPacket)
      {
        protocol = "UDP";
        port = ((UDPPacket)packet).SourcePort;
      }
      else
      {
        return false;
      }

      if (portRanges.Contains(protocol, port))
      {
        this.counter++;
        log.LogDebug("{0} Port {1}/{2}: packet found", 
                      counter, protocol, port);
        return true;
      }
      return false;
    }

    #endregion

    #region private methods
    private void Guard(System.Collections.Generic.IEnumerable<PortRange> portRanges)
    {
      if (portRanges == null)
        throw new ArgumentNullException("portRanges");
      if (portRanges.Count() == 0)
        throw new ArgumentException("portRanges");
    }
    #endregion
  }
}
