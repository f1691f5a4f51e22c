/*
 * The length of a statistics bucket, from an hour up to a year.
 */
namespace Calranex.Pulse
{
	public enum DataPeriod
	{
		Hour = 0,
		Day,
		Month,
		Year
	}
}
