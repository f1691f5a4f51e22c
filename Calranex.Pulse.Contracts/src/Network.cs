/*
 * The connection type of a test; LAN is zero and is therefore the default.
 */
namespace Calranex.Pulse
{
	public enum Network
	{
		LAN = 0,
		WiFi,
		Cellular,
		EDGE,
		ThreeG,
		Unknown
	}
}
