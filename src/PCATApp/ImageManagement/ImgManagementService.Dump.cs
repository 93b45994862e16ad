using System;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ImageManagement
{
    public partial class ImgManagementService
    {
        /// <summary>
        /// The DeviceCallbackServices event id of memory dump progress.
        /// </summary>
        public const long DumpProgressEventId = 4L;

        /// <summary>
        /// Collects the memory dump of a crashed device into dumpDir, reporting progress as event 4
        /// ("Memory dump collection progress N%").
        /// </summary>
        public bool StartDumpCollection(QutsDevice device, string dumpDir)
        {
            Action<int> progress = percent => DeviceCallbackServices.RaiseDeviceServiceEvent("Image Management Service", DumpProgressEventId,
                                                                                             "Memory dump collection progress " + percent + "%");
            return Open(device) && Response.Call(() => Quts.ImageClient.CollectDump(device.DeviceHandle, dumpDir, progress));
        }
    }
}
