// Stand-in for the device service's device manager (namespace Device.Manager): lists the device
// folders with their protocols and services, names the chip behind a DIAG protocol, and changes a
// device's mode by writing it into the device's folder.
using System.Collections.Generic;
using System.Linq;
using Common;
using Quts;

namespace Device.Manager
{
    public static class DeviceManager
    {
        public enum PORT_TYPE
        {
            DIAG_QSC = 0,
            DIAG_MODEM = 1
        }

        /// <summary>
        /// A client of the device manager; the service runs in this process, so the client's
        /// name is its only client.
        /// </summary>
        public class Client
        {
            private readonly string clientName;

            public Client(string clientName)
            {
                this.clientName = clientName;
            }

            public List<string> getClientList()
            {
                return new List<string> { clientName };
            }

            public List<DeviceInfo> getDeviceList()
            {
                return DeviceFolder.All().Select(d => d.ToDeviceInfo()).ToList();
            }

            public string getChipName(long deviceHandle, long protocolHandle)
            {
                return DeviceFolder.Find(deviceHandle).ChipOf(protocolHandle).Name;
            }

            /// <summary>
            /// Reboots a normal device; it comes back normal.
            /// </summary>
            public void rebootDevice(long deviceHandle)
            {
                DeviceFolder device = DeviceFolder.Find(deviceHandle);
                device.RequireMode(DeviceMode.NORMAL, "Reboot");
                device.SetMode(DeviceMode.NORMAL);
            }
        }
    }
}
