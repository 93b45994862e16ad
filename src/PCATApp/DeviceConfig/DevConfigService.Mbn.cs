using System;
using System.Collections.Generic;
using System.Linq;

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

    /// <summary>
    /// One modem configuration of a device with its state on subscriptions 0-2. Sorted by type,
    /// the default item first, then by description.
    /// </summary>
    public struct MBNItem : IComparer<MBNItem>, IComparable<MBNItem>
    {
        public string sConfigId { get; set; }
        public byte[] byteConfigId { get; set; }
        public string sDescription { get; set; }
        public string sVersion { get; set; }
        public long lSize { get; set; }
        public string sPath { get; set; }
        public MBNType mbnType { get; set; }
        public bool bDefault { get; set; }
        public bool[] bActive { get; set; }
        public bool[] bPending { get; set; }
        public bool[] bInActive { get; set; }

        public int Compare(MBNItem x, MBNItem y)
        {
            return x.CompareTo(y);
        }

        public int CompareTo(MBNItem other)
        {
            if (mbnType != other.mbnType) return mbnType.CompareTo(other.mbnType);
            if (bDefault != other.bDefault) return bDefault ? -1 : 1;
            int byDescription = string.Compare(sDescription, other.sDescription, StringComparison.OrdinalIgnoreCase);
            return byDescription != 0 ? byDescription : string.CompareOrdinal(sConfigId, other.sConfigId);
        }
    }

    public static class MBNUtils
    {
        public static bool ByteEquality(byte[] a, byte[] b)
        {
            if (a == null || b == null) return a == b;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// The item's row: DESCRIPTION, TYPE, SIZE (IN BYTES), SUB0, SUB1, SUB2, VERSION, ID, PATH.
        /// A subscription shows Default, Active, Pending, Inactive (another item is set) or nothing.
        /// </summary>
        public static List<string> CreateItemList(MBNItem item)
        {
            List<string> row = new List<string> { item.sDescription, item.mbnType.ToString(), item.lSize.ToString() };
            for (int i = 0; i <= 2; i++)
            {
                if (item.bDefault) row.Add("Default");
                else if (item.bActive[i]) row.Add("Active");
                else if (item.bPending[i]) row.Add("Pending");
                else row.Add(item.bInActive[i] ? "Inactive" : string.Empty);
            }
            row.AddRange(new[] { item.sVersion, item.sConfigId, item.sPath });
            return row;
        }
    }

    public partial class DevConfigService
    {
        public bool GetDefaultMbnItem(ref MBNItem item, MBNType type)
        {
            MBNItem found = new MBNItem();
            if (!Call(device => found = ToItem(Quts.MbnClient.Default(device, type.ToString()), type, true))) return false;
            item = found;
            return true;
        }

        /// <summary>
        /// The device's items of the type, without the default one.
        /// </summary>
        public bool GetMbnItems(ref List<MBNItem> items, MBNType type)
        {
            List<MBNItem> found = null;
            if (!Call(device => found = Quts.MbnClient.List(device, type.ToString()).Select(c => ToItem(c, type, false)).ToList())) return false;
            items = found;
            return true;
        }

        /// <summary>
        /// The config id active on the subscription; empty when none.
        /// </summary>
        public bool GetActivatedMBN(ref byte[] configId, int sub, int arg3, MBNType type)
        {
            byte[] id = null;
            if (!Call(device => id = Quts.MbnClient.Activated(device, sub, type.ToString()))) return false;
            configId = id;
            return true;
        }

        /// <summary>
        /// The config id pending on the subscription; empty when none.
        /// </summary>
        public bool GetPendedMBN(ref byte[] configId, int sub, int arg3, MBNType type)
        {
            byte[] id = null;
            if (!Call(device => id = Quts.MbnClient.Pending(device, sub, type.ToString()))) return false;
            configId = id;
            return true;
        }

        /// <summary>
        /// Makes the subscription's pending item of the type its active one.
        /// </summary>
        public bool ActivateMBNItem(int sub, int arg2, MBNMode mode, MBNType type)
        {
            return Call(device => Quts.MbnClient.Activate(device, sub, type.ToString()));
        }

        public bool DeactivateMBNItem(int sub, MBNType type)
        {
            return Call(device => Quts.MbnClient.Deactivate(device, sub, type.ToString()));
        }

        /// <summary>
        /// Makes the item the subscription's pending one.
        /// </summary>
        public bool SelectMBNItem(byte[] configId, int sub, int arg3, MBNType type)
        {
            return Call(device => Quts.MbnClient.Select(device, configId, sub, type.ToString()));
        }

        /// <summary>
        /// Checks the item against the chip the service is open on.
        /// </summary>
        public bool ValidateMBNItem(byte[] configId, int sub, out string result, string arg4, MBNType type)
        {
            string outcome = string.Empty;
            bool ok = Call(device => outcome = Quts.MbnClient.Validate(device, device.ChipOf(protocolHandle).Name, configId, sub, type.ToString()));
            result = outcome;
            return ok;
        }

        public bool RemoveMBN(byte[] configId, MBNType type)
        {
            return Call(device => Quts.MbnClient.Remove(device, configId, type.ToString()));
        }

        /// <summary>
        /// Stores an MBN file's contents on the device as an item of the type.
        /// </summary>
        public bool WriteMBN(byte[] data, MBNType type)
        {
            return Call(device => Quts.MbnClient.Write(device, data, type.ToString()));
        }

        private static MBNItem ToItem(Quts.MbnConfig config, MBNType type, bool isDefault)
        {
            return new MBNItem
            {
                sConfigId = BitConverter.ToString(config.Id).Replace("-", string.Empty),
                byteConfigId = config.Id,
                sDescription = config.Description,
                sVersion = config.Version,
                lSize = config.Size,
                sPath = config.Path,
                mbnType = type,
                bDefault = isDefault,
                bActive = new bool[3],
                bPending = new bool[3],
                bInActive = new bool[3]
            };
        }
    }
}
