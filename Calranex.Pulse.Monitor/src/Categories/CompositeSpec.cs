/*
 * Tests a packet against the subcategories in order and remembers the first one that matched, so a
 * caller can later ask which subcategory it was. The calls go in the order IsSatisfiedBy,
 * GetMatchingSubcategory, RemoveMatchedPacket. Entries stay in the map until they are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calranex.Pulse.Categories
{
    class CompositeSpec : IPacketCategorySpecification
    {
        private IEnumerable<IPacketCategory> subCategories;
        /// <summary>
        /// Holds one entry per matched packet that has not yet been removed.
        /// </summary>
        private Dictionary<SharpPcap.Packets.Packet, IPacketCategory> subcategoriesByPacket;

        public CompositeSpec(IEnumerable<IPacketCategory> subCategories)
        {
            if (subCategories == null)
            {
                throw new ArgumentNullException("subCategories");
            }
            if (subCategories.Count() == 0)
            {
                throw new ArgumentException("subCategories");
            }
            this.subCategories = subCategories;
            this.subcategoriesByPacket = new Dictionary<SharpPcap.Packets.Packet, IPacketCategory>();
        }

        public IPacketCategory GetMatchingSubcategory(SharpPcap.Packets.Packet packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            // Throws KeyNotFoundException when IsSatisfiedBy did not match the packet or the
            // packet was already removed.
            return subcategoriesByPacket[packet];
        }

        public void RemoveMatchedPacket(SharpPcap.Packets.Packet packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            // Removing a packet that has no entry does nothing.
            subcategoriesByPacket.Remove(packet);
        }

        #region IPacketCategorySpecification Members

        public bool IsSatisfiedBy(SharpPcap.Packets.Packet packet)
        {
            // Order decides ties: with subcategories A and B that both match, A is recorded.
            IPacketCategory category = subCategories.FirstOrDefault(s => s.Specification.IsSatisfiedBy(packet));
            if (category != null)
            {
                // Dictionary.Add throws if the same packet is matched again before
                // RemoveMatchedPacket.
                subcategoriesByPacket.Add(packet, category);
            }
            return (category != null);
        }

        #endregion
    }
}
