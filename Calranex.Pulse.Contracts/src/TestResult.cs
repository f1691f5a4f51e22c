/*
 * One uploaded or returned test result: the user, the time, the device and network, the category,
 * the bytes moved in the given seconds, a position, and flags for an image and a tweet.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "")]
	public class TestResult
	{
		[DataMember]
		public Guid UserId { get; set; }
		[DataMember]
		public DateTime Date { get; set; }
		[DataMember]
		public DeviceType Device { get; set; }
		[DataMember]
		public bool HasImage { get; set; }
		/// <summary>
		/// EmitDefaultValue=false leaves Name out of the serialized output when it is null.
		/// </summary>
		[DataMember(EmitDefaultValue=false)]
		public string Name { get; set; }
		[DataMember]
		public Network Network { get; set; }
		[DataMember]
		public double Seconds { get; set; }
		[DataMember]
		public TransmissionCategory Category { get; set; }
		[DataMember]
		public long DataBytes { get; set; }
		[DataMember]
		public double Latitude { get; set; }
		[DataMember]
		public double Longitude { get; set; }
		[DataMember]
		public long TestId { get; set; }
		[DataMember]
		public bool Twittered { get; set; }

		public override string ToString()
		{
			// Prints the category, the network in parentheses and the byte count, such as "Video
			// (WiFi): 2048 bytes".
			return string.Format("{0} ({1}): {2} bytes", Category, Network, DataBytes);
		}
	}
}
