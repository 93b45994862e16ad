using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ADBService
{
    /// <summary>
    /// The client of the device service's ADB service: waits for a device over ADB and pulls its
    /// tombstones (the 9K memory dumps of a fusion device).
    /// </summary>
    public class AdbManager
    {
        private static readonly AdbManager instance = new AdbManager();

        public static AdbManager Instance
        {
            get { return instance; }
        }

        public ServiceResponse Response { get; private set; } = new ServiceResponse();

        /// <summary>
        /// Waits up to timeoutSeconds for the device's ADB serial number to be online.
        /// </summary>
        public bool AwaitForAdbDevice(QutsDevice device, int timeoutSeconds)
        {
            if (string.IsNullOrEmpty(device.AdbSerialNumber))
                return Response.Set(ErrorCodes.DEVICE_NOT_FOUND, "No ADB serial number for the device - " + device.Description);
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (true)
            {
                List<string> serials = null;
                if (Response.Call(() => serials = Quts.AdbClient.GetDevices()) &&
                    serials.Contains(device.AdbSerialNumber, StringComparer.OrdinalIgnoreCase))
                    return true;
                if (DateTime.Now >= end)
                    return Response.Set(ErrorCodes.DEVICE_NOT_FOUND, "ADB device " + device.AdbSerialNumber + " not online after " + timeoutSeconds + " seconds");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Pulls the device's tombstones over ADB into destDir.
        /// </summary>
        public bool RetrieveTombstones(QutsDevice device, string destDir)
        {
            return Response.Call(() => Quts.AdbClient.PullTombstones(device.AdbSerialNumber, destDir));
        }
    }
}
