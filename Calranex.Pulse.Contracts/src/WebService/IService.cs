/*
 * Declares the operations of the main web service. They create user ids, serve a sized download,
 * take mobile and PC test uploads, and return results, bandwidth and category statistics, counts
 * and nearby results. Others attach images, names, tweets and abuse reports to a stored test.
 * WebGet operations are HTTP GETs, and WebInvoke ones default to POST with the data in the body.
 * Operations with more than one parameter use the Wrapped body style, because Bare allows only one
 * body parameter.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace Calranex.Pulse.WebService
{
	[ServiceContract]
	public interface IService
	{
		/// <summary>
		/// A GET, so the device comes from the query string; Bare returns the new Guid unwrapped.
		/// </summary>
		[OperationContract]
		[WebGet(BodyStyle = WebMessageBodyStyle.Bare)]
		Guid CreateUserId( DeviceType device );

		/// <summary>
		/// Takes the byte count from the query string and returns the string as bare JSON, not XML.
		/// </summary>
		[OperationContract]
		[WebGet(ResponseFormat=WebMessageFormat.Json,BodyStyle=WebMessageBodyStyle.Bare)]
		string Download(int bytesRequested);

		/// <summary>
		/// The whole results array is the bare request body; the response reports success and gives
		/// details for each item.
		/// </summary>
		[OperationContract]
        [WebInvoke]
		TestResultResponse UploadTestResults( TestResult[] results );

		/// <summary>
		/// The UriTemplate is the address .NET uses anyway; with it, Mono's client sends the
		/// request as the body instead of failing to put it in the query string.
		/// </summary>
		[OperationContract]
        [WebInvoke(UriTemplate = "GetDailyTestResults")]
		TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest);

		[OperationContract]
        [WebInvoke]
		TestResult[] GetRecentTestResults(RecentTestResultRequest resultRequest);

		[OperationContract]
        [WebInvoke]
		BandwidthStatistics[] GetiPhoneBandwidthStatistics(BandwidthStatisticsRequest request);

		[OperationContract]
        [WebInvoke]
		BandwidthStatistics[] GetBlackBerryBandwidthStatistics(BandwidthStatisticsRequest request);

		[OperationContract]
        [WebInvoke]
		BandwidthStatistics[] GetWindowsPhone7BandwidthStatistics(BandwidthStatisticsRequest request);

		[OperationContract]
        [WebInvoke]
		BandwidthStatistics[] GetPCBandwidthStatistics( Guid userID );

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		DataCategory[] GetCategories( DateTime ifNewerThanDate );

		/// <summary>
		/// Three parameters require the Wrapped style. endDate is a DateTimeOffset, so the caller's
		/// UTC offset is sent along with it.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		Statistics GetCategoryStatistics(Guid userId, DateTimeOffset endDate, DataScale scale );

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		CategoryTotal[] GetCategoryTotals( DateTime utcStart, DateTime utcEnd );


		/// <summary>
		/// With one parameter and the default Bare style, the count alone forms the request body.
		/// </summary>
		[OperationContract]
        [WebInvoke]
		TestResult[] GetTopMobileResults(int count);

		[OperationContract]
        [WebInvoke]
		TestResult[] GetTopMobileResultsWithLocation( int count );

		[OperationContract]
        [WebInvoke]
		TestResult[] GetTopMobileResultsToday( int count );

		[OperationContract]
        [WebInvoke]
		TestResult[] GetRecentMobileResults( int count );

		[OperationContract]
        [WebInvoke]
		int GetMobileTestCount( DeviceType device );

		[OperationContract]
        [WebInvoke]
		int GetMobileUserCount( DeviceType device );

		/// <summary>
		/// Two parameters, so Wrapped; the reply is a single average rate for that device and
		/// network.
		/// </summary>
		[OperationContract]
		[WebInvoke(BodyStyle=WebMessageBodyStyle.Wrapped)]
		double GetMobileAverageKbps( DeviceType device, Network network );

		/// <summary>
		/// It has no parameters but is still WebInvoke, so it is called with POST.
		/// </summary>
		[OperationContract]
        [WebInvoke]
		int GetPCUserCount();

		/// <summary>
		/// The UriTemplate is the address .NET uses anyway; with it, Mono's client sends the array
		/// as the body instead of failing to put it in the query string.
		/// </summary>
		[OperationContract]
        [WebInvoke(UriTemplate = "UploadPCTestResults")]
		TestResultResponse UploadPCTestResults( TestResultPC[] results );

		/// <summary>
		/// Sends the image bytes next to the user id in a wrapped body.
		/// </summary>
		[OperationContract]
        [WebInvoke(BodyStyle=WebMessageBodyStyle.Wrapped)]
		void UploadDNAImage( Guid userId, byte[] image );

		/// <summary>
		/// A GET that takes the user id from the path segment after getdna/; UriTemplate path
		/// variables must be strings.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate="getdna/{userId}")]
		byte[] GetDNAImage( string userId );

		/// <summary>
		/// The wrapped body holds a center point, a radius in degrees of latitude and of longitude,
		/// device and network filters, and a count.
		/// </summary>
		[OperationContract]
        [WebInvoke(BodyStyle=WebMessageBodyStyle.Wrapped)]
		MobileResult[] GetNearbyMobileResultsByDate( double latitude, double longitude, double radiusLatitudeDegrees, double radiusLongitudeDegrees, DeviceTypeFilter device, NetworkFilter network, int count );

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        MobileResult[] GetNearbyMobileResultsBySpeed(double latitude, double longitude, double radiusLatitudeDegrees, double radiusLongitudeDegrees, DeviceTypeFilter device, NetworkFilter network, int count);

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		MobileResult[] GetNearbyMobileResultsForUser( Guid userId, double latitude, double longitude, double radiusLatitudeDegrees, double radiusLongitudeDegrees, DeviceTypeFilter device, NetworkFilter network, int count );

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UploadMobileResultImage( Guid userId, long testId, byte[] image );

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void UploadMobileResultName(Guid userId,long testId,string name);

		/// <summary>
		/// One parameter but still Wrapped, so the test id is sent as a named element rather than
		/// as the bare body.
		/// </summary>
		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		MobileResultDetail GetMobileResultDetail( long testId );

		/// <summary>
		/// Sends a user name and password in the body along with the user id, the test id and the
		/// message.
		/// </summary>
		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void TwitterMobileResult( string userName, string password, Guid userId, long testId, string message );

		[OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
		void ReportAbuse(Guid userId, long testId);
	}
}
