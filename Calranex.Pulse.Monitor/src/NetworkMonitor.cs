/*
 * Runs packet capture on the machine's network devices as a state machine and moves the test
 * results it gathers to a local store and a data service. Every state change enters through
 * ChangeStateTo, which takes a one-count semaphore that only ChangeStateCompleted releases,
 * sometimes on the capture start thread rather than the caller's. A collect timer asks device
 * monitors for results, which arrive through ResultsReady into a shared list. A report timer
 * uploads at most 150 stored and new results and keeps the rest. Network changes, high resource
 * use and a one-shot restart timer request moves between Running, the waiting states and back.
 */
using System;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.IO;
using SharpPcap;
using Calranex.Pulse.Data;
using Calranex.Pulse.Categories;

namespace Calranex.Pulse
{
    public class NetworkMonitor : INetworkMonitor
    {
        #region private fields

        /// <summary>
        /// Rebuilt by StartThreadProc on each start and handed to every DeviceMonitor created
        /// afterwards.
        /// </summary>
        private List<IPacketCategory> categories;
        /// <summary>
        /// Holds one monitor per captured device only while capture runs; every teardown path
        /// clears it.
        /// </summary>
        private List<DeviceMonitor> monitors = new List<DeviceMonitor>();
        /// <summary>
        /// Results reported by device monitors and not yet saved or uploaded. Every access locks
        /// its SyncRoot, because timer and device events arrive on other threads.
        /// </summary>
        private List<TestResultPC> results = new List<TestResultPC>();
        private System.Timers.Timer timerCollectResults = new System.Timers.Timer();
        private System.Timers.Timer timerReportResults = new System.Timers.Timer();
        private IDataService dataService;

        private ICategoryBuilder categoryBuilder;
        
        
        private IProcessMonitor processes;
        
        private ILogger log;
        private IUserSettingsStore settingsStore;
        IOperatingSystemDetector osDetector;
        /// <summary>
        /// With a count of 1 it is held from ChangeStateTo until ChangeStateCompleted, so at most
        /// one transition runs at a time.
        /// </summary>
        Semaphore stateChangeGuard = new Semaphore(1, 1);
        /// <summary>
        /// The state being entered while the semaphore is held, and None otherwise;
        /// NetworkInformation_AvailabilityChanged reads it.
        /// </summary>
        NetworkMonitorStatus pendingStatus;
        /// <summary>
        /// Upper bound on the number of results sent in one upload.
        /// </summary>
        readonly int reportedResultCountMax = 150;
        private ISelfMonitor selfMonitor;
        private System.Timers.Timer timerResourceMonitorRestart;
        private Commands.ICommandRunner commandRunner;
        /// <summary>
        /// Starts as Stopped; TransitionToRunning starts the command runner and subscribes to
        /// network changes only from this state.
        /// </summary>
        private NetworkMonitorStatus status = NetworkMonitorStatus.Stopped;

        #endregion
        #region c'tors
        public NetworkMonitor(
        IDataService dataService,
        ICategoryBuilder categoryBuilder,
        IProcessMonitor processes,
        ISelfMonitor selfMonitor,
        IUserSettingsStore settingsStore,
        IOperatingSystemDetector osDetector,
        Commands.ICommandRunner runner,
        ILogger log)
        {
            if (dataService == null)
            {
                throw new ArgumentNullException("dataService");
            }

            if (categoryBuilder == null)
            {
                throw new ArgumentNullException("categoryBuilder");
            }

            if (processes == null)
            {
                throw new ArgumentNullException("processes");
            }

            if (selfMonitor == null)
            {
                throw new ArgumentNullException("selfMonitor");
            }

            if (settingsStore == null)
            {
                throw new ArgumentNullException("settingsStore");
            }

            if (osDetector == null)
            {
                throw new ArgumentNullException("osDetector");
            }

            if (runner == null)
            {
                throw new ArgumentNullException("runner");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            this.dataService = dataService;
            this.categoryBuilder = categoryBuilder;
            this.processes = processes;
            this.log = log;
            this.settingsStore = settingsStore;
            this.osDetector = osDetector;
            this.commandRunner = runner;

            this.timerCollectResults.Interval = 60 * 1000; //60 seconds
            this.timerCollectResults.Elapsed += new ElapsedEventHandler(timerCollectResults_Elapsed);

            this.timerReportResults.Interval = 10 * 60 * 1000; //10 minutes
            this.timerReportResults.Elapsed += new ElapsedEventHandler(timerReportResults_Elapsed);

            // LoadSettings fills Container.Configuration from the store, so it must run before the
            // log level and resource limits below are read from it.
            this.LoadSettings();
            this.log.Level = (LogLevel)Container.Configuration.LogLevel;

            this.selfMonitor = selfMonitor;
            this.selfMonitor.MaxCPUPercent = Container.Configuration.MaxCPUPercent;
            this.selfMonitor.MaxMemoryMb = Container.Configuration.MaxMemoryMb;
            this.selfMonitor.HighMemoryUsage += new EventHandler<ResourceMonitorEventArgs>(selfMonitor_HighMemoryUsage);
            this.selfMonitor.HighProcessorUsage += new EventHandler<ResourceMonitorEventArgs>(selfMonitor_HighProcessorUsage);

            // A one-shot timer; it retries Running one minute after a pause for high resource use,
            // no devices or a failed start.
            this.timerResourceMonitorRestart = new System.Timers.Timer(60 * 1000);  // 60 seconds
            this.timerResourceMonitorRestart.AutoReset = false;
            this.timerResourceMonitorRestart.Elapsed += new ElapsedEventHandler(timerResourceMonitorRestart_Elapsed);
        }
        #endregion c'tors

        #region public properties

        public long ClassifiedBytes
        {
            // Sums over the current monitors, so it gives 0 while none are capturing, for example
            // after Stop or during a pause.
            get { return monitors.Sum(m => m.ClassifiedBytes); }
        }

        public long ReceivedBytes
        {
            get { return monitors.Sum(m => m.ReceivedBytes); }
        }

        public NetworkMonitorStatus Status
        {
            get { return this.status; }
        }

        #endregion

        #region client requests

        /// <summary>
        /// Blocks until any transition in progress finishes. Starting from Stopped returns before
        /// capture begins, because the start thread finishes the transition.
        /// </summary>
        public void Start()
        {
            ChangeStateTo(NetworkMonitorStatus.Running);
        }

        public void Stop()
        {
            ChangeStateTo(NetworkMonitorStatus.Stopped);
        }

        /// <summary>
        /// Stored results come first, then in-memory ones. For example, 40 stored and 130 in memory
        /// give 170: 150 are uploaded, then the remaining 20 are saved on success, or all 170 on
        /// failure.
        /// </summary>
        public void ReportResults()
        {
            if (NetworkInformation.IsAvailable)
            {
                try
                {
                    ResultsStore resultsStore;
                    IEnumerable<TestResultPC> previous;
                    IEnumerable<TestResultPC> results;
                    int totalResultCount;
                    int uploadResultCount;
                    lock (((System.Collections.ICollection)this.results).SyncRoot)
                    {
                        resultsStore = new ResultsStore();
                        previous = resultsStore.Load();
                        // Concat is lazy over the in-memory list, so Save must run before the
                        // Clear below; clearing first would drop the new results from what gets
                        // saved.
                        results = previous.Concat(this.results);
                        totalResultCount = results.Count();
                        uploadResultCount = Math.Min(totalResultCount, reportedResultCountMax);
                        if (uploadResultCount == 0)
                        {
                            log.LogInfo("No results to report.");
                            // Returning inside the lock still releases it, and a total of zero
                            // means both sources were empty.
                            return;
                        }
                        log.LogInfo("Uploading {0} of {1} results.", uploadResultCount, totalResultCount);
                        if (UploadResults(results.Take(uploadResultCount)))
                        {
                            resultsStore.Save(results.Skip(uploadResultCount));
                        }
                        else
                        {
                            resultsStore.Save(results);
                        }
                        this.results.Clear();
                    }
                }
                catch (Exception e)
                {
                    // An exception from load, upload or save is logged here. If it is thrown
                    // before Clear, the in-memory results stay for the next attempt.
                    log.LogError("Calranex VNI PC Pulse encountered an error when reporting test results", e);
                }
            }
            else
            {
                log.LogWarning("Could not upload results: network is unavailable.");
            }
        }

        #endregion

        #region state change

        /// <summary>
        /// Every transition method must reach ChangeStateCompleted, either directly, through
        /// another transition, or through StartThreadProc; a path that missed it would block every
        /// later call here.
        /// </summary>
        private void ChangeStateTo(NetworkMonitorStatus desiredState)
        {
            log.LogInfo("Thread {0} entering semaphore.", System.Threading.Thread.CurrentThread.ManagedThreadId);
            // Waits for the transition in progress, however long it takes, so that two transitions
            // never run at once.
            stateChangeGuard.WaitOne();
            log.LogInfo("Thread {0} has entered the semaphore.", System.Threading.Thread.CurrentThread.ManagedThreadId);

            // Set before the transition runs, so the availability handler can see which state is
            // being entered.
            pendingStatus = desiredState;
            log.LogInfo("Network monitor changing state to {0}.", desiredState);

            switch (desiredState)
            {
                case NetworkMonitorStatus.Running:
                    TransitionToRunning();
                    break;
                case NetworkMonitorStatus.Stopped:
                    TransitionToStopped();
                    break;
                case NetworkMonitorStatus.WaitingForDevices:
                    TransitionToWaitingForDevices();
                    break;
                case NetworkMonitorStatus.WaitingForNetwork:
                    TransitionToWaitingForNetwork();
                    break;
                case NetworkMonitorStatus.WaitingForResume:
                    TransitionToWaitingForResume();
                    break;
                default:    // Ignore invalid states; should never happen.
                    // Completing at once releases the semaphore even for a state this switch does
                    // not handle.
                    ChangeStateCompleted();
                    break;
            }
        }

        private void ChangeStateCompleted()
        {
            pendingStatus = NetworkMonitorStatus.None;
            log.LogInfo("Network monitor state change completed; now {0}.", status);
            // This may run on a different thread from the WaitOne. A Semaphore, unlike a Mutex,
            // has no owning thread, so that is allowed.
            stateChangeGuard.Release();
            log.LogInfo("Thread {0} has released the semaphore.", System.Threading.Thread.CurrentThread.ManagedThreadId);
        }
        #endregion

        #region state change methods

        /// <summary>
        /// Also entered from the waiting states. In that case the runner and network subscription
        /// from the earlier start are still in place, so only capture is restarted.
        /// </summary>
        private void TransitionToRunning()
        {
            //already transistioned, exit now
            if (status == NetworkMonitorStatus.Running)
            {
                log.LogInfo("State is already Running (taking no action).");
                ChangeStateCompleted();
                return;
            }
            
            if (status == NetworkMonitorStatus.Stopped)
            {
                log.LogInfo("Network Monitor Status == Stopped.  Calling ICommandRunner.Start().");
                commandRunner.Start();
                NetworkInformation.AvailabilityChanged += new EventHandler(NetworkInformation_AvailabilityChanged);
            }
            
            //Start new thread if network is available
            if (NetworkInformation.IsAvailable)
            {
                log.LogInfo("Network is available.  Starting monitor thread.");
                // The semaphore stays held here; StartThreadProc releases it once capture has
                // started or failed.
                StartMonitoringThread();
            }
            else
            {
                log.LogInfo("Network is not available.  Waiting for a network device to become active.");
                // This call completes the state change itself.
                this.TransitionToWaitingForNetwork();
            }
        }

        /// <summary>
        /// The teardown order matters: results are collected while the monitors still exist, then
        /// the monitors stop, the list is cleared and the in-memory results are saved.
        /// </summary>
        private void TransitionToStopped()
        {
            try
            {
                if (status == NetworkMonitorStatus.Stopped)
                {
                    log.LogInfo("Network monitoring already stopped (taking no action).");
                    // The finally block still releases the semaphore on this early return.
                    return;
                }

                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                NetworkInformation.AvailabilityChanged -= new EventHandler(NetworkInformation_AvailabilityChanged);
                commandRunner.Stop();
                // The monitors report what they hold before they stop and are cleared.
                this.CollectResults();
                foreach (DeviceMonitor monitor in monitors)
                {
                    monitor.StopCapture();
                    monitor.ResultsReady -= new EventHandler<ResultsEventArgs>(deviceMonitor_ResultsReady);
                }

                monitors.Clear();

                this.SaveResults();

                StopTimers();
                // A pending restart after a pause must not start a stopped monitor again.
                timerResourceMonitorRestart.Stop();
                selfMonitor.Stop();
                SaveSettings();
                //update state
                status = NetworkMonitorStatus.Stopped;
                log.LogInfo("Network monitor stopped.");
            }
            finally
            {
                ChangeStateCompleted();
            }
        }

        /// <summary>
        /// Reached from StartThreadProc when no devices were found. Nothing is capturing, so it
        /// only arms the one-shot restart timer to retry Running a minute later.
        /// </summary>
        private void TransitionToWaitingForDevices()
        {
            try
            {
                if (status == NetworkMonitorStatus.WaitingForDevices)
                {
                    log.LogInfo("State is already WaitingForDevices (taking no action).");
                    return;
                }
                timerResourceMonitorRestart.AutoReset = false;
                timerResourceMonitorRestart.Start();
                this.status = NetworkMonitorStatus.WaitingForDevices;
            }
            finally
            {
                ChangeStateCompleted();
            }
        }

        /// <summary>
        /// Tears capture down only if it was running. The command runner and the availability
        /// subscription stay, so the network coming back triggers Running. Unlike the pause states,
        /// this method starts no restart timer.
        /// </summary>
        private void TransitionToWaitingForNetwork()
        {
            try
            {
                if (status == NetworkMonitorStatus.WaitingForNetwork)
                {
                    log.LogInfo("State is already WaitingForNetwork (taking no action).");
                    return;
                }

                if (status == NetworkMonitorStatus.Running)
                {
                    this.CollectResults();
                    foreach (DeviceMonitor monitor in monitors)
                    {
                        monitor.StopCapture();
                        monitor.ResultsReady -= new EventHandler<ResultsEventArgs>(deviceMonitor_ResultsReady);
                    }

                    monitors.Clear();
                    this.SaveResults();
                    StopTimers();
                    selfMonitor.Stop();
                }
                log.LogInfo("Network monitor stopped (waiting for network).");
                this.status = NetworkMonitorStatus.WaitingForNetwork;
            }
            finally
            {
                ChangeStateCompleted();
            }
        }

        /// <summary>
        /// Uses the same teardown as the network wait, then arms the one-shot restart timer, which
        /// requests Running after a minute.
        /// </summary>
        private void TransitionToWaitingForResume()
        {
            try
            {
                if (status == NetworkMonitorStatus.WaitingForResume)
                {
                    // Returns without logging; the finally block still releases the semaphore.
                    return;
                }

                if (status == NetworkMonitorStatus.Running)
                {
                    this.CollectResults();
                    foreach (DeviceMonitor monitor in monitors)
                    {
                        monitor.StopCapture();
                        monitor.ResultsReady -= new EventHandler<ResultsEventArgs>(deviceMonitor_ResultsReady);
                    }

                    monitors.Clear();
                    this.SaveResults();
                    StopTimers();
                    selfMonitor.Stop();
                }
                timerResourceMonitorRestart.AutoReset = false;
                timerResourceMonitorRestart.Start();

                this.status = NetworkMonitorStatus.WaitingForResume;
            }
            finally
            {
                ChangeStateCompleted();
            }
        }

        /// <summary>
        /// The process monitor starts and stops together with the two timers.
        /// </summary>
        private void StartTimers()
        {
            timerCollectResults.Start();
            timerReportResults.Start();
            processes.Start();

        }

        private void StopTimers()
        {
            timerCollectResults.Stop();
            timerReportResults.Stop();
            processes.Stop();
        }

        /// <summary>
        /// Pairs pcap devices with operating-system interfaces by IPv4 address string. Interfaces
        /// other than loopback and tunnel are keyed by their first IPv4 address, and interfaces
        /// without one are dropped.
        /// </summary>
        private IEnumerable<DeviceMonitor> FindDevices()
        {
            List<PcapDevice> devices = Pcap.GetAllDevices();
            var netInterfaces = from n in NetworkInterface.GetAllNetworkInterfaces()
                                where ((n.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                                       (n.NetworkInterfaceType != NetworkInterfaceType.Tunnel))
                                select n;
            var interfaceAddresses = from n in netInterfaces.ToArray()
                                     let ipProperties = n.GetIPProperties()
                                     let ipv4Addresses = (from ua in ipProperties.UnicastAddresses
                                                          where ua.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                                          select ua.Address.ToString())
                                     let firstIPv4Address = ipv4Addresses.FirstOrDefault()
                                     where firstIPv4Address != null
                                     select new { Address = firstIPv4Address, NetworkInterface = n };

            // ToDictionary throws ArgumentException if two interfaces share a first IPv4 address.
            // Entries are removed as devices claim them, so whatever remains afterwards are
            // interfaces that no pcap device matched.
            var devicesExcludedFromMonitoring = new Dictionary<string, NetworkInterface>(
                interfaceAddresses.ToDictionary(i => i.Address, i => i.NetworkInterface));
            var monitors = new List<DeviceMonitor>();
            foreach (PcapDevice device in devices)
            {
                if (device.IpAddress != null)
                {
                    Network networkType = Network.LAN;     // Default to ethernet.
                    NetworkInterface iface;
                    if (devicesExcludedFromMonitoring.TryGetValue(device.IpAddress.ToString(), out iface))
                    {
                        if (iface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                        {
                            networkType = Network.WiFi;
                        }

                        var monitor = new DeviceMonitor(Container.Configuration.UserId, device, device.IpAddress, networkType, categories, log);
                        monitors.Add(monitor);
                        log.LogInfo("Monitoring device '{0}' ({1}).", iface.Description, networkType);

                        devicesExcludedFromMonitoring.Remove(device.IpAddress.ToString());
                    }
                    else
                    {
                        log.LogInfo("Device '{0}' excluded from monitoring (tunnel or loopback).", device.PcapDescription);
                    }
                }
                else
                {
                    log.LogInfo("Device '{0}' excluded from monitoring (no IPv4 address found).", device.PcapDescription);
                }
            }
            foreach (NetworkInterface iface in devicesExcludedFromMonitoring.Values)
            {
                log.LogWarning("Device '{0}' excluded from monitoring (WinPCap cannot capture data from this device).", iface.Description);
            }
            // This counts pcap devices, not monitors, so the returned list can be empty even when
            // this warning is not logged.
            if (devices.Count == 0)
            {
                log.LogWarning("No network devices available for monitoring.");
            }
            return monitors;
        }

        private void CollectResults()
        {
            // Nothing is returned here; results reach the shared list through
            // deviceMonitor_ResultsReady.
            foreach (DeviceMonitor monitor in monitors)
            {
                monitor.ReportResults(false);
            }
        }

        /// <summary>
        /// Appends the in-memory results to the stored ones and clears the in-memory list, under
        /// the same lock as ReportResults. Save runs before Clear for the same reason as there.
        /// </summary>
        private void SaveResults()
        {
            ResultsStore resultsStore;
            IEnumerable<TestResultPC> previous;
            IEnumerable<TestResultPC> results;
            lock (((System.Collections.ICollection)this.results).SyncRoot)
            {
                resultsStore = new ResultsStore();
                previous = resultsStore.Load();
                results = previous.Concat(this.results);
                resultsStore.Save(results);
                this.results.Clear();
                log.LogDebug("Saved {0} results; in-memory results cleared.", results.Count());
            }
        }

        /// <summary>
        /// Returns the service's success flag and logs only the first detail description.
        /// Exceptions from the service are not caught here and reach the caller's handler.
        /// </summary>
        private bool UploadResults(IEnumerable<TestResultPC> results)
        {
            TestResultResponse response = dataService.UploadTestResults(results.ToArray());
            if (response.RequestSuccessful)
            {
                log.LogInfo("Upload successful.");
            }
            else if (response.ResponseDetails != null && response.ResponseDetails.Count() > 0)
            {
                log.LogInfo("Upload failed: " + response.ResponseDetails[0].Description);
            }
            else
            {
                log.LogInfo("Upload failed: (no details)");
            }
            return response.RequestSuccessful;
        }

        private void LoadSettings()
        {
            settingsStore.Load(Container.Configuration);
            // With no log path configured, the path defaults to a log file beside the executing
            // assembly and is saved at once.
            if (String.IsNullOrEmpty(Container.Configuration.LogPath))
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string logFile = Path.Combine(assemblyPath, "CalranexVNIPulse.log");
                Container.Configuration.LogPath = logFile;
                SaveSettings();
            }

        }

        private void SaveSettings()
        {
            settingsStore.Save(Container.Configuration);
        }

        private void StartMonitoringThread()
        {
            // The new thread runs StartThreadProc, and that thread takes over releasing the
            // semaphore taken by ChangeStateTo.
            Thread monitorThread = new Thread(StartThreadProc);
            log.LogInfo("New monitoring thread created.  Thread ID is {0}", monitorThread.ManagedThreadId);
            monitorThread.Start();
        }
        #endregion state change methods

        #region thread methods

        /// <summary>
        /// Runs while the state-change semaphore is held. Every path ends in ChangeStateCompleted,
        /// either directly or through TransitionToWaitingForDevices.
        /// </summary>
        private void StartThreadProc()
        {
            // Request a new user Id from the web service if none is stored.
            if (!Container.Configuration.HasValue("UserId"))
            {
                log.LogInfo("Requesting new user Id from web service");
                try
                {
                    LoadSettings();
                    Container.Configuration.UserId = dataService.CreateUserId(osDetector.CurrentOperatingSystem);
                    settingsStore.Save(Container.Configuration);
                }
                // Mono's client reports a refused connection as a WebException.
                catch (Exception ex) when (ex is System.ServiceModel.CommunicationException || ex is WebException)
                {
                    log.LogError("Calranex VNI PC Pulse encountered an error when starting the monitor", ex);
                    // Sets the status directly without tearing anything down, because capture has
                    // not started yet. The network may still be up, so the restart timer retries.
                    status = NetworkMonitorStatus.WaitingForNetwork;
                    timerResourceMonitorRestart.Start();
                    ChangeStateCompleted();
                    return;
                }
                catch (System.TimeoutException ex)
                {
                    // A TimeoutException is not a CommunicationException, so it needs its own
                    // catch; the recovery is the same.
                    log.LogError("Calranex VNI PC Pulse encountered an error when starting the monitor", ex);
                    status = NetworkMonitorStatus.WaitingForNetwork;
                    timerResourceMonitorRestart.Start();
                    ChangeStateCompleted();
                    return;
                }
            }
            Guid userId = Container.Configuration.UserId;
            log.LogInfo("User Id is " + userId.ToString());

            // Categories are rebuilt on every start, so DeviceMonitors created below get the
            // current set. A failure here (no categories at all, say) is retried like the above.
            try
            {
                categories = new List<IPacketCategory>(categoryBuilder.GetCategories());
                // Cleared before AddRange so that monitors from an earlier start do not remain.
                monitors.Clear();
                monitors.AddRange(FindDevices());
            }
            catch (Exception ex)
            {
                log.LogError("Calranex VNI PC Pulse encountered an error when starting the monitor", ex);
                status = NetworkMonitorStatus.WaitingForNetwork;
                timerResourceMonitorRestart.Start();
                ChangeStateCompleted();
                return;
            }

            // Only update state and start timers if we found some devices to monitor.
            if (monitors.Count > 0)
            {
                foreach (var monitor in monitors)
                {
                    // The handler is subscribed before StartCapture, so results raised once
                    // capture runs are not missed.
                    monitor.ResultsReady += new EventHandler<ResultsEventArgs>(deviceMonitor_ResultsReady);
                    monitor.StartCapture();
                }
                StartTimers();

                // The resource watchdog is started only when throttling is enabled.
                if (Container.Configuration.ThrottlingEnabled)
                {
                    selfMonitor.Start();
                }
                // Status is set before the release, so the next transition sees Running.
                status = NetworkMonitorStatus.Running;
                log.LogInfo("Network monitor started.");
                ChangeStateCompleted();
            }
            else
            {
                // Status stays unchanged until this call sets WaitingForDevices and releases the
                // semaphore.
                this.TransitionToWaitingForDevices();
            }
        }

        void deviceMonitor_ResultsReady(object sender, ResultsEventArgs e)
        {
            log.LogInfo("Adding device results to Service results list.");
            // The lock keeps this AddRange from racing with save, upload and clear, which run on
            // other threads.
            lock (((System.Collections.ICollection)results).SyncRoot)
            {
                results.AddRange(e.Results);
            }
        }

        #endregion thread methods

        #region event handlers

        void timerReportResults_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on thread-pool threads, so this can overlap a
            // state change; the list lock keeps the two apart.
            this.ReportResults();
        }

        void timerCollectResults_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.CollectResults();
        }

        private void NetworkInformation_AvailabilityChanged(object sender, EventArgs e)
        {
            // When the network is up, this requests Running, which waits for any current
            // transition; from a waiting state only capture restarts.
            if (NetworkInformation.IsAvailable)
            {
                log.LogInfo("NetworkChange: available.  Starting monitor.");
                ChangeStateTo(NetworkMonitorStatus.Running);
            }
            else
            {
                // The probe gives the semaphore straight back, so ChangeStateTo below can take it.
                bool busy = !stateChangeGuard.WaitOne(0);
                if (!busy)
                {
                    stateChangeGuard.Release();
                }
                // While a transition to Running holds the guard, an outage is only logged.
                // Otherwise the handler waits for the guard and moves to WaitingForNetwork,
                // tearing capture down if it was running.
                if(busy &&
                    pendingStatus == NetworkMonitorStatus.Running)
                {
                    log.LogInfo("NetworkChange: unavailable (ignored; transitioning to Running).");
                }
                else
                {
                    log.LogInfo("NetworkChange: unavailable.  Stopping monitor.");
                    ChangeStateTo(NetworkMonitorStatus.WaitingForNetwork);
                }
            }
        }

        private void selfMonitor_HighMemoryUsage(object sender, ResourceMonitorEventArgs e)
        {
            log.LogWarning("High memory usage detected: {0}Mb.  Stopping network monitoring for one minute.", e.MemoryMbUsed);
            // WaitingForResume stops capture, and its restart timer requests Running a minute
            // later.
            ChangeStateTo(NetworkMonitorStatus.WaitingForResume);
        }

        private void selfMonitor_HighProcessorUsage(object sender, ResourceMonitorEventArgs e)
        {
            log.LogWarning("High processor usage detected: {0}%.  Stopping network monitoring for one minute.", e.CPUPercentUsed);
            ChangeStateTo(NetworkMonitorStatus.WaitingForResume);
        }

        /// <summary>
        /// Also fires after a failed start. If the network is still down, Running falls back to
        /// WaitingForNetwork, which completes at once when already in that state.
        /// </summary>
        private void timerResourceMonitorRestart_Elapsed(object sender, ElapsedEventArgs e)
        {
            log.LogInfo("Restarting monitoring after high resource usage or no devices detected.");
            ChangeStateTo(NetworkMonitorStatus.Running);
        }
        #endregion event handlers
    }
}
