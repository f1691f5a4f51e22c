using System;
using System.Collections.Generic;
using System.Net;

namespace Calranex.Pulse
{
    /// <summary>
    /// An object that can monitor processes currently running on the system.
    /// </summary>
    public interface IProcessMonitor
    {
        event EventHandler Updated;
        TimeSpan UpdateFrequency { get; set; }
        /// <summary>
        /// Category passes this monitor to ApplicationSpec so packets can be tied to the sending
        /// executable.
        /// </summary>
        IEnumerable<ProcessInfo> GetAllProcesses();
        ProcessInfo GetRunningProcess(IPEndPoint endPoint);
        void Start();
        void Stop();
    }
}
