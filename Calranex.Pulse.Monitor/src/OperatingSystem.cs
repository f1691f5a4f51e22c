using System;

namespace Calranex.Pulse
{
    internal class OperatingSystem : IOperatingSystemDetector
    {
        #region IOperatingSystemDetector Members

        /// <summary>
        /// Maps Windows NT major version 6 to Vista and 5 to XP; any other version or platform
        /// gives Other.
        /// </summary>
        public DeviceType CurrentOperatingSystem
        {
            get 
            {
                System.OperatingSystem opSystem = System.Environment.OSVersion;

                if (opSystem.Platform == PlatformID.Win32NT && opSystem.Version.Major == 6)
                    return DeviceType.Vista;
                else if (opSystem.Platform == PlatformID.Win32NT && opSystem.Version.Major == 5)
                    return DeviceType.XP;
                return DeviceType.Other;
            }
        }

        #endregion
    }
}
