/*
 * The request body naming the user and the network type whose bandwidth statistics are wanted.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "")]
	public class BandwidthStatisticsRequest
	{
		[DataMember]
		public Guid UserID { get; set; }
		[DataMember]
		public Network NetworkType { get; set; }
	}
}
