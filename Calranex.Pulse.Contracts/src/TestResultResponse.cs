/*
 * The reply to an upload: whether it succeeded, when the reply was made, and details for each
 * item.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "")]
	public class TestResultResponse
	{
		[DataMember]
		public bool RequestSuccessful { get; set; }
		[DataMember]
		public DateTime ResponseDate { get; set; }
		[DataMember]
		public ResponseDetail[] ResponseDetails { get; set; }
	} 
}
