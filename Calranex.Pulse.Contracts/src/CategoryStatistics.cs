/*
 * Holds the user's and the world's byte counts for one category over the period that begins at
 * StartDate. The extensions below shift StartDate by a caller's UTC offset.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "www.calranex.com/vni/2009/04")]
	public class CategoryStatistics
	{
		[DataMember]
		public TransmissionCategory Category { get; set; }
		[DataMember]
		public DateTime StartDate { get; set; }
		[DataMember]
		public DataPeriod Period { get; set; }
		[DataMember]
		public long UserBytes { get; set; }
		[DataMember]
		public long WorldBytes { get; set; }
		[DataMember]
		public long WorldAverageBytes { get; set; }

		public override string ToString()
		{
			return string.Format("{0} {1}", Category, Period == DataPeriod.Hour ? StartDate.ToString("g") : StartDate.ToString("d"));
		}
	}
}
namespace Calranex.Pulse.Extensions
{
	using System.Collections.Generic;
	using System.Linq;

	public static class CategoryStatisticsExtensions
	{
		/// <summary>
		/// Reads the source into an array once, then adds the offset to each StartDate in place, so
		/// the caller's objects change too. With an offset of +02:00, a start of 10:00 becomes
		/// 12:00.
		/// </summary>
		public static IEnumerable<CategoryStatistics> ConvertToLocalTime(this IEnumerable<CategoryStatistics> source, DateTimeOffset offset)
		{
			CategoryStatistics[] stats = source.ToArray();
			foreach (var s in stats)
			{
				s.StartDate += offset.Offset;
			}
			return stats;
		}

		public static IEnumerable<CategoryStatistics> ConvertToLocalDate(this IEnumerable<CategoryStatistics> source, DateTimeOffset offset)
		{
			CategoryStatistics[] stats = source.ToArray();
			foreach (var s in stats)
			{
				DateTimeOffset d = s.StartDate + offset.Offset;
				// Only the calendar day is taken from the shifted value, and the original time of
				// day is kept. So 23:00 with +02:00 becomes 23:00 on the next day.
				s.StartDate = new DateTime(d.Year, d.Month, d.Day, s.StartDate.Hour, s.StartDate.Minute, s.StartDate.Second);
			}
			return stats;
		}
	}
}
