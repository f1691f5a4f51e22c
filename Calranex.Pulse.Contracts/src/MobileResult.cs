using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	/// <summary>
	/// Uses the contract default namespace, unlike TestResult.
	/// </summary>
	[DataContract]
	public class MobileResult
	{
		[DataMember]
		public long Id { get; set; }
		[DataMember]
		public Guid UserId { get; set; }
		[DataMember]
		public DateTime Date { get; set; }
		[DataMember]
		public bool HasImage { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public Network NetworkType { get; set; }
		[DataMember]
        public TransmissionCategory TransmissionCategory { get; set; }
		[DataMember]
		public double Seconds { get; set; }
		[DataMember]
		public int Bytes { get; set; }
		[DataMember]
		public double? Latitude { get; set; }
		[DataMember]
		public double? Longitude { get; set; }
		[DataMember]
		public bool Twittered { get; set; }
		
		public double kbps
		{
			// Kilobits per second, with the fraction kept: 1500 bytes in 1 s gives 12, and 100 bytes
			// in 1 s gives 0.8. A zero duration yields 0, not infinity.
			get { return Seconds == 0 ? 0 : Bytes * 8.0 / 1000 / Seconds; }
		}
	}
}
