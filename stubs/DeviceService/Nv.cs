// Stand-in for the NV part of the device service's device configuration service: reads and
// writes a device's NV items (nv.xml in the device folder) by number or name and subscription.
using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace Quts
{
    public static class NvClient
    {
        /// <summary>
        /// The stored value of an item as text.
        /// </summary>
        public static string Read(DeviceFolder device, string itemOrId, int sub)
        {
            device.RequireMode(DeviceMode.NORMAL, "NV access");
            return Find(device.ReadNv(), itemOrId, sub).Value;
        }

        public static void Write(DeviceFolder device, string itemOrId, int sub, string value)
        {
            device.RequireMode(DeviceMode.NORMAL, "NV access");
            List<NvItem> items = device.ReadNv();
            Find(items, itemOrId, sub).Value = value;
            device.WriteNv(items);
        }

        private static NvItem Find(List<NvItem> items, string itemOrId, int sub)
        {
            int id;
            bool byId = int.TryParse(itemOrId, out id);
            List<NvItem> matches = items.Where(i => byId ? i.Id == id : string.Equals(i.Name, itemOrId, StringComparison.OrdinalIgnoreCase)).ToList();
            if (matches.Count == 0) throw new ServiceException(ErrorCodes.FAILED, "NV item " + itemOrId + " is not on the device");
            NvItem item = matches.FirstOrDefault(i => i.Sub == sub);
            if (item == null) throw new ServiceException(ErrorCodes.FAILED, "NV item " + itemOrId + " has no subscription " + sub);
            return item;
        }
    }
}
