/*
 * Carries one abuse report for the wire: when and by which user it was reported, and the reported
 * result's id, name and image.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract]
	public class AbuseReportDetail
	{
		[DataMember]
		public DateTime DateReported { get; set; }
		[DataMember]
		public byte[] Image { get; set; }
		[DataMember]
		public long MobileResultId { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public Guid ReportingUserId { get; set; }
	}
}
