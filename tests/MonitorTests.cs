/*
 * Tests the monitor's parts inside the test process, all resolved from one shared Unity container.
 * The parts covered are the whole INetworkMonitor through start, stop, pause and network waits,
 * the settings store and file watcher, and the process and device monitors. Services, Beside,
 * CleanSettings and WaitFor are helpers EndToEndTests uses too. Most tests start with
 * CleanSettings so no settings file, registry user id or cached file carries over. Two tests stop
 * StandIn to make the monitor wait and restart it in a finally block, and ManualSelfMonitor is
 * passed by DependencyOverride so a test can raise resource events on demand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Calranex.Pulse.Commands;
using Microsoft.Win32;
using Unity;
using Unity.Resolution;
using Xunit;

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// A self monitor the test fires by hand.
    /// </summary>
    class ManualSelfMonitor : ISelfMonitor
    {
        public event EventHandler<ResourceMonitorEventArgs> HighMemoryUsage;
        public event EventHandler<ResourceMonitorEventArgs> HighProcessorUsage;
        public int MaxCPUPercent { get; set; }
        public int MaxMemoryMb { get; set; }
        public void Start() { }
        public void Stop() { }
        /// <summary>
        /// Raising with no handler attached throws NullReferenceException, so the monitor must have
        /// subscribed first.
        /// </summary>
        public void RaiseHighMemory() { HighMemoryUsage(this, new ResourceMonitorEventArgs(1, 999)); }
        public void RaiseHighProcessor() { HighProcessorUsage(this, new ResourceMonitorEventArgs(99, 1)); }
    }

    [Collection("StandIn")]
    public class MonitorTests
    {
        readonly StandIn standIn;

        public MonitorTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Set on the first Services access and kept for all later tests in the process.
        /// </summary>
        static ICommandProvider provider;

        /// <summary>
        /// The program's container. The program has one monitor and so one settings watcher; the
        /// tests build many monitors and write the settings themselves, so they share one watcher
        /// and turn it on only where they test it (Mono refuses a write while the watcher reads).
        /// </summary>
        internal static IUnityContainer Services
        {
            get
            {
                Container.AddServices(typeof(IUserSettingsStore).Assembly);
                Container.AddServices(typeof(INetworkMonitor).Assembly);
                if (provider == null)
                {
                    // Registering the resolved provider as an instance makes later resolves share
                    // it and its one watcher; Watch(false) leaves its events off until a test
                    // turns them on.
                    provider = Container.Services.Resolve<ICommandProvider>();
                    Container.Services.RegisterInstance(provider);
                    Watch(false);
                }
                return Container.Services;
            }
        }

        static void Watch(bool on)
        {
            // Reads the provider's private watcher field by reflection; the cast needs a
            // SettingsFileCommandProvider, and a renamed field makes GetField return null and this
            // line throw.
            var watcher = (FileSystemWatcher)typeof(SettingsFileCommandProvider).GetField("watcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);
            watcher.EnableRaisingEvents = on;
        }

        internal static string Beside(string file)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(INetworkMonitor).Assembly.Location), file);
        }

        /// <summary>
        /// No settings file, no stored user id, no cached categories or results.
        /// </summary>
        internal static void CleanSettings()
        {
            var reader = Services.Resolve<ISettingsFileReader>();
            File.Delete(reader.Path);
            // false lets the delete pass when the key is absent.
            Registry.LocalMachine.OpenSubKey("Software", true).DeleteSubKeyTree("Calranex Pulse VNI", false);
            File.Delete(Beside("Categories.bin"));
            File.Delete(Beside("Results.bin"));
            // Also clears the in-memory configuration, so a user id an earlier test loaded doesn't
            // survive.
            Container.Configuration.Clear();
        }

        internal static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Checks every 100 ms; seconds = 5 gives about 50 checks.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(100))
            {
                if (condition())
                    return true;
            }
            // One last check after the deadline counts a condition that turns true just then; a
            // false result also shows a state held for the whole wait.
            return condition();
        }

        static string StoredUserId()
        {
            var key = Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Calranex Pulse VNI");
            // Null when the key is absent or UserID isn't a string.
            return key == null ? null : key.GetValue("UserID") as string;
        }

        [Fact]
        public void StartsOnACleanMachineAndStopsWithItsSettingsSaved()
        {
            CleanSettings();
            INetworkMonitor monitor = Services.Resolve<INetworkMonitor>();
            Assert.Equal(NetworkMonitorStatus.Stopped, monitor.Status);

            monitor.Start();
            // Either state counts as a finished start.
            Assert.True(WaitFor(() => monitor.Status == NetworkMonitorStatus.Running || monitor.Status == NetworkMonitorStatus.WaitingForDevices));
            Assert.Equal(Container.Configuration.UserId.ToString(), StoredUserId());
            Assert.True(File.Exists(Beside("Categories.bin")));

            // Set just before Stop so the read below shows Stop saved the configuration to the
            // settings file.
            Container.Configuration.IntroShown = true;
            monitor.Stop();
            Assert.Equal(NetworkMonitorStatus.Stopped, monitor.Status);
            Assert.True(Services.Resolve<ISettingsFileReader>().Read().IntroShown);
        }

        [Fact]
        public void WaitsForTheNetworkWhileTheServiceIsDown()
        {
            CleanSettings();
            INetworkMonitor monitor = Services.Resolve<INetworkMonitor>();
            standIn.Stop();
            try
            {
                monitor.Start();
                Assert.True(WaitFor(() => monitor.Status == NetworkMonitorStatus.WaitingForNetwork));
                // No user id may be stored while StandIn is stopped.
                Assert.Null(StoredUserId());
            }
            finally
            {
                standIn.Start();
            }
            // The network stayed up, so the start is retried within a minute.
            Assert.True(WaitFor(() => monitor.Status == NetworkMonitorStatus.Running || monitor.Status == NetworkMonitorStatus.WaitingForDevices, 90));
            Assert.NotNull(StoredUserId());
            monitor.Stop();
            Assert.Equal(NetworkMonitorStatus.Stopped, monitor.Status);
        }

        [Fact]
        public void AStartWithNoCategoriesWaitsForTheService()
        {
            CleanSettings();
            // A stored user id skips that step, while Categories.bin is gone, so the start needs
            // the service only for categories.
            Services.Resolve<IUserSettingsStore>().Save(new Configuration { UserId = Guid.NewGuid() });
            INetworkMonitor monitor = Services.Resolve<INetworkMonitor>();
            standIn.Stop();
            try
            {
                monitor.Start();
                Assert.True(WaitFor(() => monitor.Status == NetworkMonitorStatus.WaitingForNetwork));
            }
            finally
            {
                standIn.Start();
            }
            monitor.Stop();
            Assert.Equal(NetworkMonitorStatus.Stopped, monitor.Status);
        }

        [Fact]
        public void AStopWaitsForASlowStart()
        {
            CleanSettings();
            // A service that takes the connection and never answers.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 takes a free port; the listener is never accepted from, so a connection lands
            // in its backlog and gets no reply.
            silent.Start();
            // The URL is changed only while this one data service is built, then restored so other
            // resolves still use StandIn.Url.
            Environment.SetEnvironmentVariable("PULSE_SERVICE_URL", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/Service.svc");
            var service = Calranex.Pulse.Data.DataServiceFactory.GetDataService();
            Environment.SetEnvironmentVariable("PULSE_SERVICE_URL", StandIn.Url);
            try
            {
                INetworkMonitor monitor = Services.Resolve<INetworkMonitor>(new DependencyOverride<Calranex.Pulse.Data.IDataService>(service));
                monitor.Start();
                var clock = Stopwatch.StartNew();
                // Stop follows Start at once; taking over 40 s shows it waited for the blocked
                // start instead of running beside it.
                monitor.Stop();
                Assert.True(clock.Elapsed.TotalSeconds > 40, "the stop ran beside the start");
                // For 5 s after, the late start must not bring the status back from Stopped.
                Assert.False(WaitFor(() => monitor.Status != NetworkMonitorStatus.Stopped, 5));
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void HighResourceUsePausesTheMonitor()
        {
            CleanSettings();
            var self = new ManualSelfMonitor();
            INetworkMonitor monitor = Services.Resolve<INetworkMonitor>(new DependencyOverride<ISelfMonitor>(self));
            monitor.Start();
            Assert.True(WaitFor(() => monitor.Status == NetworkMonitorStatus.Running || monitor.Status == NetworkMonitorStatus.WaitingForDevices));
            self.RaiseHighMemory();
            // Checked without waiting: the pause must happen while the event is raised.
            Assert.Equal(NetworkMonitorStatus.WaitingForResume, monitor.Status);
            monitor.Stop();
            // The pause's restart minute passes and the monitor stays stopped.
            Assert.False(WaitFor(() => monitor.Status != NetworkMonitorStatus.Stopped, 65));
            monitor.Start();
            Assert.True(WaitFor(() => monitor.Status == NetworkMonitorStatus.Running || monitor.Status == NetworkMonitorStatus.WaitingForDevices));
            self.RaiseHighProcessor();
            Assert.Equal(NetworkMonitorStatus.WaitingForResume, monitor.Status);
            monitor.Stop();
        }

        [Fact]
        public void SettingsKeepEveryFieldAndTheUserId()
        {
            CleanSettings();
            var store = Services.Resolve<IUserSettingsStore>();
            var id = Guid.NewGuid();
            var saved = new Configuration { ThrottlingEnabled = true, MaxMemoryMb = 99, MaxCPUPercent = 42, LogLevel = 3, LogPath = "/tmp/x.log", IntroShown = true, UserId = id };
            store.Save(saved);
            var loaded = new Configuration();
            store.Load(loaded);
            // Compares each field through the configuration's name indexer.
            foreach (var name in new[] { "ThrottlingEnabled", "MaxMemoryMb", "MaxCPUPercent", "LogLevel", "LogPath", "IntroShown", "UserId" })
                Assert.Equal(saved[name], loaded[name]);
            Assert.Equal(id.ToString(), StoredUserId());

            var path = Services.Resolve<ISettingsFileReader>().Path;
            // Empty and malformed files must both load as defaults without throwing, and the test
            // expects the saved user id to survive either.
            foreach (var content in new[] { "", "<UserSettings><broken" })
            {
                File.WriteAllText(path, content);
                var defaults = new Configuration();
                store.Load(defaults);
                Assert.Equal(125, defaults.MaxMemoryMb);
                Assert.Equal(80, defaults.MaxCPUPercent);
                Assert.Null(defaults.LogPath);
                Assert.Equal(id, defaults.UserId);
            }
        }

        [Fact]
        public void ASettingsFileChangeRunsTheCommandsOnlyWhileStarted()
        {
            CleanSettings();
            var runner = Services.Resolve<ICommandRunner>();
            var writer = Services.Resolve<ISettingsFileWriter>();
            var log = Services.Resolve<ILogger>();
            var self = Services.Resolve<ISelfMonitor>();

            // The watcher runs only in this test and is turned off again at its end.
            Watch(true);
            runner.Start();
            writer.Write(new UserSettings { MaxMemoryMb = 321, MaxCPUPercent = 55, LogLevel = 4 });
            Assert.True(WaitFor(() => Container.Configuration.HasValue("MaxMemoryMb") && Container.Configuration.MaxMemoryMb == 321));
            // LogLevel 4 in the file must show as LogLevel.Error, and both limits must reach the
            // self monitor.
            Assert.True(WaitFor(() => log.Level == LogLevel.Error && self.MaxMemoryMb == 321 && self.MaxCPUPercent == 55));

            runner.Stop();
            writer.Write(new UserSettings { MaxMemoryMb = 456, LogLevel = 1 });
            // With the runner stopped, the second write must change nothing for 3 s.
            Assert.False(WaitFor(() => Container.Configuration.MaxMemoryMb != 321 || log.Level != LogLevel.Error || self.MaxMemoryMb != 321, 3));
            Watch(false);
            // Logging is turned back off for the tests that follow.
            log.Level = LogLevel.Off;
        }

        [Fact]
        public void ProcessMonitorFindsTheOwnerOfALocalEndpoint()
        {
            // Port 0 takes a free port; the connected pair keeps this endpoint open in the test
            // process.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
            listener.Start();
            var local = (IPEndPoint)listener.LocalEndpoint;
            using (var client = new TcpClient("127.0.0.2", local.Port))
            using (var accepted = listener.AcceptTcpClient())
            {
                var processes = Services.Resolve<IProcessMonitor>();
                processes.Start();
                try
                {
                    // The map fills on the monitor's own schedule, so this polls up to 10 s.
                    Assert.True(WaitFor(() => processes.GetRunningProcess(local) != null, 10));
                    ProcessInfo info = processes.GetRunningProcess(local);
                    Assert.Equal(Process.GetCurrentProcess().ProcessName, info.Name);
                    Assert.Equal(Process.GetCurrentProcess().Id, info.Id);

                    // What GetAllProcesses returned can be read while the map is rebuilt.
                    var all = processes.GetAllProcesses();
                    // At 10 ms the map is rebuilt many times while the list is read with 100 ms
                    // per element; the test expects no error and this process still listed.
                    processes.UpdateFrequency = TimeSpan.FromMilliseconds(10);
                    Assert.Contains(all.Where(p => { Thread.Sleep(100); return true; }).ToArray(), p => p.Id == info.Id);
                }
                finally
                {
                    // Restores a 2 s update frequency before stopping.
                    processes.UpdateFrequency = TimeSpan.FromSeconds(2);
                    processes.Stop();
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void ADeviceMonitorStartedAgainReportsOnce()
        {
            // Single throws unless exactly one capture device is named lo.
            var lo = SharpPcap.Pcap.GetAllDevices().Single(d => d.PcapName == "lo");
            var all = CategoryTests.Build(CategoryTests.Cat("All", TransmissionCategory.Other));
            var monitor = new DeviceMonitor(Guid.NewGuid(), lo, lo.IpAddress, Network.LAN, new[] { all }, new TraceLogger(false));
            int reports = 0;
            monitor.ResultsReady += (sender, e) => reports++;
            monitor.StartCapture();
            monitor.StopCapture();
            // Each StartCapture and StopCapture pair must raise ResultsReady once; a second pair
            // brings the count to 2.
            Assert.Equal(1, reports);
            monitor.StartCapture();
            monitor.StopCapture();
            Assert.Equal(2, reports);
        }
    }
}

