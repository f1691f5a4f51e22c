/*
 * Turns a raw TCP table row into local and remote endpoints, a connection state and the owning
 * process id.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Calranex.Pulse
{
    public class TcpRow
    {
        private IPEndPoint localEndPoint;
        private IPEndPoint remoteEndPoint;
        private TcpState state;
        private int processId;

        public TcpRow(IpHelper.TcpRow tcpRow)
        {
            this.state = tcpRow.state;
            this.processId = tcpRow.owningPid;

            // Bytes 1 and 2 form the low 16 bits with byte 1 as the high byte, so 0x1F and 0x90
            // give 0x1F90 = 8080. Bytes 3 and 4 land at bits 24 and 16, and IPEndPoint throws for
            // a port above 65535, so construction succeeds only when both are zero.
            int localPort = ((tcpRow.localPort1 << 8) + (tcpRow.localPort2)) + ((tcpRow.localPort3 << 24) + (tcpRow.localPort4 << 16));
            long localAddress = tcpRow.localAddr;
            // The row's address value is passed unchanged to IPEndPoint's long-address
            // constructor.
            localEndPoint = new IPEndPoint(localAddress, localPort);

            // The remote port is assembled from its four bytes the same way as the local port.
            int remotePort = ((tcpRow.remotePort1 << 8) + (tcpRow.remotePort2)) + ((tcpRow.remotePort3 << 24) + (tcpRow.remotePort4 << 16));
            long remoteAddress = tcpRow.remoteAddr;
            remoteEndPoint = new IPEndPoint(remoteAddress, remotePort);
        }

        public IPEndPoint LocalEndPoint
        {
            get { return this.localEndPoint; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return this.remoteEndPoint; }
        }

        public TcpState State
        {
            get { return this.state; }
        }

        public int ProcessId
        {
            get { return this.processId; }
        }
    }
}
