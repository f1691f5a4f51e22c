/*
 * Builds IPv4 datagrams byte by byte around an ASCII payload and parses them with SharpPcap's
 * Packet.Parse, giving tests TCPPacket and UDPPacket objects. Tcp and Udp write a 20-byte or
 * 8-byte header, Ip puts a 20-byte IPv4 header in front, and Put16 and Put32 write each field in
 * network byte order.
 */
using System;
using System.Net;
using System.Text;
using SharpPcap.Packets;

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// Writes raw IPv4 datagrams and has the capture stand-in decode them as captured packets.
    /// </summary>
    static class Frames
    {
        /// <summary>
        /// TCP flag bits, combined with |; Ack | Fin is 0x11.
        /// </summary>
        public const byte Ack = 0x10, Fin = 0x01, Rst = 0x04;

        public static TCPPacket Tcp(string src, int sport, string dst, int dport, uint seq, uint ack, byte flags, string payload, DateTime? at = null)
        {
            byte[] data = Encoding.ASCII.GetBytes(payload);
            byte[] tcp = new byte[20 + data.Length];
            Put16(tcp, 0, sport); Put16(tcp, 2, dport);
            Put32(tcp, 4, seq); Put32(tcp, 8, ack);
            // 0x50 is a data offset of five 32-bit words, the 20 header bytes; 0xFFFF is the
            // window.
            tcp[12] = 0x50; tcp[13] = flags; Put16(tcp, 14, 0xFFFF);
            data.CopyTo(tcp, 20);
            return (TCPPacket)Packet.Parse(101, Ip(6, src, dst, tcp), at ?? DateTime.Now);
        }

        public static UDPPacket Udp(string src, int sport, string dst, int dport, string payload)
        {
            byte[] data = Encoding.ASCII.GetBytes(payload);
            byte[] udp = new byte[8 + data.Length];
            // The length counts header and payload: a 3-character payload gives 11.
            Put16(udp, 0, sport); Put16(udp, 2, dport); Put16(udp, 4, udp.Length);
            data.CopyTo(udp, 8);
            return (UDPPacket)Packet.Parse(101, Ip(17, src, dst, udp), DateTime.Now);
        }

        static byte[] Ip(byte protocol, string src, string dst, byte[] payload)
        {
            byte[] ip = new byte[20 + payload.Length];
            // 0x45 is version 4 with a five-word header, 64 the TTL; protocol is 6 from Tcp or 17
            // from Udp.
            ip[0] = 0x45; Put16(ip, 2, ip.Length); ip[8] = 64; ip[9] = protocol;
            IPAddress.Parse(src).GetAddressBytes().CopyTo(ip, 12);
            IPAddress.Parse(dst).GetAddressBytes().CopyTo(ip, 16);
            payload.CopyTo(ip, 20);
            return ip;
        }

        /// <summary>
        /// Big-endian: 0x1234 writes 0x12 then 0x34, and Put32 writes 0x01020304 as 01 02 03 04.
        /// </summary>
        static void Put16(byte[] b, int at, int v) { b[at] = (byte)(v >> 8); b[at + 1] = (byte)v; }
        static void Put32(byte[] b, int at, uint v) { Put16(b, at, (int)(v >> 16)); Put16(b, at + 2, (int)(v & 0xFFFF)); }
    }
}
