/*
 * A serializable pair of bounds for an address range, kept as plain strings rather than parsed
 * addresses.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[Serializable]
	[DataContract]
	public class AddressRange
	{
		[DataMember]
		public string Lowest { get; set; }
		[DataMember]
		public string Highest { get; set; }
	}
}
