using System;
using System.Collections.Generic;
using System.Linq;
using SharpPcap.Packets;

namespace Calranex.Pulse.Categories
{
    /// <summary>
    /// An accumulator that results from a composite category.
    /// </summary>
    class CompositeAccumulator : IPacketCategoryAccumulator
    {
        IEnumerable<IPacketCategory> subCategories;
        CompositeSpec spec;

        /// <summary>
        /// Constructs a CompositeAccumulator instance.
        /// </summary>
        /// <param name="subCategories">A collection of classifications for the overall composite classification.</param>
        /// <param name="spec">Specification that knows how to test a packet to see which subcategory applies.</param>
        public CompositeAccumulator(IEnumerable<IPacketCategory> subCategories, CompositeSpec spec)
        {
            if (subCategories == null)
            {
                throw new ArgumentNullException("subCategories");
            }

            if (spec == null)
            {
                throw new ArgumentNullException("spec");
            }

            // The sequence is kept, not copied, and is enumerated again on every total and result
            // call.
            this.subCategories = subCategories;
            this.spec = spec;
        }

        #region IPacketCategoryAccumulator Members

        public long TotalBytes
        {
            get
            {
                // Recomputed on each read from the subcategory totals; nothing is cached.
                return subCategories.Sum(c => c.Accumulator.TotalBytes);
            }
        }

        public void Add(Packet packet)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }

            // The packet is counted in the matching subcategory first, and only then does the spec
            // drop its record of the match.
            IPacketCategory c = spec.GetMatchingSubcategory(packet);
            c.Accumulator.Add(packet);
            spec.RemoveMatchedPacket(packet);
        }

        public IEnumerable<TestResultPC> GetResults(bool includeIncompleteSessions)
        {
            List<TestResultPC> results = new List<TestResultPC>();

            // Results come back grouped in subcategory order.
            foreach (IPacketCategory c in subCategories)
            {
                results.AddRange(c.Accumulator.GetResults(includeIncompleteSessions));
            }

            return results;
        }

        #endregion
    }
}
