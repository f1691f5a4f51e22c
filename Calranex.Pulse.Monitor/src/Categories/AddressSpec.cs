/*
 * Classifies a packet by its IP source address. IsSatisfiedBy returns true only for IP packets
 * whose source lies in the given range collection, and logs each match at debug level. The
 * constructor requires that collection to be non-null and non-empty.
 */
using System;
using System.Linq;
using SharpPcap.Packets;

namespace Calranex.Pulse.Categories
{
  class AddressSpec : IPacketCategorySpecification
  {
    private IPAddressRangeCollection addresses;
    private ILogger log;
    private int counter;

    public AddressSpec(IPAddressRangeCollection addresses, ILogger log)
    {
      if (addresses == null)
        throw new ArgumentNullException("addresses");
      if (addresses.Count == 0)
        throw new ArgumentException("addresses");
      if (log == null)
        throw new ArgumentNullException("log");

      this.addresses = addresses;
      this.log = log;
    }
    #region IPacketCategorySpecification

    public bool IsSatisfiedBy(Packet p)
    {
      var ip = p as IPPacket;
      if (ip == null) return false;
      if (addresses.Contains(ip.SourceAddress))
      {
        // A running count of matches, used only to number the debug lines.
        this.counter++;
        log.LogDebug("{0} {1}: packet found", counter, ip.SourceAddress);
        return true;
      }
      return false;
    }
    #endregion
  }
}
