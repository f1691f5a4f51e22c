/*
 * Bundles the statistics reply: per-category summaries, per-period values, and the world averages
 * of earlier periods.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "www.calranex.com/vni/2009/04")]
	public class Statistics
	{
		[DataMember]
		public CategorySummaryStatistics[] Summaries { get; set; }
		[DataMember]
		public CategoryStatistics[] Values { get; set; }
		[DataMember]
		public CategoryAverage[] PreviousAverages { get; set; }
	}
}
