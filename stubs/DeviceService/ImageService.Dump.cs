// Stand-in for the device service's memory dump collection (part of its image management
// service): it reads a crashed device's ramdump/ files into a folder and reports the percentage done.
using System;
using System.IO;
using System.Linq;
using Common;

namespace Quts
{
    public static partial class ImageClient
    {
        /// <summary>
        /// Copies the ramdump/ files of a crashed device into folder, calling progress with the
        /// percentage of bytes copied after each file.
        /// </summary>
        public static void CollectDump(long deviceHandle, string folder, Action<int> progress)
        {
            DeviceFolder device = DeviceFolder.Find(deviceHandle);
            device.RequireMode(DeviceMode.CRASHED, "A memory dump collection");
            string ramdump = device.SubFolder("ramdump");
            FileInfo[] files = Directory.Exists(ramdump) ? new DirectoryInfo(ramdump).GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).ToArray() : new FileInfo[0];
            if (files.Length == 0)
                throw new ServiceException(ErrorCodes.FAILED, "The device has no memory dump to collect");
            Directory.CreateDirectory(folder);
            long total = Math.Max(1, files.Sum(f => f.Length));
            long done = 0;
            foreach (FileInfo file in files)
            {
                file.CopyTo(Path.Combine(folder, file.Name), true);
                done += file.Length;
                if (progress != null) progress((int)(done * 100 / total));
            }
        }
    }
}
