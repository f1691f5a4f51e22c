/*
 * One category's id and name with its total bytes and user count, as returned by
 * GetCategoryTotals.
 */
using System.Runtime.Serialization;

namespace Calranex.Pulse
{
	[DataContract(Namespace = "www.calranex.com/vni/2009/04")]
	public class CategoryTotal
	{
		[DataMember]
		public int CategoryId { get; set; }
		[DataMember]
		public string CategoryName { get; set; }
		[DataMember]
		public long TotalBytes { get; set; }
		[DataMember]
		public int TotalUsers { get; set; }
	}
}
