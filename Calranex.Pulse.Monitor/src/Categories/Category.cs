using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Pulse.Extensions;
using SharpPcap.Packets;

namespace Calranex.Pulse.Categories
{
    /// <summary>
    /// Represents a category of packets.
    /// </summary>
    class Category : IPacketCategory, IPacketCategorySpecification, IPacketCategoryAccumulator
    {
        /// <summary>
        /// A category is its own specification and accumulator. IsSatisfiedBy must run before Add
        /// for a packet: it records which internal accumulator the packet belongs to, and Add
        /// ignores packets with no record.
        /// </summary>
        string name;

        // Specifications...
        ContentSpec contentSpec;
        AddressSpec addressSpec;
        PortSpec portSpec;
        ApplicationSpec appSpec;

        // Matching accumulators, there may be more than one...
        ContentAccumulator contentAccum;
        GeneralAccumulator addressAccum;
        GeneralAccumulator portAccum;
        GeneralAccumulator appAccum;

        // If true, the category is specified by the type; we assume that a file 
        // transfer, for example, would have an empty list of addresses, ports, and 
        // application names since those can vary.  No need to track a packet on 
        // multiple accumulators, as we know packets with no port would also have no
        // specific address (just any address) and no specific application.
        bool matchesAny;

        // All packets that match this category go here, along with the accumulator that
        // collects them.
        Dictionary<Packet, IPacketCategoryAccumulator> accumMatchesByPacket = new Dictionary<Packet, IPacketCategoryAccumulator>();
        Object guard = new object();

        // Our logger...
        ILogger log;

        /// <summary>
        /// Constructs a category.
        /// </summary>
        /// <param name="name">Name of the category.  May not be null or empty string.</param>
        /// <param name="categoryType">The type of category the packets fall into (streaming, bulk transfer, meeting, and so on).</param>
        /// <param name="contentTypes">A collection of MIME content types the category includes, or null or an empty collection if we don't care.</param>
        /// <param name="addresses">The IP addresses the category includes, or null or an empty collection of we don't care.</param>
        /// <param name="ports">Ports the category includes, or null or an empty collection if we don't care.</param>
        /// <param name="applicationNames">Names of the executables that must transmit the packets, or null or and empty collection if we don't care.</param>
        /// <param name="processMonitor">The underlying process monitor so we can catch applications that may have started fresh and not raised a propert TCP/UDP event.</param>
        /// <param name="log">We write some debug output.</param>
        public Category(string name, TransmissionCategory categoryType, IEnumerable<string> contentTypes, IPAddressRangeCollection addresses, PortRangeCollection ports, IEnumerable<string> applicationNames, IProcessMonitor processMonitor, ILogger log)
        {
            // The name must be non-empty; Name and ToString return it, and it appears in debug
            // output.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name == "")
            {
                throw new ArgumentException("name");
            }

            if (processMonitor == null)
            {
                throw new ArgumentNullException("processMonitor");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            this.log = log;
            this.name = name;

            // See if this is a catch-all category that matches any packet...
            if ((contentTypes == null || contentTypes.Count() == 0) && (addresses == null || addresses.Count() == 0) && (ports == null || ports.Count() == 0) && (applicationNames == null || applicationNames.Count() == 0))
            {
                // In the catch-all case every packet matches and is counted in appAccum under the
                // label "(any)". All other specs and accumulators stay null.
                matchesAny = true;
                appAccum = new GeneralAccumulator(categoryType, log, "(any)");
                return;
            }

            // OK, packets that fall into this category require more specific checks...
            if (contentTypes != null && contentTypes.Count() > 0)
            {
                contentSpec = new ContentSpec(contentTypes, log);
                contentAccum = new ContentAccumulator(categoryType, log);
            }

            if (addresses != null && addresses.Count() > 0)
            {
                addressSpec = new AddressSpec(addresses, log);
                addressAccum = new GeneralAccumulator(categoryType, log, "address");
            }

            if (ports != null && ports.Count() > 0)
            {
                portSpec = new PortSpec(ports, log);
                portAccum = new GeneralAccumulator(categoryType, log, "port");
            }

            if (applicationNames != null && applicationNames.Count() > 0)
            {
                appSpec = new ApplicationSpec(applicationNames, processMonitor);
                appAccum = new GeneralAccumulator(categoryType, log, "application " + applicationNames.ToCommaSeparatedString());
            }
        }

        public override string ToString()
        {
            return name;
        }

        #region IPacketCategory Members

        public IPacketCategoryAccumulator Accumulator
        {
            get { return this; }
        }

        public bool IsExclusive
        {
            // Always exclusive, so packets it claims are taken from other categorizers, as
            // IPacketCategory describes.
            get { return true; }
        }

        public string Name
        {
            get { return name; }
        }

        public IPacketCategorySpecification Specification
        {
            get { return this; }
        }

        public IEnumerable<IPacketCategory> Subcategories
        {
            // A new empty array on each call; never null.
            get { return new IPacketCategory[0]; }
        }

        #endregion

        #region IPacketCategorySpecification Members

        public bool IsSatisfiedBy(Packet packet)
        {
            IPacketCategoryAccumulator a = null;

            if (matchesAny)
            {
                a = appAccum;
            }
            else
            {
                // An application match alone is enough and skips the address, port and content
                // checks.
                if (appSpec != null && appSpec.IsSatisfiedBy(packet))
                {
                    a = appAccum;
                }
                else
                {
                    // Otherwise every configured check must pass, and the last one that applies
                    // picks the accumulator: content over port over address. For example, with
                    // both addresses and content types set, a matching packet is counted under
                    // content.
                    if (addressSpec != null)
                    {
                        if (!addressSpec.IsSatisfiedBy(packet))
                        {
                            return false;
                        }

                        a = addressAccum;
                    }

                    if (portSpec != null)
                    {
                        if (!portSpec.IsSatisfiedBy(packet))
                        {
                            return false;
                        }

                        a = portAccum;
                    }

                    // ContentSpec keeps state and starts tracking a stream when it matches. It is
                    // only asked after the address and port checks pass, so packets those checks
                    // reject never open a stream.
                    if (contentSpec != null)
                    {
                        if (!contentSpec.IsSatisfiedBy(packet))
                        {
                            return false;
                        }

                        a = contentAccum;
                    }
                }
            }

            // Reached when only an application spec is set and it did not match.
            if (a == null)
            {
                return false;
            }

            lock (guard)
            {
                // Dictionary.Add throws if this packet is already recorded and GetResults has not
                // cleared the map since.
                accumMatchesByPacket.Add(packet, a);
            }

            log.LogDebug("Packet matches category " + name);

            return true;
        }

        #endregion

        #region IPacketCategoryAccumulator Members

        /// <summary>
        /// Sums every configured accumulator; in the catch-all case only appAccum exists.
        /// </summary>
        public long TotalBytes
        {
            get
            {
                long total = 0;

                if (addressAccum != null)
                {
                    total += addressAccum.TotalBytes;
                }

                if (portAccum != null)
                {
                    total += portAccum.TotalBytes;
                }

                if (contentAccum != null)
                {
                    total += contentAccum.TotalBytes;
                }

                if (appAccum != null)
                {
                    total += appAccum.TotalBytes;
                }

                return total;
            }
        }

        public void Add(Packet packet)
        {
            lock (guard)
            {
                // Packets that IsSatisfiedBy never matched are ignored here.
                if (accumMatchesByPacket.ContainsKey(packet))
                {
                    accumMatchesByPacket[packet].Add(packet);
                }
            }
        }

        public IEnumerable<TestResultPC> GetResults(bool includeIncompleteSessions)
        {
            // Packets that matched but have not been added yet are dropped when the map is cleared
            // below.
            List<TestResultPC> results = new List<TestResultPC>();

            lock (guard)
            {
                if (addressAccum != null)
                {
                    results.AddRange(addressAccum.GetResults(includeIncompleteSessions));
                }

                if (portAccum != null)
                {
                    results.AddRange(portAccum.GetResults(includeIncompleteSessions));
                }

                if (contentAccum != null)
                {
                    results.AddRange(contentAccum.GetResults(includeIncompleteSessions));
                }

                if (appAccum != null)
                {
                    results.AddRange(appAccum.GetResults(includeIncompleteSessions));
                }

                // Reset both our accumulators and our collection of packets to accumulators...
                accumMatchesByPacket.Clear();
            }

            return results;
        }

        #endregion
    }
}
