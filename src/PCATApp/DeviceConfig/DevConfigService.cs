using System;
using System.Linq;
using Common;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.DeviceConfig
{
    /// <summary>
    /// The client of the device service's device configuration service, opened on one DIAG
    /// protocol of a device: EFS, NV items, xQCN/CEFS and MBNs.
    /// </summary>
    public partial class DevConfigService
    {
        private static readonly DevConfigService instance = new DevConfigService();
        private readonly ServiceResponse response = new ServiceResponse();

        public static DevConfigService Instance
        {
            get { return instance; }
        }

        public int ErrorCode
        {
            get { return response.ErrorCode; }
        }

        public string ErrorString
        {
            get { return response.ErrorString; }
        }

        /// <summary>
        /// The device and DIAG protocol the service is open on; 0 when closed.
        /// </summary>
        private long deviceHandle;
        private long protocolHandle;

        /// <summary>
        /// Opens the service on the device's first DIAG protocol.
        /// </summary>
        public bool InitializeService(QutsDevice device)
        {
            ProtocolInfo diag = device.Protocols.FirstOrDefault(p => p.ProtocolType == ProtocolType.DIAG);
            if (diag == null) return response.Set(ErrorCodes.SERVICE_NOT_AVAILABLE, "No DIAG protocol on the device - " + device.Description);
            return InitializeServiceByProtocol(device, diag.ProtocolHandle);
        }

        public bool InitializeServiceByProtocol(QutsDevice device, long protocolHandle)
        {
            deviceHandle = 0;
            if (!response.Call(() => Quts.DiagClient.Open(device.DeviceHandle, protocolHandle))) return false;
            deviceHandle = device.DeviceHandle;
            this.protocolHandle = protocolHandle;
            return true;
        }

        public void DestroyService(QutsDevice device)
        {
            deviceHandle = 0;
            protocolHandle = 0;
        }

        /// <summary>
        /// Runs a call on the device the service is open on; false with the reason when it is
        /// closed or the call fails.
        /// </summary>
        private bool Call(Action<Quts.DeviceFolder> call)
        {
            if (deviceHandle == 0) return response.Set(ErrorCodes.SERVICE_NOT_AVAILABLE, "The device config service is not initialized");
            return response.Call(() => call(Quts.DeviceFolder.Find(deviceHandle)));
        }
    }
}
