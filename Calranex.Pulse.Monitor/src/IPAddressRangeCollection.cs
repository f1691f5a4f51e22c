/*
 * Holds a list of IP address ranges and answers whether an address falls inside any of them.
 * Single addresses, and each address a host name resolves to, are stored as one-address ranges;
 * duplicates are kept. Contains(IPAddress) tests ranges of the same address family only, while the
 * ICollection members work on whole ranges through the list's own equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Calranex.Pulse
{
    public class IPAddressRangeCollection : ICollection<IPAddressRange>
    {
        List<IPAddressRange> list = new List<IPAddressRange>();

        public IPAddressRangeCollection()
        {
        }

        public IPAddressRangeCollection(IEnumerable<IPAddressRange> ranges)
        {
            AddRange(ranges);
        }

        public void Add(string hostName)
        {
            if (hostName == null)
                throw new ArgumentNullException("hostName");

            try
            {
                // Resolution goes through DNS and blocks until it answers; every returned address,
                // IPv4 or IPv6, is added.
                IPAddress[] results = Dns.GetHostAddresses(hostName);
                AddRange(results);
            }
            catch (SocketException ex)
            {
                // Resolution failures surface as ArgumentException on hostName with the socket
                // error kept as the inner exception.
                throw new ArgumentException("Invalid host name", "hostName", ex);
            }
        }

        public void Add(IPAddress item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            list.Add(new IPAddressRange(item));
        }

        public void AddRange(IEnumerable<IPAddress> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");
            list.AddRange(items.Select(i => new IPAddressRange(i)));
        }

        public void AddRange(IEnumerable<IPAddressRange> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");
            list.AddRange(items);
        }

        /// <summary>
        /// True when any range contains the address; an empty collection always gives false.
        /// Ranges of the other address family are passed over.
        /// </summary>
        public bool Contains(IPAddress address)
        {
            if (address == null)
                throw new ArgumentNullException("address");

            // Example: an IPv6 address checked against a list holding only IPv4 ranges gets false
            // without any range's Contains being called.
            return list.Any(r => r.From.AddressFamily == address.AddressFamily && r.Contains(address));
        }

        #region ICollection<IPAddressRange> Members

        public void Add(IPAddressRange item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(IPAddressRange item)
        {
            // Matches a stored range by equality, not by one range covering another.
            return list.Contains(item);
        }

        public void CopyTo(IPAddressRange[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        bool ICollection<IPAddressRange>.IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IPAddressRange item)
        {
            // Removes only the first equal range when duplicates were added.
            return list.Remove(item);
        }

        #endregion

        #region IEnumerable<IPAddressRange> Members

        public IEnumerator<IPAddressRange> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
}
