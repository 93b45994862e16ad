using System.Collections.Generic;
using Common;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ImageManagement
{
    /// <summary>
    /// The image management service as the device service defines it: the modes a device that
    /// takes images can be in.
    /// </summary>
    public class ImageManagementService
    {
        public enum DeviceImageMode
        {
            Unknown = 0,
            VPCrash,
            SaharaFlasherMode
        }
    }

    /// <summary>
    /// The client of the device service's image management service: reset, emergency download,
    /// memory dump collection and flashing of a device.
    /// </summary>
    public partial class ImgManagementService : ImageManagementService
    {
        private static readonly ImgManagementService instance = new ImgManagementService();
        private readonly HashSet<long> sessions = new HashSet<long>();

        public static ImgManagementService Instance
        {
            get { return instance; }
        }

        public ServiceResponse Response { get; private set; } = new ServiceResponse();

        public bool InitializeService(QutsDevice device)
        {
            if (!Response.Call(() => Quts.ImageClient.GetMode(device.DeviceHandle))) return false;
            lock (sessions) sessions.Add(device.DeviceHandle);
            return true;
        }

        public void DestroyService(QutsDevice device)
        {
            lock (sessions) sessions.Remove(device.DeviceHandle);
        }

        public bool ResetDevice(QutsDevice device, int timeoutSeconds)
        {
            return Open(device) && Response.Call(() => Quts.ImageClient.Reset(device.DeviceHandle));
        }

        public bool ForceToEdl(QutsDevice device)
        {
            return Open(device) && Response.Call(() => Quts.ImageClient.ForceToEdl(device.DeviceHandle));
        }

        public DeviceImageMode GetDeviceMode(QutsDevice device)
        {
            DeviceMode mode = DeviceMode.Unknown;
            if (!Open(device) || !Response.Call(() => mode = Quts.ImageClient.GetMode(device.DeviceHandle))) return DeviceImageMode.Unknown;
            return mode == DeviceMode.CRASHED ? DeviceImageMode.VPCrash : mode == DeviceMode.EDL ? DeviceImageMode.SaharaFlasherMode : DeviceImageMode.Unknown;
        }

        /// <summary>
        /// True when the service is open on the device. Monitor mode uses a crashed device's
        /// service without InitializeService, so the service is opened here then.
        /// </summary>
        private bool Open(QutsDevice device)
        {
            lock (sessions)
            {
                if (sessions.Contains(device.DeviceHandle)) return true;
            }
            return InitializeService(device);
        }
    }
}
