using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Timers;

namespace Calranex.Pulse
{
    /// <summary>
    /// The static state starts on first use of the class. The constructor takes one reading and
    /// then polls every 2000 ms.
    /// </summary>
    public static class NetworkInformation
    {
        /// <summary>
        /// Gets a value indicating if we have an operational network interface.
        /// </summary>
        static bool available;

        /// <summary>
        /// Fired when the available state of the network changes.
        /// </summary>
        public static event EventHandler AvailabilityChanged;

        /// <summary>
        /// Polls interface state.
        /// </summary>
        static Timer timer;

        /// <summary>
        /// Initializes static members of the NetworkInformation class.  Fires
        /// off a timer to periodically check the availability of network interfaces
        /// since there are no suitable events to do so.
        /// </summary>
        static NetworkInformation()
        {
            // Read once up front so IsAvailable holds a real value before the first tick.
            available = CheckAvailability();
            timer = new Timer(2000);
            // Elapsed runs on thread-pool threads, so a check that takes longer than the interval
            // can overlap the next one.
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// Returns a value indicating if there is at least one operational interface we can
        /// use to upload or download sample traffic.
        /// </summary>
        public static bool IsAvailable
        {
            get { return available; }
        }

        /// <summary>
        /// Gets an enumeration of interfaces that we monitor for network availability.
        /// </summary>
        /// <returns>Enumeration of NetworkInterface objects.</returns>
        static System.Collections.Generic.IEnumerable<NetworkInterface> GetInterfaces()
        {
            // Loopback and tunnel interfaces are ignored, as is any interface whose name contains
            // "virtual" in any letter case.
            return
                from  i
                in    NetworkInterface.GetAllNetworkInterfaces()
                where i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.NetworkInterfaceType != NetworkInterfaceType.Tunnel && !i.Name.ToLower().Contains("virtual")
                     
                select i;
        }

        /// <summary>
        ///  Determines if there is at least one interface that is operational and has an IPv4
        ///  address we can use to communicate on.
        /// </summary>
        /// <returns>True if there is an available interface, false otherwise.</returns>
        static bool CheckAvailability()
        {
            // Needs one interface that is up, supports IPv4 and has an IPv4 unicast address. A
            // link with only IPv6 counts as unavailable.
            return
               GetInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.Supports(NetworkInterfaceComponent.IPv4) && n.GetIPProperties().UnicastAddresses.Any(ua => ua.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork));
        }

        /// <summary>
        /// Raises the AvailabilityChanged event.
        /// </summary>
        static void OnAvailabilityChanged()
        {
            if (AvailabilityChanged != null)
            {
                // The event is static, so the sender is null.
                AvailabilityChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised when the network status timer elapses.  Check to see if the available state has
        /// changed and raises the event if so.
        /// </summary>
        /// <param name="sender">Timer that generated the event.</param>
        /// <param name="e">Event information.</param>
        static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            bool a = CheckAvailability();

            // The event fires only when the state changes, not on every tick.
            if (a != available)
            {
                available = a;
                OnAvailabilityChanged();
            }
        }
    }
}
