// Stand-in for the device service's ADB service: lists the devices ADB sees (normal devices with
// an ADB serial number) and pulls a device's tombstones/ into a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;

namespace Quts
{
    public static class AdbClient
    {
        /// <summary>
        /// The ADB serial numbers of the devices online over ADB.
        /// </summary>
        public static List<string> GetDevices()
        {
            return DeviceFolder.All().Where(d => d.Mode == DeviceMode.NORMAL && !string.IsNullOrEmpty(d.AdbSerialNumber)).Select(d => d.AdbSerialNumber).ToList();
        }

        /// <summary>
        /// Copies the tombstones/ files of the device with this ADB serial number into folder.
        /// </summary>
        public static void PullTombstones(string adbSerial, string folder)
        {
            DeviceFolder device = DeviceFolder.All().FirstOrDefault(d => string.Equals(d.AdbSerialNumber, adbSerial, StringComparison.OrdinalIgnoreCase));
            if (device == null)
                throw new ServiceException(ErrorCodes.DEVICE_NOT_FOUND, "ADB device " + adbSerial + " not found");
            device.RequireMode(DeviceMode.NORMAL, "ADB");
            string tombstones = device.SubFolder("tombstones");
            if (!Directory.Exists(tombstones) || Directory.GetFiles(tombstones).Length == 0)
                throw new ServiceException(ErrorCodes.FAILED, "ADB device " + adbSerial + " has no tombstones");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(tombstones))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        }
    }
}
