/*
 * One item of an upload response: the item's id, a description and a stack trace.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "")]
	public class ResponseDetail
	{
		[DataMember]
		public int ItemID { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public string StackTrace { get; set; }
	}
}
