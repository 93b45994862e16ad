using Common;

namespace Talvavan.PCATApp.DeviceConfig
{
    public partial class DevConfigService
    {
        /// <summary>
        /// Writes the device's NV items that the filter file admits (all items for an empty
        /// filter path), with its ESN, to an xQCN file.
        /// </summary>
        public bool BackupQcn(string path, string spc, bool arg3, int timeout, string filterPath)
        {
            return Call(device => Quts.QcnClient.Backup(device, path, filterPath));
        }

        /// <summary>
        /// Writes an xQCN file's items that the filter file admits into the device; the device
        /// refuses a wrong SPC and, unless esnMismatch is set, a file of another ESN.
        /// </summary>
        public bool RestoreQcn(string path, string spc, bool esnMismatch, bool arg4, int timeout, string filterPath)
        {
            return Call(device => Quts.QcnClient.Restore(device, path, spc, esnMismatch, filterPath));
        }

        /// <summary>
        /// Writes an image of the primary or alternate EFS tree to the file.
        /// </summary>
        public bool CefsBackup(string path, EFSFileSystem fs)
        {
            if (fs == EFSFileSystem.HOTPLUG) return response.Set(ErrorCodes.FAILED, "A CEFS backup of the hotplug file system is not supported");
            return Call(device => Quts.QcnClient.CefsBackup(device, fs == EFSFileSystem.ALTERNATE, path));
        }
    }
}
