// Stand-in for the Pulse web service: the part of its contract that the data library calls, with
// the same name, namespace and web attributes as the client's.
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Calranex.Pulse.Stub
{
    [ServiceContract(Name = "IService", Namespace = "http://tempuri.org/")]
    public interface IService
    {
        [OperationContract]
        [WebGet(BodyStyle = WebMessageBodyStyle.Bare)]
        Guid CreateUserId(DeviceType device);

        [OperationContract]
        [WebInvoke(UriTemplate = "GetDailyTestResults")]
        TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest);

        [OperationContract]
        [WebInvoke]
        BandwidthStatistics[] GetPCBandwidthStatistics(Guid userID);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        DataCategory[] GetCategories(DateTime ifNewerThanDate);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Statistics GetCategoryStatistics(Guid userId, DateTimeOffset endDate, DataScale scale);

        [OperationContract]
        [WebInvoke(UriTemplate = "UploadPCTestResults")]
        TestResultResponse UploadPCTestResults(TestResultPC[] results);
    }
}
