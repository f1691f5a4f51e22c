/*
 * Totals the bytes of captured IP packets for one transmission category in one-minute buckets. Add
 * files each packet under the minute of its capture time, GetResults hands back and empties all
 * buckets, and TotalBytes sums whatever has not yet been handed back; one lock guards the
 * dictionary across all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Pulse.Data;
using SharpPcap.Packets;
using Calranex.Pulse.Extensions;

namespace Calranex.Pulse.Categories
{
    internal class GeneralAccumulator : IPacketCategoryAccumulator
    {
        TransmissionCategory categoryType;
        Dictionary<DateTime, TestResultPC> resultsByMinute = new Dictionary<DateTime, TestResultPC>();
        ILogger log;
        string logTag;

        object guard = new object();

        public GeneralAccumulator(TransmissionCategory categoryType, ILogger log, string logTag)
        {
            if (log == null)
                throw new ArgumentNullException("log");

            this.log = log;
            this.categoryType = categoryType;
            this.logTag = logTag ?? "";
        }

        /// <summary>
        /// Reads the buckets under the lock, as Add and GetResults may run on another thread.
        /// </summary>
        public long TotalBytes
        {
            get
            {
                lock (guard)
                {
                    return resultsByMinute.Values.Sum(r => r.DataBytes);
                }
            }
        }

        #region IPacketCategoryAccumulator Members

        public void Add(SharpPcap.Packets.Packet p)
        {
            // Only IP packets are accepted; any other packet type throws.
            if (!(p is IPPacket))
                throw new ArgumentException("p");

            IPPacket ipPacket = p as IPPacket;
            DateTime timestamp = ipPacket.PcapHeader.Date;
            // Seconds and fractions are dropped, so a packet captured at 10:42:37.5 lands in the
            // 10:42:00 bucket, which is reported as a 60-second span.
            DateTime rounded = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, timestamp.Hour, timestamp.Minute, 0);

            TestResultPC result;

            lock (guard)
            {
                if (!resultsByMinute.ContainsKey(rounded))
                {
                    result = new TestResultPC { Category = categoryType, Date = rounded, Seconds = 60 };
                    resultsByMinute[rounded] = result;
                }
                else
                {
                    result = resultsByMinute[rounded];
                }

                result.DataBytes += ipPacket.Bytes.Length;
                log.LogDebug("Added {0} bytes; found by {1}", ipPacket.Bytes.Length, logTag);
            }
        }

        public IEnumerable<TestResultPC> GetResults(bool includeIncompleteSessions)
        {
            TestResultPC[] results;

            lock (guard)
            {
                // Copying and clearing in one locked step means each counted byte is returned by
                // exactly one call; a second call with no packets in between gets an empty array.
                results = resultsByMinute.Values.ToArray();
                resultsByMinute.Clear();
            }

            return results;
        }

        #endregion
    }
}
