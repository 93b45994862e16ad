using System;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ADBService
{
    public class AdbManager
    {
        private static readonly AdbManager instance = new AdbManager();

        public static AdbManager Instance
        {
            get { return instance; }
        }

        public ServiceResponse Response { get; private set; } = new ServiceResponse();

        public bool AwaitForAdbDevice(QutsDevice device, int timeoutSeconds)
        {
            throw new NotImplementedException();
        }

        public bool RetrieveTombstones(QutsDevice device, string destDir)
        {
            throw new NotImplementedException();
        }
    }
}
