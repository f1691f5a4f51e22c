/*
 * Pairs a date with a count; SummaryCounts holds arrays of these.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract]
	public class DateCount
	{
		[DataMember]
		public DateTime Date { get; set; }
		[DataMember]
		public int Count { get; set; }
	}
}
