/*
 * Drives the monitor end to end through the testhost.sh script. TestHost brings the script's host
 * up once for the class and takes it down afterwards. Each test then runs an INetworkMonitor and
 * checks three things: its log, the local ResultsStore, and the daily totals the data service
 * returns. The first test follows one user through classification, upload and a restart from
 * cached categories. The second fills the store by hand to check batched uploads that survive
 * failure, and the third runs the service and program as processes in the pulse-lone namespace
 * while a link goes down and up. Every test begins with MonitorTests.CleanSettings, since all of
 * them use the same settings, registry key and files beside the assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Calranex.Pulse.Data;
using Unity;
using Xunit;

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// The test host of testhost.sh, there while the class's tests run.
    /// </summary>
    public class TestHost : IDisposable
    {
        public TestHost()
        {
            // Taking the host down first, with its exit code ignored, clears what an earlier run
            // left; up must then exit with 0, or the fixture fails and with it every test in the
            // class.
            Run("bash", "testhost.sh down");
            Assert.Equal(0, Run("bash", "testhost.sh up"));
        }

        public void Dispose()
        {
            // xUnit disposes an IClassFixture after the class's last test, so the host is taken
            // down once.
            Run("bash", "testhost.sh down");
        }

        public static int Run(string program, string arguments)
        {
            // Starting in the test assembly's folder lets bash find testhost.sh by its relative
            // name.
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(typeof(TestHost).Assembly.Location) };
            using (var process = Process.Start(info))
            {
                // A command still running after 60 s fails the test with the command line as
                // message instead of hanging it.
                Assert.True(process.WaitForExit(60000), program + " " + arguments);
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// Sharing the "StandIn" collection with MonitorTests keeps these tests from running in
    /// parallel with those, which use the same settings, registry key and files; xUnit passes the
    /// collection's StandIn to the constructor.
    /// </summary>
    [Collection("StandIn")]
    public class EndToEndTests : IClassFixture<TestHost>
    {
        readonly StandIn standIn;

        public EndToEndTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        static string Log(string folder)
        {
            // FileShare.ReadWrite lets the log be read while the program still writes it, and
            // OpenOrCreate makes a missing log read as an empty string.
            using (var stream = new FileStream(Path.Combine(folder, "CalranexVNIPulse.log"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        static string Log()
        {
            // The same folder MonitorTests.Beside uses, so this matches the LogPath the first test
            // writes.
            return Log(Path.GetDirectoryName(typeof(INetworkMonitor).Assembly.Location));
        }

        static long Bytes(Guid user, TransmissionCategory category)
        {
            // One day of the user's results from the data service, with DataBytes summed for a
            // single category; no matching results sum to 0.
            TestResult[] results = DataServiceFactory.GetDataService().GetDailyTestResults(new DailyTestResultRequest { UserID = user, NumberOfDays = 1 });
            return results.Where(r => r.Category == category).Sum(r => r.DataBytes);
        }

        static bool Running(INetworkMonitor monitor)
        {
            return MonitorTests.WaitFor(() => monitor.Status == NetworkMonitorStatus.Running);
        }

        [Fact]
        public void ClassifiesTheTestHostsTrafficAndUploadsIt()
        {
            MonitorTests.CleanSettings();
            MonitorTests.Services.Resolve<ISettingsFileWriter>().Write(new UserSettings { LogLevel = 2, LogPath = MonitorTests.Beside("CalranexVNIPulse.log") });
            INetworkMonitor monitor = MonitorTests.Services.Resolve<INetworkMonitor>();
            // Only text logged after this length is searched below, so lines from earlier starts
            // can't satisfy the checks.
            int logStart = Log().Length;
            monitor.Start();
            Assert.True(Running(monitor));
            var started = Stopwatch.StartNew();
            Guid user = Container.Configuration.UserId;
            // CleanSettings removed the cached categories, so this first start must fetch them and
            // write Categories.bin.
            Assert.Contains("Retrieved 4 categories from the web service.", Log().Substring(logStart));
            Assert.Contains("Monitoring device 'pulse0' (LAN).", Log().Substring(logStart));
            Assert.True(File.Exists(MonitorTests.Beside("Categories.bin")));

            Assert.Equal(0, TestHost.Run("bash", "testhost.sh traffic"));
            // 300000 + 20840 + 50000 = 370840 bytes, the three amounts checked per category below.
            Assert.True(MonitorTests.WaitFor(() => monitor.ClassifiedBytes >= 300000 + 20840 + 50000));

            // The results are collected every minute, then reported.
            Thread.Sleep(Math.Max(0, 62000 - (int)started.ElapsedMilliseconds));
            // If 20 s passed after Running, the sleep above lasts 42 s; Math.Max turns a negative
            // remainder into no sleep.
            monitor.ReportResults();
            long video = Bytes(user, TransmissionCategory.Video), download = Bytes(user, TransmissionCategory.FileSharing);
            // Video and file sharing may exceed their lower bounds by 20000 and 10000 bytes;
            // gaming must match exactly.
            Assert.InRange(video, 300000, 320000);
            Assert.Equal(20840, Bytes(user, TransmissionCategory.Gaming));
            Assert.InRange(download, 50000, 60000);
            monitor.Stop();

            // A second start uses the cached categories; a stop keeps what is not uploaded yet.
            logStart = Log().Length;
            monitor.Start();
            Assert.True(Running(monitor));
            // The same monitor started again reads Categories.bin instead of asking the service.
            Assert.Contains("Loaded 4 cached categories.", Log().Substring(logStart));
            Assert.Equal(0, TestHost.Run("bash", "testhost.sh udp"));
            Assert.True(MonitorTests.WaitFor(() => monitor.ClassifiedBytes >= 20840));
            monitor.Stop();
            // The UDP run's 20840 bytes are all in the store, none uploaded yet.
            Assert.Equal(20840, new ResultsStore().Load().Sum(r => r.DataBytes));
            monitor.ReportResults();
            Assert.Empty(new ResultsStore().Load());
            // Same user and same day, so the gaming total doubles to 41680.
            Assert.Equal(2 * 20840, Bytes(user, TransmissionCategory.Gaming));
        }

        [Fact]
        public void StoredResultsGoUpInBatchesAndStayWhenTheUploadFails()
        {
            MonitorTests.CleanSettings();
            INetworkMonitor monitor = MonitorTests.Services.Resolve<INetworkMonitor>();
            Guid user = DataServiceFactory.GetDataService().CreateUserId(DeviceType.Other);
            // Start of the current local hour, shared by all 200 results.
            var minute = new DateTimeOffset(DateTime.Now.Date.AddHours(DateTime.Now.Hour));
            // Two hundred one-byte Email results, so byte totals below also count results.
            new ResultsStore().Save(Enumerable.Range(0, 200).Select(i => new TestResultPC { UserId = user, Date = minute, Seconds = 60, Category = TransmissionCategory.Email, DataBytes = 1 }));

            standIn.Stop();
            try
            {
                // With StandIn stopped the upload is expected to fail and keep all 200 stored.
                monitor.ReportResults();
                Assert.Equal(200, new ResultsStore().Load().Count());
            }
            finally
            {
                // Restarted in finally so a failed assertion doesn't leave StandIn stopped for the
                // rest of the collection.
                standIn.Start();
            }
            user = DataServiceFactory.GetDataService().CreateUserId(DeviceType.Other);
            // Moves every stored result to a fresh user id, so the totals below count only the
            // next two reports; ToArray reads all results before Save is called.
            new ResultsStore().Save(new ResultsStore().Load().Select(r => { r.UserId = user; return r; }).ToArray());

            monitor.ReportResults();
            // One report uploads 150 and leaves 50; the next takes the last 50, for 200 in all.
            Assert.Equal(50, new ResultsStore().Load().Count());
            Assert.Equal(150, Bytes(user, TransmissionCategory.Email));
            monitor.ReportResults();
            Assert.Empty(new ResultsStore().Load());
            Assert.Equal(200, Bytes(user, TransmissionCategory.Email));
        }

        [Fact]
        public void NetworkLossInItsOwnNamespaceWaitsAndResumes()
        {
            string here = Path.GetDirectoryName(typeof(EndToEndTests).Assembly.Location);
            string folder = Path.Combine(Path.GetTempPath(), "pulse-lone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Logs and .bin caches are left out, so the copy starts with an empty log and no
            // cached categories or results.
            foreach (var file in Directory.GetFiles(here).Where(f => !f.EndsWith(".log") && !f.EndsWith(".bin")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            MonitorTests.CleanSettings();
            // A stored user id: this test is about the network, not the first start.
            var settings = new Configuration { LogLevel = 2, UserId = Guid.NewGuid() };
            MonitorTests.Services.Resolve<IUserSettingsStore>().Save(settings);

            Process service = null, program = null;
            try
            {
                // Clears a namespace left by an earlier run; the exit code is ignored.
                TestHost.Run("bash", "testhost.sh lone-down");
                Assert.Equal(0, TestHost.Run("bash", "testhost.sh lone-up"));

                service = Process.Start(new ProcessStartInfo("ip", "netns exec pulse-lone mono PulseService.exe 127.0.0.1 8731") { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true });
                Assert.Contains("listening", service.StandardOutput.ReadLine());
                // Drains the service's remaining output so a full redirected pipe can't block it;
                // IsBackground keeps the thread from holding the test process open.
                new Thread(() => { while (service.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();

                var start = new ProcessStartInfo("ip", "netns exec pulse-lone mono CalranexPulse.exe") { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
                start.EnvironmentVariables["PULSE_SERVICE_URL"] = "http://127.0.0.1:8731/Service.svc";
                program = Process.Start(start);
                // Counts "now Running." lines in the copy's log; resuming after the link returns
                // must add a second one.
                Func<int> running = () => Regex.Matches(Log(folder), "now Running\\.").Count;
                Assert.True(MonitorTests.WaitFor(() => running() == 1, 60), Log(folder));

                // Takes the program's network away inside the namespace while the service keeps
                // running.
                Assert.Equal(0, TestHost.Run("ip", "netns exec pulse-lone ip link set pulse3 down"));
                // The monitor stops at once: nothing holds the state change back.
                Assert.True(MonitorTests.WaitFor(() => Log(folder).Contains("now WaitingForNetwork."), 20), Log(folder));
                Assert.Equal(0, TestHost.Run("ip", "netns exec pulse-lone ip link set pulse3 up"));
                Assert.True(MonitorTests.WaitFor(() => running() == 2, 90), Log(folder));

                // A line on standard input is expected to end the program within 60 s.
                program.StandardInput.WriteLine();
                Assert.True(program.WaitForExit(60000));
                Assert.Contains("now Stopped.", Log(folder));
            }
            finally
            {
                // Kills whichever process was started and still runs, so a failed assertion leaves
                // none behind before the namespace and folder go.
                foreach (var process in new[] { program, service })
                {
                    if (process != null && !process.HasExited)
                        process.Kill();
                }
                TestHost.Run("bash", "testhost.sh lone-down");
                Directory.Delete(folder, true);
            }
        }
    }
}
