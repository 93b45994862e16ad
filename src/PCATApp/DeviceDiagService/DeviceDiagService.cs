/*
 * Opens a diagnostic connection on one DIAG protocol of a device and forces a crash over it.
 * InitializeService picks the first DIAG protocol and passes it to InitializeServiceByProtocol,
 * which stores the protocol handle and whether the open succeeded. ForceCrash refuses to run until
 * that flag is set, and DestroyService clears the flag and the handle. Each outcome is kept in the
 * shared response and read through ErrorString.
 */
using System.Linq;
using Common;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.DeviceDiagService
{
    /// <summary>
    /// The client of the device service's diagnostic service, opened on one DIAG protocol.
    /// </summary>
    public class DeviceDiagService
    {
        private static readonly DeviceDiagService instance = new DeviceDiagService();
        private readonly ServiceResponse response = new ServiceResponse();
        private long protocolHandle;

        public static DeviceDiagService Instance
        {
            get { return instance; }
        }

        public bool isDiagServiceInitialized { get; private set; }

        public string ErrorString
        {
            get { return response.ErrorString; }
        }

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
            // The flag follows this open's outcome, so a failed reopen leaves the service closed
            // even if an earlier open succeeded; the handle is stored either way.
            isDiagServiceInitialized = response.Call(() => Quts.DiagClient.Open(device.DeviceHandle, protocolHandle));
            this.protocolHandle = protocolHandle;
            return isDiagServiceInitialized;
        }

        public bool ForceCrash(QutsDevice device, int crashType, int crashDelay)
        {
            // The crash goes to the device handle passed in, paired with the protocol handle
            // stored at initialization.
            if (!isDiagServiceInitialized) return response.Set(ErrorCodes.SERVICE_NOT_AVAILABLE, "The diag service is not initialized");
            return response.Call(() => Quts.DiagClient.ForceCrash(device.DeviceHandle, protocolHandle, crashType, crashDelay));
        }

        public void DestroyService(QutsDevice device)
        {
            isDiagServiceInitialized = false;
            protocolHandle = 0;
        }
    }
}
