using SharpPcap.Packets;

namespace Calranex.Pulse
{
    /// <summary>
    /// Defines a specification that test a packet and indicates if it matches the specification.
    /// </summary>
    public interface IPacketCategorySpecification
    {
        /// <summary>
        /// Returns a value indicating if the specified packet matches this specification.
        /// </summary>
        /// <param name="packet">A packet to test against this specification.</param>
        /// <returns>True if the packet adheres to this specification, false otherwise.</returns>
        bool IsSatisfiedBy(Packet packet);
    }
}
