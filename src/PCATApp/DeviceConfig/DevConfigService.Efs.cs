using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.DeviceConfig
{
    /// <summary>
    /// A device's file systems: the primary (PRI on the command line), the alternate (ALT) and a
    /// hot-plugged one.
    /// </summary>
    public enum EFSFileSystem
    {
        MOBILE = 0,
        ALTERNATE = 1,
        HOTPLUG = 2
    }

    public enum EFSType
    {
        DIR = 0,
        FILE,
        LINK
    }

    public class EFSFileAttribute
    {
        public long fileSize { get; set; }

        /// <summary>
        /// The permissions, e.g. "rw-r--r--".
        /// </summary>
        public string attributes { get; set; }
        public int mode { get; set; }
        public int numberOfLinks { get; set; }
        public string createdTime { get; set; }
        public string modifiedTime { get; set; }
    }

    /// <summary>
    /// An entry of an EFS directory. Items order by name; as a comparer, directories come
    /// first, then files, then links, each by name.
    /// </summary>
    public struct EFSItem : IComparer<EFSItem>, IComparable<EFSItem>
    {
        public string name { get; set; }
        public EFSType efsType { get; set; }

        public int Compare(EFSItem x, EFSItem y)
        {
            return x.efsType != y.efsType ? x.efsType.CompareTo(y.efsType) : x.CompareTo(y);
        }

        public int CompareTo(EFSItem other)
        {
            int result = StringComparer.OrdinalIgnoreCase.Compare(name, other.name);
            return result != 0 ? result : string.CompareOrdinal(name, other.name);
        }
    }

    public partial class DevConfigService
    {
        /// <summary>
        /// Polls the EFS state once a second for up to timeoutSeconds; raises
        /// DeviceCallbackServices.OnEfsReadyEvent when it is ready.
        /// </summary>
        public bool IsEfsReady(int timeoutSeconds)
        {
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (true)
            {
                bool ready = false;
                string where = string.Empty;
                if (!Call(d => { ready = Quts.EfsClient.IsReady(d); where = d.ChipOf(protocolHandle).Name + " of the device - " + d.Description; })) return false;
                if (ready)
                {
                    DeviceCallbackServices.RaiseEfsReadyEvent("EFS State = READY on the " + where);
                    return true;
                }
                if (DateTime.Now >= end) return response.Set(ErrorCodes.INVALID_STATE, "The EFS is not ready");
                Thread.Sleep(1000);
            }
        }

        public bool ValidateSpc(QutsDevice device, string spc)
        {
            return Call(d => d.CheckSpc(spc));
        }

        public bool HasAlternateFileSystem()
        {
            bool has = false;
            return Call(d => has = Quts.EfsClient.HasAlternate(d)) && has;
        }

        public bool IsPathExists(string path, EFSFileSystem fs)
        {
            bool exists = false;
            return Call(d => exists = Quts.EfsClient.Exists(d, (int)fs, path)) && exists;
        }

        public bool GetDirectoryContents(ref List<EFSItem> items, string dirPath, EFSFileSystem fs)
        {
            List<Quts.EfsStat> entries = null;
            if (!Call(d => entries = Quts.EfsClient.List(d, (int)fs, dirPath))) return false;
            items = entries.Select(e => new EFSItem { name = e.Name, efsType = e.IsLink ? EFSType.LINK : e.IsDirectory ? EFSType.DIR : EFSType.FILE }).ToList();
            return true;
        }

        public bool GetFileAttributes(ref EFSFileAttribute attr, string filePath, EFSFileSystem fs)
        {
            Quts.EfsStat stat = null;
            if (!Call(d => stat = Quts.EfsClient.Stat(d, (int)fs, filePath))) return false;
            attr.fileSize = stat.Size;
            attr.mode = stat.Mode;
            attr.attributes = new string(Enumerable.Range(0, 9).Select(i => (stat.Mode & (0x100 >> i)) == 0 ? '-' : "rwx"[i % 3]).ToArray());
            attr.numberOfLinks = stat.Links;
            attr.createdTime = stat.Created.ToString("yyyy-MM-dd HH:mm:ss");
            attr.modifiedTime = stat.Modified.ToString("yyyy-MM-dd HH:mm:ss");
            return true;
        }

        public bool CreateDirectory(string path, EFSFileSystem fs)
        {
            return Call(d => Quts.EfsClient.MakeDirectory(d, (int)fs, path));
        }

        /// <summary>
        /// Removes an empty directory.
        /// </summary>
        public bool DeleteDirectory(string path, EFSFileSystem fs)
        {
            return Call(d => Quts.EfsClient.RemoveDirectory(d, (int)fs, path));
        }

        /// <summary>
        /// Removes a directory with everything in it.
        /// </summary>
        public bool DeleteTree(string path, EFSFileSystem fs)
        {
            return Call(d => Quts.EfsClient.RemoveTree(d, (int)fs, path));
        }

        public bool DeleteFile(string path, EFSFileSystem fs)
        {
            return Call(d => Quts.EfsClient.Delete(d, (int)fs, path));
        }

        /// <summary>
        /// Writes a host file to the phone; the phone directory must exist.
        /// </summary>
        public bool CopyPCToPhone(string pcPath, string phonePath, EFSFileSystem fs)
        {
            return Call(d => Quts.EfsClient.WriteFile(d, (int)fs, phonePath, File.ReadAllBytes(pcPath)));
        }

        /// <summary>
        /// Reads a phone file into a host file; an existing host file is replaced only with overwrite.
        /// </summary>
        public bool CopyPhoneToPC(string pcPath, string phonePath, EFSFileSystem fs, bool overwrite)
        {
            if (!overwrite && File.Exists(pcPath)) return response.Set(ErrorCodes.FAILED, "The host file exists - " + pcPath);
            return Call(d => File.WriteAllBytes(pcPath, Quts.EfsClient.ReadFile(d, (int)fs, phonePath)));
        }

        /// <summary>
        /// Writes a host file to the phone, first making the phone directories it lacks.
        /// </summary>
        public bool CreateDirectoryAndWriteFile(string pcPath, string phonePath, EFSFileSystem fs)
        {
            return Call(d =>
            {
                string[] parts = phonePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string dir = string.Empty;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    dir += "/" + parts[i];
                    if (!Quts.EfsClient.Exists(d, (int)fs, dir)) Quts.EfsClient.MakeDirectory(d, (int)fs, dir);
                }
                Quts.EfsClient.WriteFile(d, (int)fs, phonePath, File.ReadAllBytes(pcPath));
            });
        }
    }
}
