/*
 * Wraps a WCF client channel for the remote service contract IService and exposes each contract
 * operation as a plain method. Each constructor hands its arguments to ClientBase, which takes the
 * binding and address from the application's endpoint configuration or from the values given.
 * Every operation method reads base.Channel, which ClientBase creates on first use and then
 * reuses, and forwards its arguments unchanged. The result, any service fault and any
 * communication error reach the caller just as the channel produces them. The caller owns the
 * instance and must close or abort it once its calls are done.
 */
using System;
using System.ServiceModel;
using Calranex.Pulse.WebService;

namespace Calranex.Pulse
{
    /// <summary>
    /// The class implements IService as well as deriving from ClientBase, so an instance can be
    /// passed wherever the contract is expected and every call goes straight to the remote
    /// endpoint.
    /// </summary>
    internal class ServiceClient : ClientBase<IService>, IService

    {
        /// <summary>
        /// Uses the endpoint configuration named WebHttpBinding_IService, so the application
        /// configuration must contain an endpoint with that name or creating the client fails.
        /// </summary>
        public ServiceClient()
            : base("WebHttpBinding_IService")
        {
        }

        /// <summary>
        /// Takes both the binding and the address from the named endpoint configuration.
        /// </summary>
        public ServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Takes the binding from the named configuration but replaces its address with the given
        /// URI string.
        /// </summary>
        public ServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Bypasses configuration entirely: the binding and address come from code, for callers
        /// that build the endpoint at run time.
        /// </summary>
        public ServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Asks the service to issue a new user identifier for the device type; nothing is
        /// generated or cached locally.
        /// </summary>
        public Guid CreateUserId(DeviceType device)
        {
            return base.Channel.CreateUserId(device);
        }

        /// <summary>
        /// bytesRequested is passed through without any range check on this side.
        /// </summary>
        public String Download(Int32 bytesRequested)
        {
            return base.Channel.Download(bytesRequested);
        }

        public TestResultResponse UploadTestResults(TestResult[] results)
        {
            return base.Channel.UploadTestResults(results);
        }

        public TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest)
        {
            return base.Channel.GetDailyTestResults(resultRequest);
        }

        public TestResult[] GetRecentTestResults(RecentTestResultRequest resultRequest)
        {
            return base.Channel.GetRecentTestResults(resultRequest);
        }

        /// <summary>
        /// The device-specific bandwidth calls take a request object, except the PC variant below,
        /// which takes only the user ID.
        /// </summary>
        public BandwidthStatistics[] GetiPhoneBandwidthStatistics(BandwidthStatisticsRequest request)
        {
            return base.Channel.GetiPhoneBandwidthStatistics(request);
        }

        public BandwidthStatistics[] GetPCBandwidthStatistics(System.Guid userID)
        {
            return base.Channel.GetPCBandwidthStatistics(userID);
        }

        public BandwidthStatistics[] GetBlackBerryBandwidthStatistics(BandwidthStatisticsRequest request)
        {
            return base.Channel.GetBlackBerryBandwidthStatistics(request);
        }

        public BandwidthStatistics[] GetWindowsPhone7BandwidthStatistics(BandwidthStatisticsRequest request)
        {
            return base.Channel.GetWindowsPhone7BandwidthStatistics(request);
        }

        /// <summary>
        /// The date is sent as given; this wrapper does no comparison of dates itself.
        /// </summary>
        public DataCategory[] GetCategories(DateTime ifNewerThanDate)
        {
            return base.Channel.GetCategories(ifNewerThanDate);
        }

        /// <summary>
        /// The end date is a DateTimeOffset here, so its offset travels to the service, unlike the
        /// plain DateTime values of GetCategoryTotals.
        /// </summary>
        public Statistics GetCategoryStatistics(Guid userId, DateTimeOffset endDate, DataScale scale)
        {
            return base.Channel.GetCategoryStatistics(userId, endDate, scale);
        }

        public CategoryTotal[] GetCategoryTotals(DateTime utcStart, DateTime utcEnd)
        {
            return base.Channel.GetCategoryTotals(utcStart, utcEnd);
        }

        public TestResult[] GetTopMobileResults(Int32 count)
        {
            return base.Channel.GetTopMobileResults(count);
        }

        public TestResult[] GetTopMobileResultsWithLocation(Int32 count)
        {
            return base.Channel.GetTopMobileResultsWithLocation(count);
        }

        public TestResult[] GetTopMobileResultsToday(Int32 count)
        {
            return base.Channel.GetTopMobileResultsToday(count);
        }

        public TestResult[] GetRecentMobileResults(Int32 count)
        {
            return base.Channel.GetRecentMobileResults(count);
        }

        public Int32 GetMobileTestCount(DeviceType device)
        {
            return base.Channel.GetMobileTestCount(device);
        }

        public Int32 GetMobileUserCount(DeviceType device)
        {
            return base.Channel.GetMobileUserCount(device);
        }

        public Double GetMobileAverageKbps(DeviceType device, Network network)
        {
            return base.Channel.GetMobileAverageKbps(device, network);
        }

        public Int32 GetPCUserCount()
        {
            return base.Channel.GetPCUserCount();
        }

        public Byte[] GetDNAImage(System.String userId)
        {
            return base.Channel.GetDNAImage(userId);
        }

        public TestResultResponse UploadPCTestResults(TestResultPC[] results)
        {
            return base.Channel.UploadPCTestResults(results);
        }

        /// <summary>
        /// Void operations return no status, so a failed call shows up only as an exception thrown
        /// by the channel.
        /// </summary>
        public void UploadDNAImage(Guid userId, byte[] image)
        {
            base.Channel.UploadDNAImage(userId, image);
        }

        /// <summary>
        /// The nearby queries describe the search area as a centre point plus separate latitude and
        /// longitude radii in degrees, all forwarded without validation.
        /// </summary>
        public MobileResult[] GetNearbyMobileResultsByDate(Double latitude, Double longitude, Double radiusLatitudeDegrees, Double radiusLongitudeDegrees, DeviceTypeFilter device, NetworkFilter network, Int32 count)
        {
            return base.Channel.GetNearbyMobileResultsByDate(latitude, longitude, radiusLatitudeDegrees, radiusLongitudeDegrees, device, network, count);
        }

        public MobileResult[] GetNearbyMobileResultsBySpeed(Double latitude, Double longitude, Double radiusLatitudeDegrees, Double radiusLongitudeDegrees, DeviceTypeFilter device, NetworkFilter network, Int32 count)
        {
            return base.Channel.GetNearbyMobileResultsBySpeed(latitude, longitude, radiusLatitudeDegrees, radiusLongitudeDegrees, device, network, count);
        }

        public MobileResult[] GetNearbyMobileResultsForUser(Guid userId, Double latitude, Double longitude, Double radiusLatitudeDegrees, Double radiusLongitudeDegrees, DeviceTypeFilter device, NetworkFilter network, Int32 count)
        {
            return base.Channel.GetNearbyMobileResultsForUser(userId, latitude, longitude, radiusLatitudeDegrees, radiusLongitudeDegrees, device, network, count);
        }

        public void UploadMobileResultImage(Guid userId, Int64 testId, byte[] image)
        {
            base.Channel.UploadMobileResultImage(userId, testId, image);
        }

        public void UploadMobileResultName(Guid userId, Int64 testId, System.String name)
        {
            base.Channel.UploadMobileResultName(userId, testId, name);
        }

        public MobileResultDetail GetMobileResultDetail(Int64 testId)
        {
            return base.Channel.GetMobileResultDetail(testId);
        }

        /// <summary>
        /// The credentials and message are forwarded as ordinary parameters; nothing is done with
        /// them locally.
        /// </summary>
        public void TwitterMobileResult(System.String userName, System.String password, Guid userId, Int64 testId, System.String message)
        {
            base.Channel.TwitterMobileResult(userName, password, userId, testId, message);
        }

        public void ReportAbuse(Guid userId, long testId)
        {
            base.Channel.ReportAbuse(userId, testId);
        }
    }
}
