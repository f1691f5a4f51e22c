/*
 * The result of looking up an IP address: its country, state, city and postal code. The
 * coordinates are nullable, so a missing position differs from zero.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract]
	public class IPAddressLocation
	{
		[DataMember]
		public string IPAddress { get; set; }
		[DataMember]
		public string CountryCode { get; set; }
		[DataMember]
		public string StateCode { get; set; }
		[DataMember]
		public string City { get; set; }
		[DataMember]
		public string PostalCode { get; set; }
		[DataMember]
		public double? Latitude { get; set; }
		[DataMember]
		public double? Longitude { get; set; }
	}
}
