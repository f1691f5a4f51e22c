/*
 * The request body naming the user and how many days of test results to return.
 */
using System;
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "")]
	public class DailyTestResultRequest
	{
		[DataMember]
		public Guid UserID { get; set; }
		[DataMember]
		public int NumberOfDays { get; set; }
	}
}
