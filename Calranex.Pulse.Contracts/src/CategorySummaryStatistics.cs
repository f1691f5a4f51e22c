/*
 * The user's and the world's average, high and low byte counts for one category and period.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "www.calranex.com/vni/2009/04")]
	public class CategorySummaryStatistics
	{
		[DataMember]
		public TransmissionCategory Category { get; set; }
		[DataMember]
        public DataPeriod Period { get; set; }
		[DataMember]
		public long UserAverageBytes { get; set; }
		[DataMember]
		public long UserHighBytes { get; set; }
		[DataMember]
		public long UserLowBytes { get; set; }
		[DataMember]
		public long WorldAverageBytes { get; set; }
		[DataMember]
		public long WorldHighBytes { get; set; }
		[DataMember]
		public long WorldLowBytes { get; set; }

		public override string ToString()
		{
			// Prints the category, then the user and world averages split by a slash; averages of
			// 100 and 250 print as "Email 100/250".
			return string.Format( "{0} {1}/{2}", Category, UserAverageBytes, WorldAverageBytes );
		}
	}
}
