// Stand-in for the device service's xQCN backup and restore and its CEFS backup: an xQCN file is
// plain XML holding the device's ESN (NV item 0) and the NV items a filter file admits; a CEFS image
// is a zip of the device's EFS tree (efs/ or efs_alt/).
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Common;

namespace Quts
{
    public static class QcnClient
    {
        /// <summary>
        /// Writes the device's NV items that the filter admits, with the device's ESN, to the file.
        /// </summary>
        public static void Backup(DeviceFolder device, string path, string filterPath)
        {
            List<NvItem> items = device.ReadNv();
            HashSet<int> filter = ReadFilter(filterPath);
            new XElement("xqcn", new XAttribute("esn", Esn(items)),
                items.Where(i => filter == null || filter.Contains(i.Id)).Select(i =>
                    new XElement("item", new XAttribute("id", i.Id), new XAttribute("name", i.Name), new XAttribute("sub", i.Sub), i.Value))).Save(path);
        }

        /// <summary>
        /// Writes the file's items that the filter admits into the device, after checking the SPC
        /// and, unless a mismatch is allowed, that the file's ESN is the device's.
        /// </summary>
        public static void Restore(DeviceFolder device, string path, string spc, bool allowEsnMismatch, string filterPath)
        {
            if (!File.Exists(path)) throw new ServiceException(ErrorCodes.FAILED, "The xQcn file " + path + " not found");
            device.CheckSpc(spc);
            XElement xqcn;
            try
            {
                xqcn = XElement.Load(path);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new ServiceException(ErrorCodes.FAILED, "The file " + path + " is not an xQcn file: " + ex.Message);
            }
            List<NvItem> items = device.ReadNv();
            string esn = (string)xqcn.Attribute("esn");
            if (!allowEsnMismatch && esn != Esn(items))
                throw new ServiceException(ErrorCodes.FAILED, "The ESN of the xQcn file (" + esn + ") differs from the device's (" + Esn(items) + ")");
            HashSet<int> filter = ReadFilter(filterPath);
            foreach (XElement i in xqcn.Elements("item"))
            {
                NvItem item = new NvItem { Id = (int)i.Attribute("id"), Name = (string)i.Attribute("name"), Sub = (int)i.Attribute("sub"), Value = i.Value };
                if (filter != null && !filter.Contains(item.Id)) continue;
                items.RemoveAll(n => n.Id == item.Id && n.Sub == item.Sub);
                items.Add(item);
            }
            device.WriteNv(items);
        }

        /// <summary>
        /// Writes a zip image of the device's primary or alternate EFS tree to the file.
        /// </summary>
        public static void CefsBackup(DeviceFolder device, bool alternate, string path)
        {
            string efs = device.SubFolder(alternate ? "efs_alt" : "efs");
            if (!Directory.Exists(efs)) throw new ServiceException(ErrorCodes.FAILED, "The device has no " + (alternate ? "alternate" : "primary") + " EFS");
            if (File.Exists(path)) File.Delete(path);
            ZipFile.CreateFromDirectory(efs, path);
        }

        private static string Esn(List<NvItem> items)
        {
            NvItem esn = items.FirstOrDefault(i => i.Id == 0);
            return esn == null ? string.Empty : esn.Value;
        }

        /// <summary>
        /// The NV item ids a filter file admits; null (all items) for no filter file.
        /// </summary>
        private static HashSet<int> ReadFilter(string filterPath)
        {
            if (string.IsNullOrEmpty(filterPath)) return null;
            return new HashSet<int>(XElement.Load(filterPath).Elements("nv").Select(n => (int)n.Attribute("id")));
        }
    }
}
