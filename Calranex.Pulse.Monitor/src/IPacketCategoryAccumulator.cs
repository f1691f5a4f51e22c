using System.Collections.Generic;
using SharpPcap.Packets;

namespace Calranex.Pulse
{
    /// <summary>
    /// An object that accumulates packets on a category.  Accumulators and classifiers are split
    /// to allow multiple accumulators per classifier.
    /// </summary>
    public interface IPacketCategoryAccumulator
    {
        long TotalBytes { get; }
        void Add(Packet packet);
        /// <summary>
        /// In Category, GetResults also clears the record of matched packets, so a call has side
        /// effects.
        /// </summary>
        IEnumerable<TestResultPC> GetResults(bool includeIncompleteSessions);
    }
}
