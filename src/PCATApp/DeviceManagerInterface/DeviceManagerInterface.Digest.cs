using Talvavan.Logging;
using Talvavan.PCATApp.ImageManagement;

namespace Talvavan.PCATApp.DeviceManagerInterface
{
    public partial class DeviceManagerInterface
    {
        /// <summary>
        /// Has the device service's digest tool write the digests of a verified download of the
        /// flat build (its rawprogram and patch XMLs with the options) into the output folder.
        /// </summary>
        public bool CreateDigestForVipDownload(string buildPath, ImgManagementService.DownloadBuildOptions options, string outPath)
        {
            Logger.LogInfo("Creating the digests of the flat build - " + buildPath + " in - " + outPath);
            return Response.Call(() => Quts.Digests.Create(options.RawXmlList, options.PatchXmlList, options.MemoryType.ToString(), options.Erase, options.ResetAfterDownload, options.Slot, outPath));
        }
    }
}
