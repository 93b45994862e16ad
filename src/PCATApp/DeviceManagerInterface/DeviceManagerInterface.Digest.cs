using System;
using Talvavan.PCATApp.ImageManagement;

namespace Talvavan.PCATApp.DeviceManagerInterface
{
    public partial class DeviceManagerInterface
    {
        public bool CreateDigestForVipDownload(string buildPath, ImgManagementService.DownloadBuildOptions options, string outPath)
        {
            throw new NotImplementedException();
        }
    }
}
