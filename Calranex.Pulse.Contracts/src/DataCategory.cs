/*
 * Describes a named traffic category by lists of address ranges, app names, content types and port
 * ranges. It nests subcategories of the same type to form a tree. ToString returns the name.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[Serializable]
	[DataContract(Namespace = "")]
	public class DataCategory
	{
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public TransmissionCategory CategoryType { get; set; }
		[DataMember]
		public AddressRange[] AddressRanges { get; set; }
		[DataMember]
		public string[] AppNames { get; set; }
		[DataMember]
		public string[] ContentTypes { get; set; }
		[DataMember]
		public PortRange[] PortRanges { get; set; }
		[DataMember]
		public DataCategory[] Subcategories { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
