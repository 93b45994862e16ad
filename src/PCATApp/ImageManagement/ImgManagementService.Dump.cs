using System;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ImageManagement
{
    public partial class ImgManagementService
    {
        public bool StartDumpCollection(QutsDevice device, string dumpDir)
        {
            throw new NotImplementedException();
        }
    }
}
