using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Calranex.Pulse
{
    /// <summary>
    /// The Win32 IP Helper call that lists TCP connections with their owning processes. The table
    /// is a 4-byte row count followed by 24-byte rows.
    /// </summary>
    public static class IpHelper
    {
        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern uint GetExtendedTcpTable(IntPtr tcpTable, ref int tcpTableLength, bool sort, int ipVersion, TcpTableType tableClass, int reserved);

        public enum AddressFamily
        {
            AF_INET = 2
        }

        public enum TcpTableType
        {
            OwnerPidAll = 5
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TcpTable
        {
            public int length;
        }

        /// <summary>
        /// Addresses and ports are in network byte order; each port fills the low two of its four
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TcpRow
        {
            public TcpState state;
            public uint localAddr;
            public byte localPort1;
            public byte localPort2;
            public byte localPort3;
            public byte localPort4;
            public uint remoteAddr;
            public byte remotePort1;
            public byte remotePort2;
            public byte remotePort3;
            public byte remotePort4;
            public int owningPid;
        }
    }
}
