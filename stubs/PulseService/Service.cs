// Stand-in for the Pulse web service: keeps users and uploaded results in memory and computes
// the statistics from them; the categories come from categories.xml beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Calranex.Pulse.Stub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class Service : IService
    {
        readonly Dictionary<Guid, DeviceType> users = new Dictionary<Guid, DeviceType>();
        readonly List<TestResultPC> results = new List<TestResultPC>();
        readonly string categoriesFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "categories.xml");

        public Guid CreateUserId(DeviceType device)
        {
            var id = Guid.NewGuid();
            lock (users) users[id] = device;
            Console.WriteLine("New user {0} ({1})", id, device);
            return id;
        }

        /// <summary>
        /// The whole list when the file is newer than the date (taken as UTC unless marked local),
        /// else none.
        /// </summary>
        public DataCategory[] GetCategories(DateTime ifNewerThanDate)
        {
            DateTime asked = ifNewerThanDate.Kind == DateTimeKind.Local ? ifNewerThanDate.ToUniversalTime() : ifNewerThanDate;
            if (File.GetLastWriteTimeUtc(categoriesFile) <= asked)
                return new DataCategory[0];
            using (var stream = File.OpenRead(categoriesFile))
                return (DataCategory[])new DataContractSerializer(typeof(DataCategory[])).ReadObject(stream);
        }

        public TestResultResponse UploadPCTestResults(TestResultPC[] uploaded)
        {
            lock (results) results.AddRange(uploaded);
            foreach (var r in uploaded)
                Console.WriteLine("Result from {0}: {1} {2} {3}", r.UserId, r.Date, r.Category, r.DataBytes);
            return new TestResultResponse { RequestSuccessful = true, ResponseDate = DateTime.UtcNow, ResponseDetails = new ResponseDetail[0] };
        }

        /// <summary>
        /// The user's results of the last NumberOfDays days.
        /// </summary>
        public TestResult[] GetDailyTestResults(DailyTestResultRequest request)
        {
            DateTimeOffset since = DateTimeOffset.UtcNow.AddDays(-request.NumberOfDays);
            DeviceType device;
            lock (users) users.TryGetValue(request.UserID, out device);
            return Results().Where(r => r.UserId == request.UserID && r.Date >= since)
                .Select(r => new TestResult
                {
                    UserId = r.UserId, Date = r.Date.UtcDateTime, Device = device, Network = r.Network,
                    Seconds = r.Seconds, Category = r.Category, DataBytes = r.DataBytes
                }).ToArray();
        }

        /// <summary>
        /// Bytes and kbps per network and category: the user's, then all users'.
        /// </summary>
        public BandwidthStatistics[] GetPCBandwidthStatistics(Guid userID)
        {
            var all = Results();
            return Bandwidth(all.Where(r => r.UserId == userID), false).Concat(Bandwidth(all, true)).ToArray();
        }

        static IEnumerable<BandwidthStatistics> Bandwidth(IEnumerable<TestResultPC> results, bool global)
        {
            return from r in results
                   group r by new { r.Network, r.Category } into g
                   let kbps = g.Select(r => r.DataBytes * 8 / 1000.0 / r.Seconds).ToArray()
                   select new BandwidthStatistics
                   {
                       GlobalStatistics = global, Network = g.Key.Network, Category = g.Key.Category,
                       AveragekBPS = kbps.Average(), MaximumkBPS = kbps.Max(), MinimumkBPS = kbps.Min(),
                       AverageBytes = (long)g.Average(r => r.DataBytes), MaximumBytes = g.Max(r => r.DataBytes),
                       MinimumBytes = g.Min(r => r.DataBytes), TestCount = g.Count()
                   };
        }

        /// <summary>
        /// Per category and period (hours of a day, days of a month, months of a year, or years),
        /// the user's bytes against all users' total and per-user average, then folded into one
        /// summary per category.
        /// </summary>
        public Statistics GetCategoryStatistics(Guid userId, DateTimeOffset endDate, DataScale scale)
        {
            DataPeriod period = scale == DataScale.Daily ? DataPeriod.Hour : scale == DataScale.Monthly ? DataPeriod.Day
                              : scale == DataScale.Yearly ? DataPeriod.Month : DataPeriod.Year;
            DateTimeOffset start = scale == DataScale.Daily ? endDate.AddDays(-1) : scale == DataScale.Monthly ? endDate.AddMonths(-1)
                                 : scale == DataScale.Yearly ? endDate.AddYears(-1) : DateTimeOffset.MinValue;
            var values = (from r in Results()
                          where r.Date > start && r.Date <= endDate
                          group r by new { r.Category, Start = Truncate(r.Date.UtcDateTime, period) } into g
                          let world = g.Sum(r => r.DataBytes)
                          select new CategoryStatistics
                          {
                              Category = g.Key.Category, StartDate = g.Key.Start, Period = period,
                              UserBytes = g.Where(r => r.UserId == userId).Sum(r => r.DataBytes),
                              WorldBytes = world, WorldAverageBytes = world / g.Select(r => r.UserId).Distinct().Count()
                          }).OrderBy(v => v.StartDate).ToArray();
            var summaries = from v in values
                            group v by v.Category into g
                            select new CategorySummaryStatistics
                            {
                                Category = g.Key, Period = period,
                                UserAverageBytes = (long)g.Average(s => s.UserBytes), UserHighBytes = g.Max(s => s.UserBytes),
                                UserLowBytes = g.Min(s => s.UserBytes), WorldAverageBytes = (long)g.Average(s => s.WorldAverageBytes),
                                WorldHighBytes = g.Max(s => s.WorldAverageBytes), WorldLowBytes = g.Min(s => s.WorldAverageBytes)
                            };
            return new Statistics { Values = values, Summaries = summaries.ToArray(), PreviousAverages = new CategoryAverage[0] };
        }

        static DateTime Truncate(DateTime utc, DataPeriod period)
        {
            switch (period)
            {
                case DataPeriod.Hour: return new DateTime(utc.Year, utc.Month, utc.Day, utc.Hour, 0, 0, DateTimeKind.Utc);
                case DataPeriod.Day: return new DateTime(utc.Year, utc.Month, utc.Day, 0, 0, 0, DateTimeKind.Utc);
                case DataPeriod.Month: return new DateTime(utc.Year, utc.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                default: return new DateTime(utc.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }
        }

        TestResultPC[] Results()
        {
            lock (results) return results.ToArray();
        }
    }
}
