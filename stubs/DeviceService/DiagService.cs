// Stand-in for the device service's diagnostic service: a forced crash over a DIAG protocol puts
// the device folder in the crashed mode.
using Common;

namespace Quts
{
    public static class DiagClient
    {
        /// <summary>
        /// Opens the diagnostic service on one DIAG protocol of a normal device.
        /// </summary>
        public static void Open(long deviceHandle, long protocolHandle)
        {
            DeviceFolder device = DeviceFolder.Find(deviceHandle);
            device.RequireMode(DeviceMode.NORMAL, "The diagnostic service");
            device.ChipOf(protocolHandle);
        }

        public static void ForceCrash(long deviceHandle, long protocolHandle, int crashType, int crashDelay)
        {
            Open(deviceHandle, protocolHandle);
            DeviceFolder.Find(deviceHandle).SetMode(DeviceMode.CRASHED);
        }
    }
}
