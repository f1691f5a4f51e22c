/*
 * Checks the inclusive bounds, address-family rules and protocol matching of the address and port
 * range types.
 */
using System;
using System.Net;
using Xunit;

namespace Calranex.Pulse.Tests
{
    public class RangeTests
    {
        [Fact]
        public void AddressRangeBoundsAreInclusive()
        {
            var range = new IPAddressRange(IPAddress.Parse("10.0.0.5"), IPAddress.Parse("10.0.1.9"));
            Assert.True(range.Contains(IPAddress.Parse("10.0.0.5")));
            Assert.True(range.Contains(IPAddress.Parse("10.0.0.200")));
            Assert.True(range.Contains(IPAddress.Parse("10.0.1.9")));
            Assert.False(range.Contains(IPAddress.Parse("10.0.0.4")));
            Assert.False(range.Contains(IPAddress.Parse("10.0.1.10")));
            // A lower bound above the upper bound throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new IPAddressRange(IPAddress.Parse("10.0.0.2"), IPAddress.Parse("10.0.0.1")));
        }

        [Fact]
        public void AddressFamiliesAreNotMixed()
        {
            var v6 = new IPAddressRange(IPAddress.Parse("2001:db8::1"), IPAddress.Parse("2001:db8::ff"));
            Assert.True(v6.Contains(IPAddress.Parse("2001:db8::10")));
            // A single range asked about another family throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => v6.Contains(IPAddress.Parse("10.0.0.1")));

            var ranges = new IPAddressRangeCollection();
            Assert.False(ranges.Contains(IPAddress.Parse("10.0.0.1")));
            ranges.Add(v6);
            ranges.Add(IPAddress.Parse("10.0.0.1"));
            Assert.True(ranges.Contains(IPAddress.Parse("10.0.0.1")));
            Assert.False(ranges.Contains(IPAddress.Parse("10.0.0.2")));
        }

        [Fact]
        public void PortRangesMatchProtocolInAnyCaseAndInclusiveBounds()
        {
            var ranges = new PortRangeCollection(new[] { new PortRange { Protocol = "TCP", Lowest = 8000, Highest = 8080 } });
            // Protocol names match in any case.
            Assert.True(ranges.Contains("tcp", 8000));
            Assert.True(ranges.Contains("TCP", 8080));
            Assert.False(ranges.Contains("TCP", 8081));
            Assert.False(ranges.Contains("UDP", 8000));
            // A range counts only if it lies wholly inside: 8001 to 8002 fits in 8000 to 8080,
            // 7999 to 8002 doesn't.
            Assert.True(ranges.Contains(new PortRange { Protocol = "Tcp", Lowest = 8001, Highest = 8002 }));
            Assert.False(ranges.Contains(new PortRange { Protocol = "TCP", Lowest = 7999, Highest = 8002 }));
        }
    }
}
