/*
 * The world average byte count for one category over the period that begins at StartDate, at the
 * given scale.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract( Namespace = "www.calranex.com/vni/2009/04" )]
	public class CategoryAverage
	{
		[DataMember]
		public TransmissionCategory Category { get; set; }
		[DataMember]
		public DateTime StartDate { get; set; }
		[DataMember]
		public DataPeriod Period { get; set; }
		[DataMember]
		public DataScale Scale { get; set; }
		[DataMember]
		public long WorldAverageBytes { get; set; }

		public override string ToString()
		{
			// Hour periods show the start as a short date and time ("g"); every other period shows
			// only the short date ("d").
			return string.Format( "{0} {1}: {2}", Category, Period == DataPeriod.Hour ? StartDate.ToString( "g" ) : StartDate.ToString( "d" ), WorldAverageBytes );
		}
	}
}
