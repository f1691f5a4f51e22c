/*
 * Serves data from a local XML file instead of the remote service, for use in tests. XmlFileReader
 * and XmlDataLoader load the file into a PulseTestData held in one field. GetDataCategories fills
 * that field once and reuses it, while GetStatistics reloads and replaces it on every call. Each
 * asynchronous call starts a new thread that sleeps for AsyncDelay, runs the matching synchronous
 * method and raises the completion event on that thread, carrying either the result or the caught
 * exception. Until FileName is set, every data request comes back empty, and calls that upload or
 * create data store nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Calranex.Pulse.Data
{
    /// <summary>
    /// Implements a TestDataService that gets data from a test XML file. The user ID is
    /// ignored.
    /// </summary>
    internal class TestDataService : ITestDataService
    {
        /// <summary>
        /// Stays null until the setter runs; while it is null, GetData returns null and reads give
        /// empty results.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Shared by the synchronous methods and the worker threads, and written by both
        /// GetDataCategories and GetStatistics.
        /// </summary>
        private PulseTestData testData;
        /// <summary>
        /// Defaults to zero, so asynchronous calls complete without a pause unless this is set.
        /// </summary>
        private TimeSpan asyncDelay;

        #region ITestDataService Members

        public TimeSpan AsyncDelay
        {
            get { return asyncDelay; }
            // Zero is accepted and only negative spans throw. The worker later truncates the delay
            // to whole milliseconds, so 1.9 ms sleeps for 1 ms.
            set
            {
                if (value.TotalSeconds < 0.0)
                {
                    throw new ArgumentOutOfRangeException("AsyncDelay");
                }

                asyncDelay = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            // Null and empty names throw, while a whitespace-only name is accepted. Setting a new
            // name does not drop data that GetDataCategories has already cached.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FileName");
                }
                
                if (value == "")
                {
                    throw new ArgumentException("FileName");
                }

                fileName = value;
            }
        }

        public event EventHandler<DataCategoryEventArgs> GetDataCategoriesCompleted;

        public event EventHandler<StatisticsEventArgs> GetStatisticsCompleted;

        /// <summary>
        /// The request is ignored and the result is always an empty array.
        /// </summary>
        public TestResult[] GetDailyTestResults(DailyTestResultRequest resultRequest)
        {
            return new TestResult[] {};
        }

        public BandwidthStatistics[] GetPCBandwidthStatistics(Guid userID)
        {
            return new BandwidthStatistics[] { };
        }

        /// <summary>
        /// Each call returns a fresh random GUID and nothing records it, so the same device gets a
        /// different ID every time.
        /// </summary>
        public Guid CreateUserId(DeviceType device)
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Reports success stamped with the current UTC time and no details; the uploaded results
        /// are discarded.
        /// </summary>
        public TestResultResponse UploadTestResults(TestResultPC[] results)
        {
            return new TestResultResponse
            {
                RequestSuccessful = true,
                ResponseDate = DateTime.UtcNow,
                ResponseDetails = new ResponseDetail[] { }
            };
        }

        public void UploadDNAImage(Guid userId, byte[] image)
        {
        }

        /// <summary>
        /// The date filter is ignored. The first call that finds a file name loads it, and later
        /// calls return the same categories until GetStatistics replaces the cached data.
        /// </summary>
        public IEnumerable<DataCategory> GetDataCategories(DateTime ifNewerThanDate)
        {
            if (testData == null)
            {
                testData = GetData();
            }

            if (testData == null)
            {
                return new DataCategory[] {};
            }

            return testData.Categories;
        }

        /// <summary>
        /// Nothing is validated here, so any load error reaches subscribers through the completion
        /// event rather than this caller.
        /// </summary>
        public void GetDataCategoriesAsync(DateTime ifNewerThanDate, object userData)
        {
            Thread thread = new Thread(new ParameterizedThreadStart(GetDataCategoriesThreadProc));
            thread.Start(new CatsThreadData
            {
                date = ifNewerThanDate,
                userData = userData
            });
        }

        /// <summary>
        /// Only the kind of localEnd is checked; neither its value nor userId affects the result.
        /// </summary>
        public Statistics GetStatistics(Guid userId, DataScale scale, DateTime localEnd)
        {
            if (localEnd.Kind != DateTimeKind.Local)
            {
                throw new ArgumentException("localEnd must be a local time", "localEnd");
            }

            // The file is reloaded on every call, so edits to it show up in the next request, and
            // the reloaded data also replaces what GetDataCategories serves.
            testData = GetData();

            if (testData == null)
            {
                return new Statistics();
            }

            Statistics results = new Statistics();
            List<CategoryStatistics> stats = new List<CategoryStatistics>();
            
            // Any other DataScale value throws; when this runs on a worker thread, the exception
            // reaches subscribers through the event.
            switch (scale)
            {
                case DataScale.Daily:
                    stats.AddRange(testData.DailyResults);
                    break;
                case DataScale.Monthly:
                    stats.AddRange(testData.MonthlyResults);
                    break;
                case DataScale.Yearly:
                    stats.AddRange(testData.YearlyResults);
                    break;
                default:
                    throw new ArgumentException("scale");
            }

            results.Values = stats.ToArray();
            // Grouping is by category; first supplies the period for the summary, falling back to
            // Day if a group were empty.
            var groups = from v in stats
                         group v by v.Category into g
                         select new { c = g, first = g.FirstOrDefault() };
            // Averages are cast to long, which truncates: UserBytes values of 100 and 101 average
            // 100.5 and give 100. A category seen only once gets the same average, high and low.
            var summaries = from g in groups
                            select new CategorySummaryStatistics()
                            {
                                Category = g.c.Key,
                                Period = (g.first == null) ? DataPeriod.Day : g.first.Period,
                                UserAverageBytes = (long)g.c.Average(s => s.UserBytes),
                                UserHighBytes = g.c.Max(s => s.UserBytes),
                                UserLowBytes = g.c.Min(s => s.UserBytes),
                                WorldAverageBytes = (long)g.c.Average(s => s.WorldAverageBytes),
                                WorldHighBytes = g.c.Max(s => s.WorldAverageBytes),
                                WorldLowBytes = g.c.Min(s => s.WorldAverageBytes)
                            };

            results.Summaries = summaries.ToArray();
            return results;
        }

        public void GetStatisticsAsync(Guid userId, DataScale scale, DateTime localEnd, object userData)
        {
            // Checked on the calling thread, so a wrong kind throws here instead of arriving
            // through GetStatisticsCompleted.
            if (localEnd.Kind != DateTimeKind.Local)
            {
                throw new ArgumentException("localEnd must be a local time", "localEnd");
            }

            // Each call gets its own foreground thread. Several calls can run at once and finish
            // in any order, so userData is how callers match events to requests.
            Thread thread = new Thread(new ParameterizedThreadStart(GetStatisticsThreadProc));
            thread.Start(new StatsThreadData
            {
                end = localEnd,
                scale = scale,
                user = userId,
                userData = userData
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new PulseTestData on every call; it returns null only when no file name has
        /// been set.
        /// </summary>
        private PulseTestData GetData()
        {
            if (fileName == null)
            {
                return null;
            }

            PulseTestData testData = new PulseTestData();
            XmlFileReader reader = new XmlFileReader(fileName);
            XmlDataLoader loader = new XmlDataLoader(reader);
            loader.Load(testData);
            return testData;
        }

        /// <summary>
        /// Raised on the worker thread, so subscribers that touch UI state must marshal back to it
        /// themselves.
        /// </summary>
        private void OnGetDataCategoriesCompleted(IEnumerable<DataCategory> categories, object userData)
        {
            if (GetDataCategoriesCompleted != null)
            {
                GetDataCategoriesCompleted(this, new DataCategoryEventArgs(categories, userData));
            }
        }

        private void OnGetStatisticsCompleted(Statistics results, object userData)
        {
            if (GetStatisticsCompleted != null)
            {
                GetStatisticsCompleted(this, new StatisticsEventArgs(results, userData));
            }
        }

        /// <summary>
        /// Sleeps before doing any work, so AsyncDelay adds directly to the time until the event
        /// fires.
        /// </summary>
        private void GetDataCategoriesThreadProc(object data)
        {
            CatsThreadData threadData = (CatsThreadData)data;
            Thread.Sleep((int)asyncDelay.TotalMilliseconds);
            // A file that cannot be read is passed to subscribers as an error result instead of
            // escaping the worker thread.
            try
            {
                OnGetDataCategoriesCompleted(GetDataCategories(threadData.date), threadData.userData);
            }
            catch (Exception ex)
            {
                if (GetDataCategoriesCompleted != null)
                    GetDataCategoriesCompleted(this, new DataCategoryEventArgs(ex, threadData.userData));
            }
        }

        private void GetStatisticsThreadProc(object data)
        {
            StatsThreadData threadData = (StatsThreadData)data;
            Thread.Sleep((int)asyncDelay.TotalMilliseconds);
            // The try also covers the subscribers' handlers, so an exception thrown by a handler
            // is caught as well and fires the event a second time, now carrying that exception.
            try
            {
                OnGetStatisticsCompleted(GetStatistics(threadData.user, threadData.scale, threadData.end), threadData.userData);
            }
            catch (Exception ex)
            {
                if (GetStatisticsCompleted != null)
                    GetStatisticsCompleted(this, new StatisticsEventArgs(ex, threadData.userData));
            }
        }
        #endregion

        #region Private Types

        /// <summary>
        /// Bundles both arguments into the single object that a ParameterizedThreadStart accepts.
        /// </summary>
        private class CatsThreadData
        {
            public DateTime date;
            public object userData;
        }

        /// <summary>
        /// Plays the same role for the statistics call, with each field copied from the caller's
        /// arguments.
        /// </summary>
        private class StatsThreadData
        {
            public Guid user;
            public DataScale scale;
            public DateTime end;
            public object userData;
        }

        #endregion
    }
}
