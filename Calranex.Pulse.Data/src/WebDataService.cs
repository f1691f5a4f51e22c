/*
 * Implements the data service by calling a web endpoint at the URI given to the constructor. Each
 * call builds a fresh channel through GetServiceClient, wraps it in DisposableProxy and disposes
 * it when the call returns. The two Async methods copy their arguments into a private holder, run
 * the blocking call on a new thread, and report through the matching Completed event with either
 * the result or the caught exception. Handlers therefore run on that worker thread, not on the
 * caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Description;
using Calranex.Pulse.WebService;

namespace Calranex.Pulse.Data
{
  internal class WebDataService : IDataService
  {
    private string uri;

    public WebDataService(string uri)
    {
      if (uri == null)
        throw new ArgumentNullException("uri");

      // An empty URI is refused here, so a bad address fails at construction rather than when the
      // first channel is built.
      if (uri == "")
        throw new ArgumentException("uri");

      this.uri = uri;
    }

    #region IDataService Members

    public event EventHandler<DataCategoryEventArgs> GetDataCategoriesCompleted;
    public event EventHandler<StatisticsEventArgs> GetStatisticsCompleted;

    public TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest)
    {
      using (DisposableProxy proxy = GetServiceClient())
      {
        return proxy.GetDailyTestResults(resultRequest);
      }
    }

    public BandwidthStatistics[] GetPCBandwidthStatistics(Guid userID)
    {
      using (DisposableProxy proxy = GetServiceClient())
      {
        return proxy.GetPCBandwidthStatistics(userID);
      }
    }

    public Guid CreateUserId(DeviceType device)
    {
      using (DisposableProxy proxy = GetServiceClient())
      {
        return proxy.CreateUserId(device);
      }
    }

    /// <summary>
    /// Sends the PC result array to the service's PC upload operation.
    /// </summary>
    public TestResultResponse UploadTestResults(TestResultPC[] results)
    {
      using (DisposableProxy proxy = GetServiceClient())
      {
        return  proxy.UploadPCTestResults(results);
      }
    }

    public void UploadDNAImage(Guid userId, byte[] image)
    {
      using (DisposableProxy proxy = GetServiceClient())
      {
        proxy.UploadDNAImage(userId, image);
      }
    }

    public IEnumerable<DataCategory> GetDataCategories(DateTime ifNewerThanDate)
    {
      using (DisposableProxy proxy = GetServiceClient())
      {
        return proxy.GetCategories(ifNewerThanDate);
      }
    }

    /// <summary>
    /// Returns at once, and the outcome arrives only through GetDataCategoriesCompleted. If no
    /// handler is attached, the result or error is dropped.
    /// </summary>
    public void GetDataCategoriesAsync(DateTime ifNewerThanDate, object userData)
    {
      Thread workerThread = new Thread(GetDataCategoriesThreadProc);

      GetDataCategoriesThreadData threadData = new GetDataCategoriesThreadData()
      {
        Date = ifNewerThanDate,
        UserData = userData
      };

      workerThread.Start(threadData);
    }

    public Statistics GetStatistics(Guid userId, DataScale scale, DateTime localEnd)
    {

      // Only Local times are accepted, because the DateTimeOffset built next takes its offset from
      // the machine's time zone, so the service always receives the local offset. Utc and
      // Unspecified values throw.
      if (localEnd.Kind != DateTimeKind.Local)
        throw new ArgumentException("localEnd must be a local time", "localEnd");

      DateTimeOffset end = new DateTimeOffset(localEnd);

      using (DisposableProxy proxy = GetServiceClient())
      {
        return proxy.GetCategoryStatistics(userId, end, scale);
      }
    }

    /// <summary>
    /// Validates and converts on the caller's thread, so a non-local time throws here right away
    /// instead of reaching the Completed event.
    /// </summary>
    public void GetStatisticsAsync(Guid userId, DataScale scale, DateTime localEnd, object userData)
    {
      if (localEnd.Kind != DateTimeKind.Local)
        throw new ArgumentException("localEnd must be a local time", "localEnd");

      DateTimeOffset end = new DateTimeOffset(localEnd);

      Thread workerThread = new Thread(GetStatisticsThreadProc);

      GetStatisticsThreadData threadData = new GetStatisticsThreadData()
      {
        Date = end,
        Scale = scale,
        UserId = userId,
        UserData = userData
      };

      workerThread.Start(threadData);
    }

    #endregion

    /// <summary>
    /// Builds a new ChannelFactory for every call, using WebHttpBinding with WebHttpBehavior added
    /// so operations go out as plain HTTP requests. The binding rejects replies larger than 131072
    /// bytes. The channel is wrapped so callers can dispose it in a using block.
    /// </summary>
    private DisposableProxy GetServiceClient()
    {
      EndpointAddress address = new EndpointAddress(uri);

      ChannelFactory<IService> factory = new ChannelFactory<IService>(
        new WebHttpBinding() { MaxReceivedMessageSize = 131072 },
        address);

      factory.Endpoint.Behaviors.Add(new WebHttpBehavior());

      return new DisposableProxy(factory.CreateChannel(address));
    }

    private void OnGetDataCategoriesCompleted(IEnumerable<DataCategory> categories, object userData)
    {
      if (GetDataCategoriesCompleted != null)
        GetDataCategoriesCompleted(this, new DataCategoryEventArgs(categories, userData));
    }

    private void OnGetDataCategoriesCompleted(Exception exception, object userData)
    {
      if (GetDataCategoriesCompleted != null)
        GetDataCategoriesCompleted(this, new DataCategoryEventArgs(exception, userData));
    }

    private void OnGetStatisticsCompleted(Statistics stats, object userData)
    {
      if (GetStatisticsCompleted != null)
        GetStatisticsCompleted(this, new StatisticsEventArgs(stats, userData));
    }

    private void OnGetStatisticsCompleted(Exception exception, object userData)
    {
      if (GetStatisticsCompleted != null)
        GetStatisticsCompleted(this, new StatisticsEventArgs(exception, userData));
    }

    private void GetDataCategoriesThreadProc(object data)
    {
      GetDataCategoriesThreadData threadData = (GetDataCategoriesThreadData)data;

      using (DisposableProxy proxy = GetServiceClient())
      {
        // Exceptions of any type from the remote call are caught and delivered as a failed
        // completion that carries the exception.
        try
        {
          IEnumerable<DataCategory> categories = proxy.GetCategories(threadData.Date);
          OnGetDataCategoriesCompleted(categories, threadData.UserData);
        }
        catch (Exception ex)
        {
          OnGetDataCategoriesCompleted(ex, threadData.UserData);
        }
      }
    }

    private void GetStatisticsThreadProc(object data)
    {
      GetStatisticsThreadData threadData = (GetStatisticsThreadData)data;

      using (DisposableProxy proxy = GetServiceClient())
      {
        try
        {
          Statistics stats = proxy.GetCategoryStatistics(threadData.UserId, threadData.Date, threadData.Scale);
          OnGetStatisticsCompleted(stats, threadData.UserData);
        }
        catch (Exception ex)
        {
          OnGetStatisticsCompleted(ex, threadData.UserData);
        }
      }
    }

    /// <summary>
    /// Carries the arguments and user data across Thread.Start, which passes only a single object
    /// to the thread procedure.
    /// </summary>
    private class GetDataCategoriesThreadData
    {
      public DateTime Date { get; set; }
      public object UserData { get; set; }
    }

    private class GetStatisticsThreadData
    {
      public DateTimeOffset Date {get; set;}
      public Guid UserId { get; set; }
      public DataScale Scale { get; set; }
      public object UserData { get; set; }
    }
  }
}
