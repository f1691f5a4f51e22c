/*
 * Runs the data library against the service that DataServiceFactory gives and against the
 * file-based TestDataService. DataLibraryTests uploads results for two new users and checks the
 * statistics, daily results and bandwidth figures computed from them. It also checks the date
 * filter on categories and the completed events of the asynchronous calls, including errors from
 * an address where no server is expected. TestDataServiceTests writes its own data file and checks
 * how TestDataService folds the stored results for each scale.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Calranex.Pulse.Data;
using Xunit;

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// xUnit runs the test classes of one collection one at a time rather than in parallel.
    /// </summary>
    [Collection("StandIn")]
    public class DataLibraryTests
    {
        /// <summary>
        /// The start of the local hour that held the time five minutes ago. Results at it and one
        /// minute later lie at least four minutes before now, inside a daily window ending now, and
        /// within one hour.
        /// </summary>
        static readonly DateTimeOffset Minute = new DateTimeOffset(DateTime.Now.AddMinutes(-5).Date.AddHours(DateTime.Now.AddMinutes(-5).Hour));

        static TestResultPC Result(Guid user, TransmissionCategory category, long bytes, int minutesLater = 0)
        {
            // Every result is a 60-second LAN test, so its rate is bytes * 8 / 1000 / 60 kbps.
            return new TestResultPC { UserId = user, Date = Minute.AddMinutes(minutesLater), Network = Network.LAN, Seconds = 60, Category = category, DataBytes = bytes };
        }

        [Fact]
        public void StatisticsAreComputedFromUploadedResults()
        {
            IDataService service = DataServiceFactory.GetDataService();
            Guid me = service.CreateUserId(DeviceType.Vista), other = service.CreateUserId(DeviceType.XP);
            Assert.NotEqual(me, other);

            // The first user uploads 600 and 1200 bytes a minute apart, the second user 1000 in
            // the same hour.
            Assert.True(service.UploadTestResults(new[] { Result(me, TransmissionCategory.Collaboration, 600), Result(me, TransmissionCategory.Collaboration, 1200, 1) }).RequestSuccessful);
            Assert.True(service.UploadTestResults(new[] { Result(other, TransmissionCategory.Collaboration, 1000) }).RequestSuccessful);

            Statistics stats = service.GetStatistics(me, DataScale.Daily, DateTime.Now);
            CategoryStatistics hour = stats.Values.Single(v => v.Category == TransmissionCategory.Collaboration);
            Assert.Equal(DataPeriod.Hour, hour.Period);
            // One hourly value: 600 + 1200 = 1800 for this user and 2800 for both users, and 2800
            // shared by two users gives 1400.
            Assert.Equal(1800, hour.UserBytes);
            Assert.Equal(2800, hour.WorldBytes);
            Assert.Equal(1400, hour.WorldAverageBytes);
            // With one hour in the window, the summary's average is that hour's 1800.
            Assert.Equal(1800, stats.Summaries.Single(s => s.Category == TransmissionCategory.Collaboration).UserAverageBytes);

            TestResult[] daily = service.GetDailyTestResults(new DailyTestResultRequest { UserID = me, NumberOfDays = 1 });
            Assert.Equal(new long[] { 600, 1200 }, daily.Select(r => r.DataBytes).OrderBy(b => b).ToArray());
            // Each result carries the device given when the user was created.
            Assert.All(daily, r => Assert.Equal(DeviceType.Vista, r.Device));

            BandwidthStatistics mine = service.GetPCBandwidthStatistics(me).Single(b => !b.GlobalStatistics && b.Category == TransmissionCategory.Collaboration);
            // (600 + 1200) / 2 = 900, and the highest rate is 1200 bytes in 60 s, 0.16 kbps,
            // compared to six decimal places.
            Assert.Equal(900, mine.AverageBytes);
            Assert.Equal(1200 * 8 / 1000.0 / 60, mine.MaximumkBPS, 6);
            Assert.Equal(2, mine.TestCount);
        }

        [Fact]
        public void CategoriesComeOnlyWhenNewer()
        {
            IDataService service = DataServiceFactory.GetDataService();
            // The earliest date gets the whole list, including a category with a video/ content
            // type and a composite one.
            var categories = service.GetDataCategories(DateTime.MinValue).ToArray();
            Assert.Contains(categories, c => c.ContentTypes.Contains("video/"));
            Assert.Contains(categories, c => c.Subcategories.Length > 1);
            // A date a minute ahead gets none.
            Assert.Empty(service.GetDataCategories(DateTime.UtcNow.AddMinutes(1)));
        }

        [Fact]
        public void AsyncCallsRaiseTheirCompletedEvents()
        {
            IDataService service = DataServiceFactory.GetDataService();
            StatisticsEventArgs stats = null;
            DataCategoryEventArgs categories = null;
            // Both completed events must arrive within 30 seconds, and the user state passed to
            // each call comes back as UserData.
            var done = new CountdownEvent(2);
            service.GetStatisticsCompleted += (s, e) => { stats = e; done.Signal(); };
            service.GetDataCategoriesCompleted += (s, e) => { categories = e; done.Signal(); };
            service.GetStatisticsAsync(Guid.NewGuid(), DataScale.Monthly, DateTime.Now, "stats");
            service.GetDataCategoriesAsync(DateTime.MinValue, "categories");
            Assert.True(done.Wait(30000));
            Assert.False(stats.HasError);
            Assert.Equal("stats", stats.UserData);
            Assert.NotNull(stats.Results.Summaries);
            Assert.Equal("categories", categories.UserData);
            Assert.NotEmpty(categories.Categories);
        }

        [Fact]
        public void AsyncErrorsComeInTheEvent()
        {
            // A port from StandIn.FreePort on the loopback address, where the test expects no
            // server to answer.
            IDataService service = new WebDataService("http://127.0.0.1:" + StandIn.FreePort() + "/Service.svc");
            StatisticsEventArgs stats = null;
            var done = new ManualResetEventSlim();
            service.GetStatisticsCompleted += (s, e) => { stats = e; done.Set(); };
            // The failure is not thrown from the call. It comes in the completed event with
            // HasError set and the user state 7 kept, and reading Results then throws.
            service.GetStatisticsAsync(Guid.NewGuid(), DataScale.Daily, DateTime.Now, 7);
            Assert.True(done.Wait(60000));
            Assert.True(stats.HasError);
            Assert.Equal(7, stats.UserData);
            Assert.ThrowsAny<Exception>(() => stats.Results);
        }

        [Fact]
        public void EndTimesMustBeLocal()
        {
            IDataService service = new WebDataService("http://127.0.0.1:" + StandIn.FreePort() + "/Service.svc");
            // With no server at the address, the ArgumentException comes from the check on the UTC
            // end time, not from a request; both the blocking and the asynchronous call make it.
            Assert.Throws<ArgumentException>(() => service.GetStatistics(Guid.NewGuid(), DataScale.Daily, DateTime.UtcNow));
            Assert.Throws<ArgumentException>(() => service.GetStatisticsAsync(Guid.NewGuid(), DataScale.Daily, DateTime.UtcNow, null));
        }
    }

    public class TestDataServiceTests
    {
        [Fact]
        public void StatisticsAreFoldedPerCategoryForTheScale()
        {
            string file = "pulse-test-data.xml";
            // The file is written beside the assembly that holds TestDataService, and FileName
            // gives only its name.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(TestDataService).Assembly.Location), file),
                "<Pulse><Categories><Category Name='Video' TransmissionCategory='Video'><Subcategories><Category Name='Clips' /></Subcategories></Category></Categories>" +
                "<Results><Daily>" +
                "<Result Category='Video' Period='Hour' Date='2026-01-02T10:00:00' DataBytes='100' AverageDataBytes='10' />" +
                "<Result Category='Video' Period='Hour' Date='2026-01-02T11:00:00' DataBytes='101' AverageDataBytes='30' />" +
                "<Result Category='Email' Period='Hour' Date='2026-01-02T11:00:00' DataBytes='5' AverageDataBytes='6' />" +
                "</Daily><Monthly><Result Category='Email' Period='Day' Date='2026-01-02' DataBytes='7' AverageDataBytes='8' /></Monthly><Yearly /></Results></Pulse>");
            var service = new TestDataService { FileName = file };

            Statistics daily = service.GetStatistics(Guid.Empty, DataScale.Daily, DateTime.Now);
            // All three Daily results count, one value each.
            Assert.Equal(3, daily.Values.Length);
            var video = daily.Summaries.Single(s => s.Category == TransmissionCategory.Video);
            // Video's user bytes 100 and 101 average to 100.5, kept as 100. Its averages 10 and 30
            // give 20, with 30 high and 10 low.
            Assert.Equal(new long[] { 100, 101, 100, 20, 30, 10 }, new[] { video.UserAverageBytes, video.UserHighBytes, video.UserLowBytes, video.WorldAverageBytes, video.WorldHighBytes, video.WorldLowBytes });
            Assert.Equal(DataPeriod.Hour, video.Period);
            // Monthly holds only the Email result, Yearly is empty and so has no summaries, and
            // DataScale.All is refused.
            Assert.Equal(TransmissionCategory.Email, service.GetStatistics(Guid.Empty, DataScale.Monthly, DateTime.Now).Summaries.Single().Category);
            Assert.Empty(service.GetStatistics(Guid.Empty, DataScale.Yearly, DateTime.Now).Summaries);
            Assert.Throws<ArgumentException>(() => service.GetStatistics(Guid.Empty, DataScale.All, DateTime.Now));
            // The category comes back even for the latest possible date, so this service does not
            // filter by date; the nested Category element becomes its subcategory.
            Assert.Equal("Clips", service.GetDataCategories(DateTime.MaxValue).Single().Subcategories.Single().Name);
        }
    }
}
