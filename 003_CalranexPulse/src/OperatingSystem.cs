using System;

namespace Calranex.Pulse
{
    internal class OperatingSystem : IOperatingSystemDetector
    {
        #region IOperatingSystemDetector Members

        /// <summary>
        /// Maps Windows NT major version 6 to Pc_x64 and 5 to Pc; any other version or platform
        /// gives Unknown.
        /// </summary>
        public DeviceType CurrentOperatingSystem
        {
            get 
            {
                System.OperatingSystem opSystem = System.Environment.OSVersion;

                if (opSystem.Platform == PlatformID.Win32NT && opSystem.Version.Major == 6)
                    return DeviceType.Pc_x64;
                else if (opSystem.Platform == PlatformID.Win32NT && opSystem.Version.Major == 5)
                    return DeviceType.Pc;
                return DeviceType.Unknown;
            }
        }

        #endregion
    }
}
