// Stand-in for the SharpPcap 2.x packet classes that the monitor reads. PacketDotNet does the
// decoding; a captured IPv4 frame becomes the most specific of these classes.
using System;
using System.Net;

namespace SharpPcap.Packets
{
    public class PcapHeader
    {
        public PcapHeader(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; private set; }
    }

    public class Packet
    {
        protected Packet(byte[] bytes, DateTime date)
        {
            Bytes = bytes;
            PcapHeader = new PcapHeader(date);
        }

        /// <summary>
        /// The whole captured frame.
        /// </summary>
        public byte[] Bytes { get; private set; }
        public PcapHeader PcapHeader { get; private set; }

        /// <summary>
        /// Decodes a frame of the given pcap link type (1 Ethernet, 101 raw IP) captured at date.
        /// </summary>
        public static Packet Parse(int linkType, byte[] bytes, DateTime date)
        {
            var packet = PacketDotNet.Packet.ParsePacket((PacketDotNet.LinkLayers)linkType, bytes);
            var ip = packet.Extract<PacketDotNet.IPv4Packet>();
            if (ip == null)
                return new Packet(bytes, date);
            var tcp = ip.PayloadPacket as PacketDotNet.TcpPacket;
            if (tcp != null)
                return new TCPPacket(bytes, date, ip, tcp);
            var udp = ip.PayloadPacket as PacketDotNet.UdpPacket;
            if (udp != null)
                return new UDPPacket(bytes, date, ip, udp);
            return new IPPacket(bytes, date, ip);
        }
    }

    public class IPPacket : Packet
    {
        internal IPPacket(byte[] bytes, DateTime date, PacketDotNet.IPv4Packet ip)
            : base(bytes, date)
        {
            SourceAddress = ip.SourceAddress;
            DestinationAddress = ip.DestinationAddress;
            IPProtocol = ip.Protocol.ToString();
        }

        public IPAddress SourceAddress { get; private set; }
        public IPAddress DestinationAddress { get; private set; }
        public string IPProtocol { get; private set; }
    }

    public class TCPPacket : IPPacket
    {
        internal TCPPacket(byte[] bytes, DateTime date, PacketDotNet.IPv4Packet ip, PacketDotNet.TcpPacket tcp)
            : base(bytes, date, ip)
        {
            SourcePort = tcp.SourcePort;
            DestinationPort = tcp.DestinationPort;
            SequenceNumber = tcp.SequenceNumber;
            AcknowledgementNumber = tcp.AcknowledgmentNumber;
            Fin = tcp.Finished;
            Rst = tcp.Reset;
            Data = tcp.PayloadData ?? new byte[0];
        }

        public int SourcePort { get; private set; }
        public int DestinationPort { get; private set; }
        public long SequenceNumber { get; private set; }
        public long AcknowledgementNumber { get; private set; }
        public bool Fin { get; private set; }
        public bool Rst { get; private set; }
        /// <summary>
        /// The TCP payload.
        /// </summary>
        public byte[] Data { get; private set; }
    }

    public class UDPPacket : IPPacket
    {
        internal UDPPacket(byte[] bytes, DateTime date, PacketDotNet.IPv4Packet ip, PacketDotNet.UdpPacket udp)
            : base(bytes, date, ip)
        {
            SourcePort = udp.SourcePort;
        }

        /// <summary>
        /// Only the source port is kept in this stub, whereas SharpPcap's UDPPacket also exposes
        /// the destination port.
        /// </summary>
        public int SourcePort { get; private set; }
    }
}
