/*
 * The kind of client device; an unset value reads as Other, which is zero.
 */
namespace Calranex.Pulse
{
	public enum DeviceType
	{
		Other = 0,
		iPhone,
		Vista,
		XP,
		BlackBerry,
		WindowsPhone7
	}
}
