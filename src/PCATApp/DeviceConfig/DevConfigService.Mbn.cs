using System;
using System.Collections.Generic;

namespace Talvavan.PCATApp.DeviceConfig
{
    public enum MBNType
    {
        HW = 0,
        SW
    }

    public enum MBNMode
    {
        NORMAL = 0
    }

    public struct MBNItem : IComparer<MBNItem>, IComparable<MBNItem>
    {
        public string sConfigId { get; set; }
        public byte[] byteConfigId { get; set; }
        public string sDescription { get; set; }
        public MBNType mbnType { get; set; }
        public bool bDefault { get; set; }
        public bool[] bActive { get; set; }
        public bool[] bPending { get; set; }
        public bool[] bInActive { get; set; }

        public int Compare(MBNItem x, MBNItem y) { throw new NotImplementedException(); }
        public int CompareTo(MBNItem other) { throw new NotImplementedException(); }
    }

    public static class MBNUtils
    {
        public static bool ByteEquality(byte[] a, byte[] b) { throw new NotImplementedException(); }
        public static List<string> CreateItemList(MBNItem item) { throw new NotImplementedException(); }
    }

    public partial class DevConfigService
    {
        public bool GetDefaultMbnItem(ref MBNItem item, MBNType type) { throw new NotImplementedException(); }
        public bool GetMbnItems(ref List<MBNItem> items, MBNType type) { throw new NotImplementedException(); }
        public bool GetActivatedMBN(ref byte[] configId, int sub, int arg3, MBNType type) { throw new NotImplementedException(); }
        public bool GetPendedMBN(ref byte[] configId, int sub, int arg3, MBNType type) { throw new NotImplementedException(); }
        public bool ActivateMBNItem(int sub, int arg2, MBNMode mode, MBNType type) { throw new NotImplementedException(); }
        public bool DeactivateMBNItem(int sub, MBNType type) { throw new NotImplementedException(); }
        public bool SelectMBNItem(byte[] configId, int sub, int arg3, MBNType type) { throw new NotImplementedException(); }
        public bool ValidateMBNItem(byte[] configId, int sub, out string result, string arg4, MBNType type) { throw new NotImplementedException(); }
        public bool RemoveMBN(byte[] configId, MBNType type) { throw new NotImplementedException(); }
        public bool WriteMBN(byte[] data, MBNType type) { throw new NotImplementedException(); }
    }
}
