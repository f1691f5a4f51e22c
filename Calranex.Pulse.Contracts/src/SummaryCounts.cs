/*
 * Groups per-date counts of BlackBerry tests, iPhone tests and tweets into one reply.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract]
	public class SummaryCounts
	{
		[DataMember]
		public DateCount[] BlackBerryTests { get; set; }
		[DataMember]
		public DateCount[] iPhoneTests { get; set; }
		[DataMember]
		public DateCount[] Tweets { get; set; }
	}
}
