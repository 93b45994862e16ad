using System;

namespace Talvavan.PCATApp.DeviceConfig
{
    public partial class DevConfigService
    {
        public bool BackupQcn(string path, string spc, bool arg3, int timeout, string filterPath) { throw new NotImplementedException(); }
        public bool RestoreQcn(string path, string spc, bool esnMismatch, bool arg4, int timeout, string filterPath) { throw new NotImplementedException(); }
        public bool CefsBackup(string path, EFSFileSystem fs) { throw new NotImplementedException(); }
    }
}
