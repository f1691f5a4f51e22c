using System;
using System.Collections.Generic;

namespace Calranex.Pulse.Data
{
    /// <summary>
    /// Implements a data service that can retrieve statistics asynchronously.
    /// </summary>
    public interface IDataService
    {
        /// <summary>
        /// Raised when GetDataCategoriesAsync completes; userData from the call is passed back in
        /// the arguments.
        /// </summary>
        event EventHandler<DataCategoryEventArgs> GetDataCategoriesCompleted;

        /// <summary>
        /// Raised when GetStatisticsAsync completes, carrying the caller's userData.
        /// </summary>
        event EventHandler<StatisticsEventArgs> GetStatisticsCompleted;

        /// <summary>
        /// Returns the daily results the service finds for the request.
        /// </summary>
        TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest);
        BandwidthStatistics[] GetPCBandwidthStatistics(Guid userID);

        /// <summary>
        /// Creates an ID for the given device type; callers pass it as userId to the other methods.
        /// </summary>
        Guid CreateUserId(DeviceType device);

        /// <summary>
        /// Returns the data categories in use.
        /// 
        /// </summary>
        /// <param name="ifNewerThanDate">If the result date can't be determined or is not after the 
        /// requested date, no data is returned.</param>
        /// <returns>The data categories.</returns>
        IEnumerable<DataCategory> GetDataCategories(DateTime ifNewerThanDate);
        
        /// <summary>
        /// Gets the data categories asynchronously. The asynchronous version of GetDataCategories.
        /// See DataCategoryEventArgs for when the event happens.
        /// </summary>
        /// <param name="ifNewerThanDate">The date to use to determine whether there
        /// are newer categories.</param>
        /// <param name="userData">Arbitrary data that will be passed in the event.</param>
        void GetDataCategoriesAsync(DateTime ifNewerThanDate, System.Object userData);

        /// <summary>
        /// Gets statistics for all test categories for a time period.  Included in the result
        /// is summary information about how many test results were used for the computation.
        /// </summary>
        /// <param name="userId">The user ID to use.</param>
        /// <param name="scale">The time period to use.</param>
        /// <param name="localEnd">The end of the time period to use. The beginning of the
        /// time period is determined based on the end.
        /// </param>
        /// <returns>Category and summary statistics.</returns>
        Statistics GetStatistics(Guid userId, DataScale scale, DateTime localEnd);

        /// <summary>
        /// Gets statistics for all test categories asynchronously. The asynchronous version of
        /// GetStatistics. See StatisticsEventArgs for when this event happens.
        /// </summary>
        /// <param name="userId">The user ID to use.</param>
        /// <param name="scale">The time period to use.</param>
        /// <param name="localEnd">The end of the time period to use. The beginning of the
        /// time period is determined based on the end.
        /// </param>
        /// <param name="userData">Arbitrary data that will be passed in the event.</param>
        void GetStatisticsAsync(
                    Guid userId,
                    DataScale scale,
                    DateTime localEnd,
                    System.Object userData);

        /// <summary>
        /// Returns a response reporting whether the upload succeeded, with per-item details.
        /// </summary>
        TestResultResponse UploadTestResults(TestResultPC[] results);

        /// <summary>
        /// No result is returned; failure is reported only through exceptions.
        /// </summary>
        void UploadDNAImage(Guid userId, byte[] image);
    }
}
