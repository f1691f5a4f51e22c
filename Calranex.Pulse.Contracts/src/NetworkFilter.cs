/*
 * The network choices for nearby-result queries; Any is the zero default.
 */
namespace Calranex.Pulse
{
	public enum NetworkFilter
	{
		Any = 0,
		WiFi,
		Cellular,
		LAN
	}
}
