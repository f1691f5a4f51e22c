/*
 * The device choices for nearby-result queries; Any is the zero default.
 */
namespace Calranex.Pulse
{
	public enum DeviceTypeFilter
	{
		Any = 0,
		iPhone,
		BlackBerry,
		AnyMobileDevice,
		XP,
		Vista,
		Windows7,
		AnyPC,
		WindowsPhone7
	}
}
