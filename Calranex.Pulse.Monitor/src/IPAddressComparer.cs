/*
 * Gives IP addresses an equality test and a sort order. Equality and hashing defer to IPAddress
 * itself, with a null equal only to another null. The order compares the raw address bytes from
 * the first byte on, so addresses sort numerically within one family.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Calranex.Pulse
{
    internal class IPAddressComparer : IEqualityComparer<IPAddress>, IComparer<IPAddress>
    {
        #region IEqualityComparer<IPAddress> Members

        public bool Equals(IPAddress x, IPAddress y)
        {
            // When exactly one side is null the result is false; when both are null it is true.
            if (x == null || y == null)
                return ((x == null) && (y == null));

            return x.Equals(y);
        }

        public int GetHashCode(IPAddress obj)
        {
            return obj.GetHashCode();
        }

        #endregion

        #region IComparer<IPAddress> Members

        public int Compare(IPAddress x, IPAddress y)
        {
            // Null sorts before any address, and two nulls compare equal.
            if (x == null || y == null)
            {
                if (x == null)
                {
                    if (y == null)
                        return 0;
                    else
                        return -1;
                }
                else
                {
                    return 1;
                }
            }

            // Addresses of different families, or of families other than IPv4 and IPv6, cannot be
            // compared and throw.
            if (x.AddressFamily != y.AddressFamily)
                throw new InvalidOperationException("IP addresses of different families cannot be compared");
            if (x.AddressFamily != AddressFamily.InterNetwork && x.AddressFamily != AddressFamily.InterNetworkV6)
                throw new InvalidOperationException("Invalid address family");

            // Compare this IP with another IP
            byte[] baseAddrByte = x.GetAddressBytes();
            byte[] currAddrByte = y.GetAddressBytes();
            // IPv4 addresses have 4 bytes and IPv6 addresses have 16.
            int addressLength = 4;

            if (x.AddressFamily == AddressFamily.InterNetworkV6)
                addressLength = 16;

            for (int i = 0; i < addressLength; i++)
            {
                byte baseByte = baseAddrByte[i];
                byte currByte = currAddrByte[i];

                if (baseByte > currByte)
                    return 1;
                else if (currByte > baseByte)
                    return -1;
            }

            // Reached only when every byte matches, so the two addresses are equal.
            return 0;
        }

        #endregion
    }
}
