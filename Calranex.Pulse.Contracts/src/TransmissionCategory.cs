/*
 * Some names share a value: All and TotalBandwidthPerMinute are 0, VideoSession and Video are 2,
 * and WebBandwidthPerMinute and Browsing are 5.
 */
namespace Calranex.Pulse
{
	public enum TransmissionCategory
	{
		All = 0,
		TotalBandwidthPerMinute = 0,
		VideoBandwidthPerMinute,
		VideoSession,
		DownloadTest,
		UploadTest,
		WebBandwidthPerMinute,
		Video = 2,
		Browsing = 5,
		FileSharing,
		VOIP,
		Gaming,
		SocialMedia,
		Email,
		Collaboration,
		Other
	}
}
