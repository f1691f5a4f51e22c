/*
 * Checks how categories built from DataCategory descriptions pick out captured packets and total
 * their bytes. Each test builds one category through CategoryBuilder from a fixed cache. It then
 * feeds that category frames made by Frames, testing the specification and then adding to the
 * accumulator, and reads the accumulator's results or TotalBytes. The expected byte counts are
 * whole IPv4 packets: 20 bytes of IP header, 20 of TCP or 8 of UDP, then the payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Pulse.Categories;
using Calranex.Pulse.Data;
using Calranex.Pulse.Extensions;
using SharpPcap.Packets;
using Xunit;

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// A category cache that holds the given categories.
    /// </summary>
    class FixedStore : ICategoryStore
    {
        DataCategory[] categories;
        public FixedStore(DataCategory[] categories) { this.categories = categories; }
        public DateTime? LastUpdated { get { return DateTime.UtcNow; } }
        public IEnumerable<DataCategory> Load() { return categories; }
        /// <summary>
        /// Saving does nothing, so Load keeps giving the constructor's array whatever the builder
        /// stores.
        /// </summary>
        public void Save(IEnumerable<DataCategory> categories) { }
    }

    public class CategoryTests
    {
        /// <summary>
        /// Server is the source of most test frames and Me their destination, since the category
        /// checks look at the source side.
        /// </summary>
        const string Server = "192.0.2.10", Me = "198.51.100.7";
        /// <summary>
        /// A whole minute in local time, the form in which the per-minute test expects the general
        /// accumulator's results to be dated.
        /// </summary>
        static readonly DateTime Minute = new DateTime(2026, 1, 2, 10, 42, 0, DateTimeKind.Local);

        internal static DataCategory Cat(string name, TransmissionCategory type, string[] contentTypes = null,
            AddressRange[] addresses = null, PortRange[] ports = null, string[] apps = null, DataCategory[] subcategories = null)
        {
            // Null lists become empty arrays, so every list of a built category is set even when a
            // test names only one criterion.
            return new DataCategory
            {
                Name = name, CategoryType = type,
                ContentTypes = contentTypes ?? new string[0], AddressRanges = addresses ?? new AddressRange[0],
                PortRanges = ports ?? new PortRange[0], AppNames = apps ?? new string[0],
                Subcategories = subcategories ?? new DataCategory[0]
            };
        }

        /// <summary>
        /// Builds the categories the way the monitor does: the service (here the file-less test
        /// service) gives none, so the cache is used.
        /// </summary>
        internal static IPacketCategory Build(DataCategory category)
        {
            var builder = new CategoryBuilder(new TestDataService(), new FixedStore(new[] { category }), new ProcessMonitor(), new TraceLogger(false));
            // Single expects exactly one top-level category from the one stored description; a
            // composite's parts appear as its Subcategories, not here.
            return builder.GetCategories().Single();
        }

        /// <summary>
        /// What DeviceMonitor does with each inbound packet.
        /// </summary>
        static bool Feed(IPacketCategory category, Packet p)
        {
            // A packet the specification rejects is never added, so the return value tells whether
            // it was counted.
            if (!category.Specification.IsSatisfiedBy(p))
                return false;
            category.Accumulator.Add(p);
            return true;
        }

        static string Http(string status, string contentType)
        {
            // A response head with a status line, a Server header and the given Content-Type, then
            // a blank line and a four-byte body; its Length enters the byte counts below.
            return "HTTP/1.1 " + status + "\r\nServer: t\r\nContent-Type: " + contentType + "\r\n\r\nbody";
        }

        [Fact]
        public void ContentTypeComesFrom200And206ResponsesWithoutParameters()
        {
            // Parameters after the semicolon are dropped and a 206 response counts like a 200,
            // while a 404 or a response with no Content-Type header gives null.
            Assert.Equal("video/mp4", Frames.Tcp(Server, 80, Me, 5000, 1, 1, Frames.Ack, Http("200 OK", "video/mp4; codecs=avc1")).GetContentType());
            Assert.Equal("text/html", Frames.Tcp(Server, 80, Me, 5000, 1, 1, Frames.Ack, Http("206 Partial", "text/html")).GetContentType());
            Assert.Null(Frames.Tcp(Server, 80, Me, 5000, 1, 1, Frames.Ack, Http("404 Not Found", "text/html")).GetContentType());
            Assert.Null(Frames.Tcp(Server, 80, Me, 5000, 1, 1, Frames.Ack, "HTTP/1.1 200 OK\r\nServer: t\r\n\r\n").GetContentType());
        }

        [Fact]
        public void CatchAllCountsEveryIPPacket()
        {
            var all = Build(Cat("All", TransmissionCategory.Other));
            Assert.True(Feed(all, Frames.Tcp(Server, 80, Me, 5000, 1, 1, Frames.Ack, "x")));
            Assert.True(Feed(all, Frames.Udp(Server, 53, Me, 5000, "y")));
            // 41 bytes for the TCP frame (20 + 20 + 1) and 29 for the UDP frame (20 + 8 + 1) make
            // 70.
            Assert.Equal(2 * 20 + 20 + 1 + 8 + 1, all.Accumulator.GetResults(false).Sum(r => r.DataBytes));
        }

        [Fact]
        public void AddressCategoryMatchesTheSourceAddress()
        {
            // The bounds are inclusive. The range written as "bad" holds no address, yet building
            // does not fail and the valid range still matches.
            var cat = Build(Cat("Cdn", TransmissionCategory.Browsing, addresses: new[] { new AddressRange { Lowest = "192.0.2.1", Highest = "192.0.2.10" }, new AddressRange { Lowest = "bad", Highest = "bad" } }));
            Assert.True(Feed(cat, Frames.Udp(Server, 9, Me, 9, "")));
            Assert.False(Feed(cat, Frames.Udp("192.0.2.11", 9, Me, 9, "")));
            Assert.False(Feed(cat, Frames.Udp(Me, 9, Server, 9, "")));
        }

        [Fact]
        public void PortCategoryMatchesTheSourcePortAndProtocol()
        {
            var cat = Build(Cat("Game", TransmissionCategory.Gaming, ports: new[] { new PortRange { Protocol = "UDP", Lowest = 27000, Highest = 27010 } }));
            // 27010 is the upper bound and matches. A port in range only as the destination does
            // not match, and neither does a TCP frame, since the range is for UDP source ports.
            Assert.True(Feed(cat, Frames.Udp(Server, 27010, Me, 5000, "a")));
            Assert.False(Feed(cat, Frames.Udp(Server, 5000, Me, 27000, "a")));
            Assert.False(Feed(cat, Frames.Tcp(Server, 27000, Me, 5000, 1, 1, Frames.Ack, "a")));
        }

        [Fact]
        public void ContentStreamLastsUntilFinRstOrAnEmptyPayload()
        {
            var video = Build(Cat("Video", TransmissionCategory.Video, contentTypes: new[] { "video/" }));
            // text/html does not match video/, so this response opens no stream.
            Assert.False(Feed(video, Frames.Tcp(Server, 80, Me, 5000, 1, 7, Frames.Ack, Http("200 OK", "text/html"))));
            // Matching ignores case, so Video/MP4 is taken for video/. Later frames of the same
            // connection then count without a header of their own.
            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5001, 1, 9, Frames.Ack, Http("200 OK", "Video/MP4"))));
            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5001, 100, 9, Frames.Ack, "more video")));
            // The frame carrying Fin is still counted; the next one on that connection is not.
            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5001, 200, 9, Frames.Ack | Frames.Fin, "end")));
            Assert.False(Feed(video, Frames.Tcp(Server, 80, Me, 5001, 300, 9, Frames.Ack, "late")));

            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5002, 1, 11, Frames.Ack, Http("206 Partial", "video/webm"))));
            // Rst ends the stream the same way, and its frame counts even with no payload.
            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5002, 2, 11, Frames.Ack | Frames.Rst, "")));
            Assert.False(Feed(video, Frames.Tcp(Server, 80, Me, 5002, 3, 11, Frames.Ack, "late")));

            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5003, 1, 13, Frames.Ack, Http("200 OK", "video/mp4"))));
            // A frame with no payload is counted and ends the stream, so the following frame is
            // refused.
            Assert.True(Feed(video, Frames.Tcp(Server, 80, Me, 5003, 2, 13, Frames.Ack, "")));
            Assert.False(Feed(video, Frames.Tcp(Server, 80, Me, 5003, 3, 13, Frames.Ack, "late")));
        }

        [Fact]
        public void CompositeCreditsTheFirstMatchingSubcategory()
        {
            var ports = new[] { new PortRange { Protocol = "TCP", Lowest = 80, Highest = 80 } };
            var composite = Build(Cat("Web", TransmissionCategory.Browsing, subcategories: new[]
            {
                Cat("Port 80", TransmissionCategory.Browsing, ports: ports),
                Cat("Anything", TransmissionCategory.Other)
            }));
            Assert.Equal(2, composite.Subcategories.Count());
            // The subcategories keep their given order, and a packet is credited to the first that
            // matches: port 80 goes to Browsing, and port 81 falls to the catch-all Other.
            Assert.True(Feed(composite, Frames.Tcp(Server, 80, Me, 5000, 1, 1, Frames.Ack, "a")));
            Assert.True(Feed(composite, Frames.Tcp(Server, 81, Me, 5000, 1, 1, Frames.Ack, "b")));
            var results = composite.Accumulator.GetResults(false).ToArray();
            Assert.Equal(new[] { TransmissionCategory.Browsing, TransmissionCategory.Other }, results.Select(r => r.Category).ToArray());
            // Each frame is 20 + 20 + 1 = 41 bytes.
            Assert.All(results, r => Assert.Equal(41, r.DataBytes));
        }

        [Fact]
        public void GeneralAccumulatorTotalsBytesPerMinuteAndDrains()
        {
            var ports = Build(Cat("Ssh", TransmissionCategory.Other, ports: new[] { new PortRange { Protocol = "TCP", Lowest = 22, Highest = 22 } }));
            Feed(ports, Frames.Tcp(Server, 22, Me, 5000, 1, 1, Frames.Ack, "a", Minute.AddSeconds(5)));
            Feed(ports, Frames.Tcp(Server, 22, Me, 5000, 2, 1, Frames.Ack, "bb", Minute.AddSeconds(59.5)));
            Feed(ports, Frames.Tcp(Server, 22, Me, 5000, 3, 1, Frames.Ack, "c", Minute.AddMinutes(1)));
            // The first two frames, 5 s and 59.5 s into the minute, share one result of 41 + 42 =
            // 83 bytes; the third starts the next minute with 41.
            var results = ports.Accumulator.GetResults(false).OrderBy(r => r.Date).ToArray();
            Assert.Equal(new DateTimeOffset[] { Minute, Minute.AddMinutes(1) }, results.Select(r => r.Date).ToArray());
            Assert.Equal(new long[] { 83, 41 }, results.Select(r => r.DataBytes).ToArray());
            // Each minute is reported as a 60-second test.
            Assert.All(results, r => Assert.Equal(60, r.Seconds));
            // The read above already took both minutes, so a further read, even with true, gives
            // nothing.
            Assert.Empty(ports.Accumulator.GetResults(true));
        }

        [Fact]
        public void ContentAccumulatorHoldsOpenSessionsUntilCaptureEnds()
        {
            var video = Build(Cat("Video", TransmissionCategory.Video, contentTypes: new[] { "video/mp4" }));
            // The stream on port 5001 opens with a response and ends with an empty Fin frame; the
            // one on 5002 opens and stays open.
            Feed(video, Frames.Tcp(Server, 80, Me, 5001, 1, 21, Frames.Ack, Http("200 OK", "video/mp4"), Minute));
            Feed(video, Frames.Tcp(Server, 80, Me, 5001, 2, 21, Frames.Ack | Frames.Fin, "", Minute.AddSeconds(1)));
            Feed(video, Frames.Tcp(Server, 80, Me, 5002, 1, 22, Frames.Ack, Http("200 OK", "video/mp4"), Minute));
            // TotalBytes covers both streams: two response frames of 40 header bytes plus the Http
            // text, and the 40-byte Fin frame.
            Assert.Equal(2 * (40 + Http("200 OK", "video/mp4").Length) + 40, video.Accumulator.TotalBytes);

            // Without the flag, only the finished stream on 5001 is returned, holding its response
            // and Fin frames.
            var completed = video.Accumulator.GetResults(false).ToArray();
            Assert.Single(completed);
            Assert.Equal(TransmissionCategory.Video, completed[0].Category);
            Assert.Equal(completed[0].DataBytes, 40 + Http("200 OK", "video/mp4").Length + 40);

            // With true, the still-open stream on 5002 is returned once and is gone after that.
            Assert.Single(video.Accumulator.GetResults(true));
            Assert.Empty(video.Accumulator.GetResults(true));
        }

        [Fact]
        public void TotalsCanBeReadWhilePacketsArrive()
        {
            var video = Build(Cat("Video", TransmissionCategory.Video, contentTypes: new[] { "video/mp4" }));
            var ssh = Build(Cat("Ssh", TransmissionCategory.Other, ports: new[] { new PortRange { Protocol = "TCP", Lowest = 22, Highest = 22 } }));
            // A second thread feeds 5000 frames to each category while this thread keeps reading
            // TotalBytes; the test fails if a read throws or shows a negative total.
            var adding = new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 5000; i++)
                {
                    Feed(video, Frames.Tcp(Server, 80, Me, 5000, 1, (uint)(100 + i), Frames.Ack, Http("200 OK", "video/mp4"), Minute));
                    // Each ssh frame lands in its own minute, so the general accumulator grows to
                    // 5000 buckets.
                    Feed(ssh, Frames.Tcp(Server, 22, Me, 5000, 1, 1, Frames.Ack, "a", Minute.AddMinutes(i)));
                }
            });
            adding.Start();
            while (adding.IsAlive)
            {
                Assert.True(video.Accumulator.TotalBytes >= 0 && ssh.Accumulator.TotalBytes >= 0);
            }
            // Once the thread has ended, the total is 5000 frames of 41 bytes.
            Assert.Equal(5000 * 41, ssh.Accumulator.TotalBytes);
        }
    }
}
