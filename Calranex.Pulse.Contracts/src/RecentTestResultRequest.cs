/*
 * The request body for a user's most recent test results: how many to return, and on which network
 * type.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "")]
	public class RecentTestResultRequest
	{
		[DataMember]
		public Guid UserID { get; set; }
		[DataMember]
		public int NumberOfResults { get; set; }
		[DataMember]
		public Network NetworkType { get; set; }
	}
}
