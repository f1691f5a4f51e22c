/*
 * A PC test result for upload. Unlike TestResult, its Date is a DateTimeOffset, which keeps the
 * sender's UTC offset, and it has no device, location, name or image fields.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[Serializable]
	[DataContract(Namespace = "www.calranex.com/vni/2009/04")]
	public class TestResultPC
	{
		[DataMember]
		public Guid UserId { get; set; }
		[DataMember]
		public DateTimeOffset Date { get; set; }
		[DataMember]
		public Network Network { get; set; }
		[DataMember]
        public double Seconds { get; set; }
		[DataMember]
		public TransmissionCategory Category { get; set; }
		[DataMember]
		public long DataBytes { get; set; }

		public override string ToString()
		{
			return string.Format("{0} ({1}): {2} bytes", Category, Network, DataBytes);
		}
	}
}
