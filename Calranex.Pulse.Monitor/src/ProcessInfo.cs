using System;
using System.Net;

namespace Calranex.Pulse
{
    /// <summary>
    /// Holds information on a process, including its local and remote addresses.
    /// </summary>
    /// 
    /// <remarks>
    /// This class is immutable and you may create multiple instances for the same process.
    /// </remarks>
    public class ProcessInfo
    {
        int id;
        string name;

        IPAddress localAddress;
        IPAddress remoteAddress;

        int localPort;
        int remotePort;

        /// <summary>
        /// The ID of the process.
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        /// <summary>
        /// The name of the process.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The local address of the process, the local computer's NIC address.
        /// </summary>
        public IPAddress LocalAddress
        {
            get { return localAddress; }
        }

        /// <summary>
        /// The local port used by the process.
        /// </summary>
        public int LocalPort
        {
            get { return localPort; }
        }

        /// <summary>
        /// The remote address associated with this process, computer sending/receiving the data.
        /// </summary>
        public IPAddress RemoteAddress
        {
            get { return remoteAddress; }
        }

        /// <summary>
        /// The remote port associated with this process.
        /// </summary>
        public int RemotePort
        {
            get { return remotePort; }
        }

        /// <summary>
        /// Takes the address and port out of each endpoint, so later changes to the endpoint
        /// objects do not affect this instance.
        /// </summary>
        public ProcessInfo(int id, string name, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            // Zero is accepted as a process ID; only negative values are rejected.
            if (id < 0)
                throw new ArgumentOutOfRangeException("id");

            if (name == null)
                throw new ArgumentNullException("name");
            // An empty name is rejected like a null one, though with ArgumentException rather than
            // ArgumentNullException.
            if (name == "")
                throw new ArgumentException("name");

            if (localEndPoint == null)
                throw new ArgumentNullException("localEndPoint");
            if (remoteEndPoint == null)
                throw new ArgumentNullException("remoteEndPoint");

            this.id = id;
            this.name = name;

            this.localAddress = localEndPoint.Address;
            this.localPort = localEndPoint.Port;

            this.remoteAddress = remoteEndPoint.Address;
            this.remotePort = remoteEndPoint.Port;
        }

        /// <summary>
        /// Formats as name, then local address:port, then remote address:port, with two spaces
        /// between the endpoints.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}:{2}  {3}:{4}", name,
                localAddress, localPort,
                remoteAddress, remotePort);
        }
    }
}
