// Stand-in for the device service's image management service: it resets a device, forces it
// into emergency download, and tells the image mode, by reading and writing the device folder.
using Common;

namespace Quts
{
    public static partial class ImageClient
    {
        public static void Reset(long deviceHandle)
        {
            DeviceFolder.Find(deviceHandle).SetMode(DeviceMode.NORMAL);
        }

        public static void ForceToEdl(long deviceHandle)
        {
            DeviceFolder device = DeviceFolder.Find(deviceHandle);
            device.RequireMode(DeviceMode.NORMAL, "A forced emergency download");
            device.SetMode(DeviceMode.EDL);
        }

        public static DeviceMode GetMode(long deviceHandle)
        {
            return DeviceFolder.Find(deviceHandle).Mode;
        }
    }
}
