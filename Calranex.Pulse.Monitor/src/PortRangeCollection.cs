/*
 * Holds a list of port ranges and answers whether a port, for a given protocol, falls inside any
 * of them; CategoryBuilder builds one per leaf category from the record's port ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calranex.Pulse
{
    public class PortRangeCollection : ICollection<PortRange>
    {
        List<PortRange> list = new List<PortRange>();

        public PortRangeCollection()
        {
        }

        public PortRangeCollection(IEnumerable<PortRange> ranges)
        {
            AddRange(ranges);
        }

        public void Add(int port)
        {
            // A single port is stored as a range whose lowest and highest ends are both that port,
            // e.g. 443 becomes 443 to 443.
            list.Add(new PortRange { Lowest = port, Highest = port });
        }

        public void AddRange(IEnumerable<PortRange> ranges)
        {
            // List.AddRange throws ArgumentNullException on a null sequence, so the constructor
            // rejects null too.
            list.AddRange(ranges);
        }

        public bool Contains(string protocol, int port)
        {
            return list.Any(r => r.Contains(protocol, port));
        }

        #region ICollection<PortRange> Members

        public void Add(PortRange item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(PortRange item)
        {
            // Unlike Remove, which needs an equal range, this asks each stored range's own
            // Contains about the item.
            return list.Any(r => r.Contains(item));
        }

        public void CopyTo(PortRange[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        bool ICollection<PortRange>.IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(PortRange item)
        {
            return list.Remove(item);
        }

        #endregion

        #region IEnumerable<PortRange> Members

        public IEnumerator<PortRange> GetEnumerator()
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
