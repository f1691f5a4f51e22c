/*
 * Matches TCP packets whose destination endpoint belongs to a running process with one of the
 * configured names. The process monitor maps the endpoint to process info, and the name check
 * ignores case. A packet for which no process is found does not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calranex.Pulse.Categories
{
    class ApplicationSpec : IPacketCategorySpecification
    {
        /// <summary>
        /// Copied to an array in the constructor, so later changes to the caller's sequence have no
        /// effect.
        /// </summary>
        private string[] appNames;
        private IProcessMonitor monitor;

        public ApplicationSpec(IEnumerable<string> appNames, IProcessMonitor monitor)
        {
            if (appNames == null)
            {
                throw new ArgumentNullException("appNames");
            }
            // Count() enumerates the sequence once just for this check; an empty list would make
            // the specification match nothing.
            if (appNames.Count() == 0)
            {
                throw new ArgumentException("appNames");
            }

            if (monitor == null)
            {
                throw new ArgumentNullException("monitor");
            }

            this.appNames = appNames.ToArray();
            this.monitor = monitor;
        }

        #region IPacketCategorySpecification Members

        public bool IsSatisfiedBy(SharpPcap.Packets.Packet p)
        {
            // Any packet that is not TCP fails the match at once.
            var tcpP = p as SharpPcap.Packets.TCPPacket;

            if (tcpP == null)
            {
                return false;
            }

            System.Net.IPEndPoint destinationEndpoint = new System.Net.IPEndPoint(tcpP.DestinationAddress, tcpP.DestinationPort);
            ProcessInfo info = monitor.GetRunningProcess(destinationEndpoint);
            // String.Compare with ignoreCase true makes "Chrome" match a configured "chrome".
            return ((info != null) &&
                    (appNames.Any(name => String.Compare(info.Name, name, true) == 0)));
        }

        #endregion
    }
}
