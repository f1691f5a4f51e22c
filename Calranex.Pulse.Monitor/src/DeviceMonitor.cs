using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Calranex.Pulse.Extensions;
using SharpPcap;
using SharpPcap.Packets;

namespace Calranex.Pulse
{
  /// <summary>
  /// Monitors network traffic for a specific network device and its bound 
  /// address. 
  /// </summary>
  /// <remarks>
  /// <para>
  /// Traffic for the bound address is captured on the specified network 
  /// device and classified into the given categories.
  /// </para>
  /// <para>
  /// Concrete instances of category classes define the rules for 
  /// categorizing packets and containers for categorizing packet data. 
  /// Concrete instances of accumulator classes define how packet data is 
  /// aggregated over time.
  /// </para>
  /// </remarks>
  class DeviceMonitor
  {
    #region event declaration
    /// <summary>
    /// Raised when media traffic results are available.
    /// </summary>
    public event EventHandler<ResultsEventArgs> ResultsReady;
    #endregion

    #region fields
    private List<IPacketCategory> categories;
    private Guid _userID;
    private Network _network;
    private IPAddress _ipAddress;
    private PcapDevice _nic;
    private ILogger log;
    private int counter;
    private long receivedBytes;
    private long classifiedBytes;
    private bool disabled;
    #endregion

    /// <summary>
    /// Categories are copied into a list, so later changes to the caller's sequence do not affect
    /// classification. The address may be null, because only nic, categories and log are checked.
    /// </summary>
    public DeviceMonitor(Guid userID,
                         PcapDevice nic, 
                         IPAddress address, 
                         Network networkType, 
                         IEnumerable<IPacketCategory> categories,
                         ILogger log)
    {
      //validate parameters
      if (nic == null)
        throw new ArgumentNullException("nic");
      if (categories == null)
        throw new ArgumentNullException("categories");
      if (categories.Count() == 0)
        throw new ArgumentException("categories");
      if (log == null)
        throw new ArgumentNullException("log");

      _userID = userID;
      _network = networkType;
      _nic = nic;
      _ipAddress = address;
      this.categories = new List<IPacketCategory>(categories);
      this.log = log;
    }

    public long ClassifiedBytes
    {
      get { return classifiedBytes; }
    }

    public long ReceivedBytes
    {
      get { return receivedBytes; }
    }

    public IPAddress DeviceAddress
    {
      get { return _ipAddress; }
    }

    public void StartCapture()
    {
      // This is set only after closing the device raised an access violation. From then on, the
      // device is never reopened.
      if (disabled)
      {
        log.LogError("Network packet capture could not be started for device {0}.", _nic.PcapName);
        return;
      }

      // A restart after StopCapture subscribes once, not again beside the earlier subscription.
      _nic.PcapOnPacketArrival -= device_PcapOnPacketArrival;
      _nic.PcapOnCaptureStopped -= device_PcapOnCaptureStopped;
      _nic.PcapOnPacketArrival += device_PcapOnPacketArrival;
      _nic.PcapOnCaptureStopped += device_PcapOnCaptureStopped;
      // This opens the device in non-promiscuous mode with a read timeout of 0.
      _nic.PcapOpen(false, 0);
      _nic.PcapStartCapture();
      log.LogInfo("Started analyzing network traffic for device {0} ({1})",
                  _nic.PcapDescription, _nic.IpAddress);
    }

    public void StopCapture()
    {
      // Waits up to 250 ms for the capture thread to stop. Stopping raises the capture-stopped
      // event, which reports the final results.
      _nic.PcapStopCapture(250);
      try
      {
        _nic.PcapClose();
      }
      catch (AccessViolationException)
      {
          // closing the device can fail with an access violation inside the capture library;
          // continuing to access this particular device results in an error.

          // the app is still usable (we can still access other network devices) -  log the error and don't use this adapter anymore
          disabled = true;
          log.LogError("Attempt to close device {0} failed. Network packet capture is now disabled for this device.", _nic.PcapName);
      }
    }

    /// <summary>
    /// Obtains accumulated results from packet capture
    /// </summary>
    /// <param name="captureEnded">
    /// True if capture ended; else false.
    /// </param>
    public void ReportResults(bool captureEnded)
    {
      // The message reads "has ended" or "has not ended".
      log.LogInfo("Collecting capture results from {0}. Capture has {1}ended.",
                  _nic.PcapDescription, 
                  captureEnded ? string.Empty : "not ");

      var results = new List<TestResultPC>();
      foreach (var c in categories)
      {
        // Each category's accumulator hands over and removes its finished results. Every record is
        // stamped with this monitor's network and user before being raised in ResultsReady.
        results.AddRange(c.Accumulator.GetResults(captureEnded)
                          .ForEach(r =>
                          {
                            r.Network = _network;
                            r.UserId = _userID;
                          }));
      }
      log.LogInfo("Collected {0} result records from {1}.",
                  results.Count,
                  _nic.PcapDescription);
      OnResultsReady(results);
    }

    #region private methods
    private void OnResultsReady(IEnumerable<TestResultPC> results)
    {
      if (ResultsReady != null)
      {
        ResultsReady(this, new ResultsEventArgs(results));
      }
    }
    #endregion

    #region event handlers
    //event handler for when a packet is received on the current device
    private void device_PcapOnPacketArrival(object sender, Packet p)
    {
      int packetByteCount = p.Bytes.Length;
      var ip = p as IPPacket;
      //if the packet is an IP packet, and the packet is destined for current ip address, process it
      if (ip != null && ip.DestinationAddress.Equals(_nic.IpAddress))
      {
        counter++;
        bool found = false;
        // Categories are tried in list order. Once an exclusive category has matched, later
        // exclusive ones are skipped, but non-exclusive ones still see the packet, so bytes can be
        // counted by several accumulators.
        foreach (var c in categories)
        {
          //unless this packet category is exclusive, and we have already found another category for this packet
          if (! (found && c.IsExclusive)) 
          {
            if (c.Specification.IsSatisfiedBy(ip))
            {
              c.Accumulator.Add(ip);
              if (c.IsExclusive)
              {
                found = true;
                string sport = "??";
                string dport = string.Empty;
                var tcp = ip as TCPPacket;
                if (tcp != null)
                {
                  sport = tcp.SourcePort.ToString();
                }
                else
                {
                  var udp = ip as UDPPacket;
                  if (udp != null)
                  {
                    sport = udp.SourcePort.ToString();
                  }
                }
                log.LogDebug("{0} classified as {1} ({2} packet from {3}:{4}{5})",
                             counter, c.Name, ip.IPProtocol, ip.SourceAddress, sport, dport);
              }
            }
          }
        }

        // ReceivedBytes counts every inbound IP packet, while ClassifiedBytes counts only packets
        // claimed by an exclusive category. The difference between them is unclassified traffic.
        receivedBytes += p.Bytes.Length;
        if (found)
        {
          classifiedBytes += packetByteCount;
        }
        else
        {
          //remaining code is for logging
          string sport = "??";
          string dport = string.Empty;

          var tcp = ip as TCPPacket;
          if (tcp != null)
          {
            sport = tcp.SourcePort.ToString();
          }
          else
          {
            var udp = ip as UDPPacket;
            if (udp != null)
            {
              sport = udp.SourcePort.ToString();
            }
          }
          log.LogDebug("{0} unclassified ({1} packet from {2}:{3}{4})",
                       counter, ip.IPProtocol, ip.SourceAddress, sport, dport);
        }
      }
    }

    //event handler for when capture is stopped on the current device
    //this reports the accumulated results back to the consumer of this interface.
    private void device_PcapOnCaptureStopped(object sender, bool error)
    {
      string errorValue = error ? " due to an error" : string.Empty;
      log.LogInfo("Stopped network traffic analysis for device {0} ({1}){2}", 
                     _nic.PcapDescription, _nic.IpAddress, errorValue);
      ReportResults(true);
    }
    #endregion
  }
}
