using System;
using System.Collections.Generic;
using System.Linq;
using Calranex.Pulse.Extensions;
using SharpPcap.Packets;

namespace Calranex.Pulse.Categories
{
    /// <summary>
    /// A specification that checks if a packet is in a stream of one or more specific content types.
    /// </summary>
    class ContentSpec : IPacketCategorySpecification
    {
        List<string> contentTypes;
        /// <summary>
        /// Streams are keyed by TCP acknowledgement number. A stream stays matched until one of its
        /// packets has FIN, RST or an empty payload.
        /// </summary>
        HashSet<long> sessions = new HashSet<long>();
        ILogger log;

        /// <summary>
        /// Constructs a content type specification.
        /// </summary>
        /// <param name="contentTypes">A collection of MIME content types.  May not be null or empty.</param>
        /// <param name="log">So we can debug.  May not be null.</param>
        public ContentSpec(IEnumerable<string> contentTypes, ILogger log)
        {
            if (contentTypes == null)
            {
                throw new ArgumentNullException("contentTypes");
            }

            // Count() enumerates the sequence once. The list built below is a copy, so later
            // changes to the caller's collection have no effect.
            if (contentTypes.Count() == 0)
            {
                throw new ArgumentException("contentTypes");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            this.contentTypes = new List<string>(contentTypes);
            this.log = log;
        }

        /// <summary>
        /// Returns a value indicating if the packet is in a stream of content of the content type
        /// specified for this specification.
        /// </summary>
        /// <param name="p">A packet to test.</param>
        /// <returns>True if the packet is in a session of specified content, false otherwise.</returns>
        public bool IsSatisfiedBy(Packet p)
        {
            TCPPacket tcp = p as TCPPacket;

            // Packets that are not TCP never match.
            if (tcp == null)
            {
                return false;
            }

            // If we've already seen this session id, this is related content...
            if (sessions.Contains(tcp.AcknowledgementNumber))
            {
                log.LogDebug("{0} {1}: packet in existing stream", tcp.SequenceNumber, contentTypes.ToCommaSeparatedString());

                // If this is the end of the session, remove it...
                if (tcp.Fin || tcp.Rst || tcp.Data.Length == 0)
                {
                    sessions.Remove(tcp.AcknowledgementNumber);
                    log.LogDebug("{0} {1}: detected end of stream", tcp.SequenceNumber, contentTypes.ToCommaSeparatedString());
                }

                return true;
            }

            string contentType = tcp.GetContentType();

            // No content type found means no match, and no stream is started.
            if (contentType != null)
            {
                log.LogDebug("Packet content type " + contentType);

                bool result = false;
                string matchedContentType = null;

                // The first matching entry wins, so list order decides which type is logged as
                // matched.
                foreach (string ct in contentTypes)
                {
                    // If the content type ends with a '/', that means to match it and any
                    // subtypes.  Otherwise, we're looking for an exact match.
                    if (ct.EndsWith("/"))
                    {
                        // For example, "video/" matches "Video/MP4", because case is ignored.
                        result = contentType.StartsWith(ct, StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        result = (string.Compare(ct, contentType, StringComparison.InvariantCultureIgnoreCase) == 0);
                    }

                    if (result)
                    {
                        matchedContentType = ct;
                        break;
                    }
                }

                if (result)
                {
                    // Recording the stream here is what lets later packets without a content
                    // header match through the session check above.
                    sessions.Add(tcp.AcknowledgementNumber);
                    log.LogDebug("{0} {1}: detected start of stream for {2}", tcp.SequenceNumber, contentType, matchedContentType);
                    return true;
                }
            }

            return false;
        }
    }
}
