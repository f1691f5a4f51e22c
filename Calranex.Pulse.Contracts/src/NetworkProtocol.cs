/*
 * A transport protocol enum, with TCP as the zero default.
 */
namespace Calranex.Pulse
{
	public enum NetworkProtocol
	{
		TCP = 0,
		UDP
	}
}
