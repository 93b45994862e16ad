using System;
using System.Collections.Generic;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.DeviceConfig
{
    public enum EFSFileSystem
    {
        MOBILE = 0,
        PRI = MOBILE,
        ALTERNATE = 1,
        ALT = ALTERNATE,
        HOTPLUG = 2
    }

    public enum EFSType
    {
        FILE = 0,
        DIR,
        LINK
    }

    public class EFSFileAttribute
    {
        public long fileSize { get; set; }
        public string attributes { get; set; }
        public int mode { get; set; }
        public int numberOfLinks { get; set; }
        public string createdTime { get; set; }
        public string modifiedTime { get; set; }
    }

    public struct EFSItem : IComparer<EFSItem>, IComparable<EFSItem>
    {
        public string name { get; set; }
        public EFSType efsType { get; set; }

        public int Compare(EFSItem x, EFSItem y)
        {
            throw new NotImplementedException();
        }

        public int CompareTo(EFSItem other)
        {
            throw new NotImplementedException();
        }
    }

    public partial class DevConfigService
    {
        public bool IsEfsReady(int timeoutSeconds) { throw new NotImplementedException(); }
        public bool ValidateSpc(QutsDevice device, string spc) { throw new NotImplementedException(); }
        public bool HasAlternateFileSystem() { throw new NotImplementedException(); }
        public bool IsPathExists(string path, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool GetDirectoryContents(ref List<EFSItem> items, string dirPath, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool GetFileAttributes(ref EFSFileAttribute attr, string filePath, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool CreateDirectory(string path, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool DeleteDirectory(string path, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool DeleteTree(string path, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool DeleteFile(string path, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool CopyPCToPhone(string pcPath, string phonePath, EFSFileSystem fs) { throw new NotImplementedException(); }
        public bool CopyPhoneToPC(string pcPath, string phonePath, EFSFileSystem fs, bool overwrite) { throw new NotImplementedException(); }
        public bool CreateDirectoryAndWriteFile(string pcPath, string phonePath, EFSFileSystem fs) { throw new NotImplementedException(); }
    }
}
