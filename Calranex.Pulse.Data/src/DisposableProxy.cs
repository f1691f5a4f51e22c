using System;
using Calranex.Pulse.WebService;

namespace Calranex.Pulse.Data
{
  /// <summary>
  /// Wraps a service channel so it can be used in a using block; every IService member forwards
  /// unchanged to the wrapped channel.
  /// </summary>
  internal class DisposableProxy : IDisposable, IService
  {
    private IService service;

    /// <summary>
    /// The channel must also implement IDisposable, which channels from ChannelFactory do; this is
    /// checked here so Dispose can cast without failing.
    /// </summary>
    public DisposableProxy(IService service)
    {
      if (service == null)
        throw new ArgumentNullException("service");

      if (!(service is IDisposable))
        throw new ArgumentException("service");

      this.service = service;
    }

    #region IDisposable Members

    /// <summary>
    /// Disposing closes the wrapped channel; the proxy must not be used afterwards.
    /// </summary>
    public void Dispose()
    {
      ((IDisposable)service).Dispose();
    }

    #endregion

    #region IService Members

    public Guid CreateUserId(DeviceType device)
    {
      return service.CreateUserId(device);
    }

    public string Download(int bytesRequested)
    {
      return service.Download(bytesRequested);
    }

    public TestResultResponse UploadTestResults(TestResult[] results)
    {
      return service.UploadTestResults(results);
    }

    public TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest)
    {
      return service.GetDailyTestResults(resultRequest);
    }

    public TestResult[] GetRecentTestResults(RecentTestResultRequest resultRequest)
    {
      return service.GetRecentTestResults(resultRequest);
    }

    public BandwidthStatistics[] GetiPhoneBandwidthStatistics(BandwidthStatisticsRequest request)
    {
      return service.GetiPhoneBandwidthStatistics(request);
    }

    public BandwidthStatistics[] GetBlackBerryBandwidthStatistics(BandwidthStatisticsRequest request)
    {
      return service.GetBlackBerryBandwidthStatistics(request);
    }

    public BandwidthStatistics[] GetWindowsPhone7BandwidthStatistics(BandwidthStatisticsRequest request)
    {
      return service.GetWindowsPhone7BandwidthStatistics(request);
    }

    public BandwidthStatistics[] GetPCBandwidthStatistics(Guid userID)
    {
      return service.GetPCBandwidthStatistics(userID);
    }

    public DataCategory[] GetCategories(DateTime ifNewerThanDate)
    {
      return service.GetCategories(ifNewerThanDate);
    }

    public Statistics GetCategoryStatistics(Guid userId, DateTimeOffset endDate, DataScale scale)
    {
      return service.GetCategoryStatistics(userId, endDate, scale);
    }

    public CategoryTotal[] GetCategoryTotals(DateTime utcStart, DateTime utcEnd)
    {
      return service.GetCategoryTotals(utcStart, utcEnd); 
    }

    public TestResult[] GetTopMobileResults(int count)
    {
      return service.GetTopMobileResults(count);
    }

    public TestResult[] GetTopMobileResultsWithLocation(int count)
    {
      return service.GetTopMobileResultsWithLocation(count);
    }

    public TestResult[] GetTopMobileResultsToday(int count)
    {
      return service.GetTopMobileResultsToday(count);
    }

    public TestResult[] GetRecentMobileResults(int count)
    {
      return service.GetRecentMobileResults(count);
    }

    public int GetMobileTestCount(DeviceType device)
    {
      return service.GetMobileTestCount(device);
    }

    public int GetMobileUserCount(DeviceType device)
    {
      return service.GetMobileUserCount(device);
    }

    public double GetMobileAverageKbps(DeviceType device, Network network)
    {
      return service.GetMobileAverageKbps(device, network);
    }

    public int GetPCUserCount()
    {
      return service.GetPCUserCount();
    }

    public byte[] GetDNAImage(string userId)
    {
      return service.GetDNAImage(userId);
    }

    public TestResultResponse UploadPCTestResults(TestResultPC[] results)
    {
      return service.UploadPCTestResults(results);
    }

    public void UploadDNAImage(Guid userId, byte[] image)
    {
      service.UploadDNAImage(userId, image);
    }

    /// <summary>
    /// Retrieves test results that are near to the given coordinate and returns the tests in by date order.
    /// </summary>
    /// <param name="latitude">The latitude of the center of the location area to be queried.</param>
    /// <param name="longitude">The longitude of the center of the location area to be queried.</param>
    /// <param name="radiusLatitudeDegrees">The distance north and south of the center location to be queried in degrees.</param>
    /// <param name="radiusLongitudeDegrees">The distance east and west of the center location to be queried in degrees.</param>
    /// <param name="device">The type of device to return.</param>
    /// <param name="network">The type of network to return, e.g. 3G or WiFi.</param>
    /// <param name="count">The maximum number of test results to return.</param>
    public MobileResult[] GetNearbyMobileResultsByDate(
      double latitude,
      double longitude,
      double radiusLatitudeDegrees,
      double radiusLongitudeDegrees,
      DeviceTypeFilter device,
      NetworkFilter network,
      int count)
    {

      return service.GetNearbyMobileResultsByDate(
        latitude,
        longitude,
        radiusLatitudeDegrees,
        radiusLongitudeDegrees,
        device,
        network,
        count);
    }

    /// <summary>
    /// Retrieves test results that are near to the given coordinate and returns them in order of download speed.
    /// </summary>
    /// <param name="latitude">The latitude of the center of the location area to be queried.</param>
    /// <param name="longitude">The longitude of the center of the location area to be queried.</param>
    /// <param name="radiusLatitudeDegrees">The distance north and south of the center location to be queried in degrees.</param>
    /// <param name="radiusLongitudeDegrees">The distance east and west of the center location to be queried in degrees.</param>
    /// <param name="device">The type of device to return.</param>
    /// <param name="network">The type of network to return, e.g. 3G or WiFi.</param>
    /// <param name="count">The maximum number of test results to return.</param>
    public MobileResult[] GetNearbyMobileResultsBySpeed(
      double latitude,
      double longitude,
      double radiusLatitudeDegrees,
      double radiusLongitudeDegrees,
      DeviceTypeFilter device,
      NetworkFilter network,
      int count)
    {

      return service.GetNearbyMobileResultsBySpeed(
        latitude,
        longitude,
        radiusLatitudeDegrees,
        radiusLongitudeDegrees,
        device,
        network,
        count);
    }

    /// <summary>
    /// Retrieves test results of a particular user.
    /// </summary>
    /// <param name="userId">Identifies the user whose results are to be returned.</param>
    /// <param name="latitude">The latitude of the center of the location area to be included in the result.</param>
    /// <param name="longitude">The longitude of the center of the location area to be included in the result.</param>
    /// <param name="radiusLatitudeDegrees">The distance north and south of the center location to be queried in degrees.</param>
    /// <param name="radiusLongitudeDegrees">The distance east and west of the center location to be queried in degrees.</param>
    /// <param name="device">The type of device to return.</param>
    /// <param name="network">The type of network to return, e.g. 3G or WiFi.</param>
    /// <param name="count">The maximum number of test results to return.</param>
    public MobileResult[] GetNearbyMobileResultsForUser(
      Guid userId,
      double latitude,
      double longitude,
      double radiusLatitudeDegrees,
      double radiusLongitudeDegrees,
      DeviceTypeFilter device,
      NetworkFilter network,
      int count)
    {

      return service.GetNearbyMobileResultsForUser(
        userId,
        latitude,
        longitude,
        radiusLatitudeDegrees,
        radiusLongitudeDegrees,
        device,
        network,
        count);
    }

    public void UploadMobileResultImage(Guid userId, long testId, byte[] image)
    {
      service.UploadMobileResultImage(userId, testId, image);
    }

    public void UploadMobileResultName(Guid userId, long testId, string name)
    {
      service.UploadMobileResultName(userId, testId, name);
    }

    public MobileResultDetail GetMobileResultDetail(long testId)
    {
      return service.GetMobileResultDetail(testId);
    }

    /// <summary>
    /// Forwards the credentials as given to the service.
    /// </summary>
    public void TwitterMobileResult(string userName, string password, Guid userId, long testId, string message)
    {
      service.TwitterMobileResult(userName, password, userId, testId, message);
    }

    public void ReportAbuse(Guid userId, long testId)
    {
      service.ReportAbuse(userId, testId);
    }

    #endregion
  }
}
