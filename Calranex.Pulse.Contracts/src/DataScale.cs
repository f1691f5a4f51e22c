/*
 * The scale values sent with statistics requests; All is the zero default.
 */
namespace Calranex.Pulse
{
	public enum DataScale
	{
		All = 0,
		Daily,
		Monthly,
		Yearly
	}
}
