/*
 * An inclusive port range for one protocol, given as a string, that can test whether it holds a
 * port or another range.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[Serializable]
	[DataContract]
	public class PortRange
	{
		[DataMember]
		public string Protocol { get; set; }
		[DataMember]
		public int Lowest { get; set; }
		[DataMember]
		public int Highest { get; set; }

		public bool Contains(string protocol, int port)
		{
			// Both bounds count and the protocol is compared without regard to case, so "tcp" with
			// port 80 lies inside TCP 80-443.
			return port >= Lowest && port <= Highest && string.Compare(protocol, Protocol, true) == 0;
		}

		public bool Contains( PortRange range )
		{
			// True only when the other range lies wholly inside this one with the same protocol,
			// in any letter case.
			return range.Lowest >= Lowest && range.Highest <= Highest && string.Compare(range.Protocol, Protocol, true) == 0;
		}

		public override string ToString()
		{
			// A one-port range 80-80 prints as "80"; 80-443 prints as "80-443".
			return Lowest == Highest ? Lowest.ToString() : Lowest.ToString() + "-" + Highest.ToString();
		}
	}
}
