/*
 * Keeps a map from local TCP endpoints to the processes that own them, rebuilt from the system's
 * extended TCP table on each timer tick once Start has been called. Lookups and the refresh share
 * one lock, so a reader waits for a rebuild in progress and never sees a half-filled map. Updated
 * is raised after each rebuild, on the timer's thread, outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;  // for Process class
using System.Net;          // for IPAddress & IPEndPoint
using System.Timers;       // for Timer class

namespace Calranex.Pulse
{
    internal class ProcessMonitor : IProcessMonitor
    {
        Dictionary<IPEndPoint, ProcessInfo> processesByEndPoint = new Dictionary<IPEndPoint,ProcessInfo>();
        Timer timer;
        object guard = new object();
        TimeSpan frequency = TimeSpan.FromSeconds(2);

        public ProcessMonitor()
        {
            timer = new Timer(frequency.TotalMilliseconds);
            timer.Elapsed += timer_Elapsed;
        }

        public event EventHandler Updated;

        public TimeSpan UpdateFrequency
        {
            get 
            {
                return frequency; 
            }
            set 
            {
                // Anything under one millisecond, such as 0.5 ms, throws; the new interval goes
                // straight to the timer.
                if (value.TotalMilliseconds < 1)
                    throw new ArgumentOutOfRangeException("UpdateFrequency");

                frequency = value;
                timer.Interval = frequency.TotalMilliseconds;
            }
        }

        public IEnumerable<ProcessInfo> GetAllProcesses()
        {
            IEnumerable<ProcessInfo> processes;

            lock (guard)
            {
                // A copy, so enumerating it after the lock is released cannot clash with the next
                // refresh.
                processes = new List<ProcessInfo>(processesByEndPoint.Values);
            }

            return processes;
        }

        public ProcessInfo GetRunningProcess(IPEndPoint endPoint)
        {
            ProcessInfo info;

            lock (guard)
            {
                // IPEndPoint compares by address and port, so a new endpoint object for the same
                // pair finds the entry; unknown endpoints give null.
                if (processesByEndPoint.ContainsKey(endPoint))
                    info = processesByEndPoint[endPoint];
                else
                    info = null;
            }

            return info;
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        void OnUpdated()
        {
            if (Updated != null)
                Updated(this, EventArgs.Empty);
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (guard)
            {
                // The map is rebuilt from scratch, so connections that closed since the last tick
                // drop out.
                processesByEndPoint.Clear();

                foreach (TcpRow row in ManagedIpHelper.GetExtendedTcpTable())
                {
                    if (!row.LocalEndPoint.Address.Equals(IPAddress.Loopback))
                    {
                        try
                        {
                            // A process that has exited since the table was read makes
                            // GetProcessById throw ArgumentException, and its row is skipped.
                            using (Process process = Process.GetProcessById(row.ProcessId))
                            {
                                ProcessInfo info = new ProcessInfo(row.ProcessId, process.ProcessName, row.LocalEndPoint, row.RemoteEndPoint);

                                // When several rows share a local endpoint, the last one read
                                // wins.
                                processesByEndPoint[row.LocalEndPoint] = info;
                            }
                        }
                        catch (ArgumentException) { }
                    }
                }
            }

            OnUpdated();
        }
    }
}
