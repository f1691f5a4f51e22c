/*
 * An inclusive range of IP addresses, either one address or a lowest/highest pair, ordered by
 * IPAddressComparer. The constructor rejects a highest below the lowest by that comparer, so
 * Contains can test each bound on its own.
 */
using System;
using System.Net;

namespace Calranex.Pulse
{
    public class IPAddressRange
    {
        private IPAddress lowest;

        public IPAddress From
        {
            get { return lowest; }
        }

        private IPAddress highest;

        public IPAddress To
        {
            get { return highest; }
        }

        /// <summary>
        /// Every ordering decision in this class, both the constructor check and Contains, goes
        /// through this comparer.
        /// </summary>
        private IPAddressComparer comparer
            = new IPAddressComparer();

        public IPAddressRange(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // A single address makes both bounds the same value.
            this.lowest = this.highest = address;
        }

        public IPAddressRange(IPAddress lowest, IPAddress highest)
        {
            if (lowest == null)
            {
                throw new ArgumentNullException("lowest");
            }
            if (highest == null)
            {
                throw new ArgumentNullException("highest");
            }
            // Equal bounds pass this check, so new IPAddressRange(a, a) is valid.
            if (comparer.Compare(highest, lowest) < 0)
            {
                throw new ArgumentException("highest must be >= lowest", "highest");
            }

            this.lowest = lowest;
            this.highest = highest;
        }

        public bool Contains(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // Both ends are inclusive: an address equal to From or To is contained.
            if (comparer.Compare(address, lowest) < 0)
            {
                return false;
            }

            if (comparer.Compare(address, highest) > 0)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            if (lowest.Equals(highest))
            {
                return lowest.ToString();
            }
            else
            {
                return lowest.ToString() + " - " + highest.ToString();
            }
        }
    }
}
