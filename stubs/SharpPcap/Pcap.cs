// Stand-in for the SharpPcap 2.x capture API that the monitor is written against. It keeps only
// the members the monitor calls and hands the capture itself on to SharpPcap 6 (libpcap).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SharpPcap.LibPcap;
using SharpPcap.Packets;

namespace SharpPcap
{
    public static class Pcap
    {
        /// <summary>
        /// Every capture device libpcap finds now, each wrapped anew.
        /// </summary>
        public static List<PcapDevice> GetAllDevices()
        {
            return LibPcapLiveDeviceList.New().Select(d => new PcapDevice(d)).ToList();
        }
    }

    public class PcapDevice
    {
        private readonly LibPcapLiveDevice device;

        internal PcapDevice(LibPcapLiveDevice device)
        {
            this.device = device;
        }

        public event Action<object, Packet> PcapOnPacketArrival;
        public event Action<object, bool> PcapOnCaptureStopped;

        public string PcapName
        {
            get { return device.Name; }
        }

        public string PcapDescription
        {
            get { return device.Description ?? device.Name; }
        }

        /// <summary>
        /// The device's first IPv4 address, or null.
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                return device.Addresses
                    .Select(a => a.Addr == null ? null : a.Addr.ipAddress)
                    .FirstOrDefault(a => a != null && a.AddressFamily == AddressFamily.InterNetwork);
            }
        }

        /// <summary>
        /// Opens in immediate mode, so each packet is handed on as it arrives rather than when
        /// libpcap's buffer fills. SharpPcap 6 drops its handlers when a device closes, so they
        /// are added at each open.
        /// </summary>
        public void PcapOpen(bool promiscuous, int readTimeout)
        {
            device.OnPacketArrival += device_OnPacketArrival;
            device.OnCaptureStopped += device_OnCaptureStopped;
            device.Open(new DeviceConfiguration
            {
                Mode = promiscuous ? DeviceModes.Promiscuous : DeviceModes.None,
                ReadTimeout = readTimeout,
                Immediate = true
            });
        }

        public void PcapStartCapture()
        {
            device.StartCapture();
        }

        /// <summary>
        /// Waits up to the timeout for the capture thread, then raises PcapOnCaptureStopped before
        /// it returns.
        /// </summary>
        public void PcapStopCapture(int timeout)
        {
            device.StopCaptureTimeout = TimeSpan.FromMilliseconds(timeout);
            device.StopCapture();
            OnCaptureStopped(false);
        }

        public void PcapClose()
        {
            device.Close();
        }

        private void device_OnPacketArrival(object sender, PacketCapture e)
        {
            var handler = PcapOnPacketArrival;
            if (handler != null)
            {
                RawCapture raw = e.GetPacket();
                // libpcap stamps UTC; the monitor buckets packets by local time.
                DateTime local = DateTime.SpecifyKind(raw.Timeval.Date, DateTimeKind.Utc).ToLocalTime();
                handler(this, Packet.Parse((int)raw.LinkLayerType, raw.Data, local));
            }
        }

        /// <summary>
        /// A capture that ends on an error reports it; a requested stop reports from PcapStopCapture.
        /// </summary>
        private void device_OnCaptureStopped(object sender, CaptureStoppedEventStatus status)
        {
            if (status != CaptureStoppedEventStatus.CompletedWithoutError)
            {
                OnCaptureStopped(true);
            }
        }

        private void OnCaptureStopped(bool error)
        {
            var handler = PcapOnCaptureStopped;
            if (handler != null)
            {
                handler(this, error);
            }
        }
    }
}
