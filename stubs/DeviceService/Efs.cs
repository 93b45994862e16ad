// Stand-in for the EFS part of the device service's device configuration service: a device's
// file systems are folders of the device folder, efs/ (primary) and efs_alt/ (alternate, where the
// device has one); device paths such as "/policyman/carrier_policy.xml" map plainly into them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;

namespace Quts
{
    /// <summary>
    /// What the EFS tells of one directory, file or link.
    /// </summary>
    public class EfsStat
    {
        public string Name { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsLink { get; set; }
        public long Size { get; set; }
        public int Mode { get; set; }
        public int Links { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }

    /// <summary>
    /// EFS calls on a device; fileSystem 0 is the primary EFS, 1 the alternate.
    /// </summary>
    public static class EfsClient
    {
        // Mode bits: the entry type, and the permissions 0644 (0444 read-only), 0111 and 0777.
        private const int DirectoryType = 0x4000, FileType = 0x8000, LinkType = 0xA000;
        private const int ReadWrite = 0x1A4, ReadOnly = 0x124, Execute = 0x49, All = 0x1FF;

        /// <summary>
        /// The EFS is ready when the device is normal and has its primary EFS.
        /// </summary>
        public static bool IsReady(DeviceFolder device)
        {
            return device.Mode == DeviceMode.NORMAL && Directory.Exists(device.SubFolder("efs"));
        }

        public static bool HasAlternate(DeviceFolder device)
        {
            return Directory.Exists(device.SubFolder("efs_alt"));
        }

        public static bool Exists(DeviceFolder device, int fileSystem, string path)
        {
            string local = Local(device, fileSystem, path);
            return File.Exists(local) || Directory.Exists(local);
        }

        public static EfsStat Stat(DeviceFolder device, int fileSystem, string path)
        {
            string local = Local(device, fileSystem, path);
            if (!File.Exists(local) && !Directory.Exists(local)) throw NotFound(path);
            return StatOf(local);
        }

        public static List<EfsStat> List(DeviceFolder device, int fileSystem, string path)
        {
            string local = Local(device, fileSystem, path);
            if (!Directory.Exists(local)) throw new ServiceException(ErrorCodes.FAILED, "No such directory - " + path);
            return Directory.GetFileSystemEntries(local).Select(StatOf).ToList();
        }

        public static void MakeDirectory(DeviceFolder device, int fileSystem, string path)
        {
            string local = Local(device, fileSystem, path);
            if (File.Exists(local) || Directory.Exists(local)) throw new ServiceException(ErrorCodes.FAILED, "Already exists - " + path);
            if (!Directory.Exists(Path.GetDirectoryName(local))) throw NotFound(ParentOf(path));
            Directory.CreateDirectory(local);
        }

        public static void RemoveDirectory(DeviceFolder device, int fileSystem, string path)
        {
            string local = DirectoryPath(device, fileSystem, path);
            if (Directory.EnumerateFileSystemEntries(local).Any()) throw new ServiceException(ErrorCodes.FAILED, "Directory not empty - " + path);
            Directory.Delete(local);
        }

        public static void RemoveTree(DeviceFolder device, int fileSystem, string path)
        {
            Directory.Delete(DirectoryPath(device, fileSystem, path), true);
        }

        public static void Delete(DeviceFolder device, int fileSystem, string path)
        {
            File.Delete(FilePath(device, fileSystem, path));
        }

        public static byte[] ReadFile(DeviceFolder device, int fileSystem, string path)
        {
            return File.ReadAllBytes(FilePath(device, fileSystem, path));
        }

        /// <summary>
        /// Writes a file, replacing one that is there; its directory must exist.
        /// </summary>
        public static void WriteFile(DeviceFolder device, int fileSystem, string path, byte[] data)
        {
            string local = Local(device, fileSystem, path);
            if (Directory.Exists(local)) throw new ServiceException(ErrorCodes.FAILED, "Is a directory - " + path);
            if (!Directory.Exists(Path.GetDirectoryName(local))) throw NotFound(ParentOf(path));
            File.WriteAllBytes(local, data);
        }

        private static string Local(DeviceFolder device, int fileSystem, string path)
        {
            device.RequireMode(DeviceMode.NORMAL, "The EFS");
            string root = fileSystem == 0 ? device.SubFolder("efs") : fileSystem == 1 ? device.SubFolder("efs_alt") : null;
            if (root == null || !Directory.Exists(root)) throw new ServiceException(ErrorCodes.FAILED, "The device has no file system " + fileSystem);
            return Path.Combine(root, (path ?? string.Empty).TrimStart('/'));
        }

        private static string DirectoryPath(DeviceFolder device, int fileSystem, string path)
        {
            string local = Local(device, fileSystem, path);
            if (!Directory.Exists(local)) throw new ServiceException(ErrorCodes.FAILED, "No such directory - " + path);
            return local;
        }

        private static string FilePath(DeviceFolder device, int fileSystem, string path)
        {
            string local = Local(device, fileSystem, path);
            if (Directory.Exists(local)) throw new ServiceException(ErrorCodes.FAILED, "Is a directory - " + path);
            if (!File.Exists(local)) throw new ServiceException(ErrorCodes.FAILED, "No such file - " + path);
            return local;
        }

        private static string ParentOf(string path)
        {
            int slash = path.TrimEnd('/').LastIndexOf('/');
            return slash <= 0 ? "/" : path.Substring(0, slash);
        }

        private static ServiceException NotFound(string path)
        {
            return new ServiceException(ErrorCodes.FAILED, "No such file or directory - " + path);
        }

        /// <summary>
        /// Size, mode (type and permission bits), links (a directory counts itself, its parent
        /// and each sub-directory) and times of an entry.
        /// </summary>
        private static EfsStat StatOf(string local)
        {
            FileSystemInfo info = Directory.Exists(local) ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local);
            EfsStat stat = new EfsStat { Name = info.Name, Created = info.CreationTime, Modified = info.LastWriteTime };
            stat.IsLink = (info.Attributes & FileAttributes.ReparsePoint) != 0;
            stat.IsDirectory = !stat.IsLink && info is DirectoryInfo;
            int permissions = (info.Attributes & FileAttributes.ReadOnly) != 0 ? ReadOnly : ReadWrite;
            if (stat.IsLink)
            {
                stat.Mode = LinkType | All;
                stat.Links = 1;
            }
            else if (stat.IsDirectory)
            {
                stat.Mode = DirectoryType | permissions | Execute;
                stat.Links = 2 + Directory.GetDirectories(local).Length;
            }
            else
            {
                stat.Mode = FileType | permissions;
                stat.Links = 1;
                stat.Size = ((FileInfo)info).Length;
            }
            return stat;
        }
    }
}
