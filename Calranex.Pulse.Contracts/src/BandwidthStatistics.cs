/*
 * Summarises many tests on one network and in one transmission category: the average, maximum and
 * minimum rate and byte count, and how many tests were counted.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	/// <summary>
	/// An empty contract namespace serializes these elements with no XML namespace, unlike the
	/// category statistics types.
	/// </summary>
	[DataContract(Namespace = "")]
	public class BandwidthStatistics
	{
		[DataMember]
		public bool GlobalStatistics { get; set; }
		[DataMember]
		public Network Network { get; set; }
		[DataMember]
		public TransmissionCategory Category { get; set; }
		[DataMember]
		public double AveragekBPS { get; set; }
		[DataMember]
		public double MaximumkBPS { get; set; }
		[DataMember]
		public double MinimumkBPS { get; set; }
		[DataMember]
		public long AverageBytes { get; set; }
		[DataMember]
		public long MaximumBytes { get; set; }
		[DataMember]
		public long MinimumBytes { get; set; }
		[DataMember]
		public long TestCount { get; set; }
	}
}
