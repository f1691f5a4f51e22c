/*
 * The name and image attached to one mobile test result.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract]
	public class MobileResultDetail
	{
		[DataMember]
		public byte[] Image { get; set; }
		[DataMember]
		public string Name { get; set; }
	}
}
