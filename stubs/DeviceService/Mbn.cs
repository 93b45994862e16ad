// Stand-in for the device service's modem configuration (MBN) calls: a device keeps its MBN files
// in mbn/hw/ and mbn/sw/, and in mbn.xml the default item of each type and, per subscription 0-2 and
// type, the active and pending config ids. A config id is computed from the file's contents; the
// description, version and chip are "key=value" lines in the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Common;

namespace Quts
{
    public class MbnConfig
    {
        public byte[] Id { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public long Size { get; set; }
        public string Path { get; set; }
    }

    public static class MbnClient
    {
        /// <summary>
        /// The device's default item of the type (HW or SW); it has an empty id and no file.
        /// </summary>
        public static MbnConfig Default(DeviceFolder device, string type)
        {
            XElement item = Load(device).Elements("default").FirstOrDefault(d => (string)d.Attribute("type") == type);
            if (item == null) throw new ServiceException(ErrorCodes.FAILED, "The device has no default " + type + " Mbn");
            return new MbnConfig { Id = new byte[0], Description = (string)item.Attribute("description"), Version = (string)item.Attribute("version"), Size = (long)item.Attribute("size"), Path = string.Empty };
        }

        public static List<MbnConfig> List(DeviceFolder device, string type)
        {
            Load(device);
            string folder = device.SubFolder(Path.Combine("mbn", type.ToLower()));
            if (!Directory.Exists(folder)) return new List<MbnConfig>();
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => Read(device, f)).ToList();
        }

        public static byte[] Activated(DeviceFolder device, int sub, string type)
        {
            return FromHex((string)Sub(Load(device), sub, type).Attribute("active"));
        }

        public static byte[] Pending(DeviceFolder device, int sub, string type)
        {
            return FromHex((string)Sub(Load(device), sub, type).Attribute("pending"));
        }

        /// <summary>
        /// Makes the item the pending config of the subscription.
        /// </summary>
        public static void Select(DeviceFolder device, byte[] id, int sub, string type)
        {
            Find(device, id, type);
            XElement mbn = Load(device);
            Sub(mbn, sub, type).SetAttributeValue("pending", Hex(id));
            Save(device, mbn);
        }

        /// <summary>
        /// Makes the subscription's pending config its active one.
        /// </summary>
        public static void Activate(DeviceFolder device, int sub, string type)
        {
            XElement mbn = Load(device);
            XElement state = Sub(mbn, sub, type);
            if (string.IsNullOrEmpty((string)state.Attribute("pending"))) throw new ServiceException(ErrorCodes.FAILED, "No pending " + type + " Mbn on subscription " + sub);
            state.SetAttributeValue("active", (string)state.Attribute("pending"));
            state.SetAttributeValue("pending", string.Empty);
            Save(device, mbn);
        }

        public static void Deactivate(DeviceFolder device, int sub, string type)
        {
            XElement mbn = Load(device);
            XElement state = Sub(mbn, sub, type);
            if (string.IsNullOrEmpty((string)state.Attribute("active"))) throw new ServiceException(ErrorCodes.FAILED, "No active " + type + " Mbn on subscription " + sub);
            state.SetAttributeValue("active", string.Empty);
            Save(device, mbn);
        }

        /// <summary>
        /// Checks that the item's contents are intact and that it is made for the given chip.
        /// </summary>
        public static string Validate(DeviceFolder device, string chip, byte[] id, int sub, string type)
        {
            Sub(Load(device), sub, type);
            string file = Find(device, id, type);
            byte[] data = File.ReadAllBytes(file);
            if (!ConfigId(data).SequenceEqual(id)) throw new ServiceException(ErrorCodes.FAILED, "The Mbn " + Hex(id) + " is corrupted");
            string madeFor = Field(data, "chip");
            if (madeFor != null && !string.Equals(madeFor, chip, StringComparison.OrdinalIgnoreCase))
                throw new ServiceException(ErrorCodes.FAILED, "The Mbn " + Hex(id) + " is made for chip " + madeFor + ", the device's is " + chip);
            return "The Mbn " + Hex(id) + " is valid for chip " + chip + " on subscription " + sub;
        }

        public static void Remove(DeviceFolder device, byte[] id, string type)
        {
            string file = Find(device, id, type);
            string hex = Hex(id);
            if (Load(device).Elements("sub").Any(s => (string)s.Attribute("type") == type && ((string)s.Attribute("active") == hex || (string)s.Attribute("pending") == hex)))
                throw new ServiceException(ErrorCodes.FAILED, "The Mbn " + hex + " is active or pending");
            File.Delete(file);
        }

        /// <summary>
        /// Stores an MBN file of the type; its config id is computed from its contents.
        /// </summary>
        public static void Write(DeviceFolder device, byte[] data, string type)
        {
            Load(device);
            if (Field(data, "description") == null) throw new ServiceException(ErrorCodes.FAILED, "The file is not an Mbn: it has no description");
            byte[] id = ConfigId(data);
            if (List(device, type).Any(c => c.Id.SequenceEqual(id))) throw new ServiceException(ErrorCodes.FAILED, "The Mbn " + Hex(id) + " is already on the device");
            string folder = device.SubFolder(Path.Combine("mbn", type.ToLower()));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Hex(id) + ".mbn"), data);
        }

        private static string Find(DeviceFolder device, byte[] id, string type)
        {
            MbnConfig config = List(device, type).FirstOrDefault(c => c.Id.SequenceEqual(id));
            if (config == null) throw new ServiceException(ErrorCodes.FAILED, "No " + type + " Mbn " + Hex(id) + " on the device");
            return device.SubFolder(config.Path);
        }

        private static MbnConfig Read(DeviceFolder device, string file)
        {
            byte[] data = File.ReadAllBytes(file);
            return new MbnConfig { Id = ConfigId(data), Description = Field(data, "description"), Version = Field(data, "version") ?? string.Empty, Size = data.Length, Path = file.Substring(device.Path.Length + 1).Replace('\\', '/') };
        }

        /// <summary>
        /// The first 8 bytes of the SHA-1 of the contents.
        /// </summary>
        private static byte[] ConfigId(byte[] data)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return sha.ComputeHash(data).Take(8).ToArray();
            }
        }

        private static string Field(byte[] data, string key)
        {
            string line = Encoding.UTF8.GetString(data).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(key + "="));
            return line == null ? null : line.Substring(key.Length + 1);
        }

        private static XElement Load(DeviceFolder device)
        {
            string xml = device.SubFolder("mbn.xml");
            if (!File.Exists(xml)) throw new ServiceException(ErrorCodes.SERVICE_NOT_AVAILABLE, "The device has no Mbn support");
            return XElement.Load(xml);
        }

        private static void Save(DeviceFolder device, XElement mbn)
        {
            mbn.Save(device.SubFolder("mbn.xml"));
        }

        /// <summary>
        /// The state of one subscription and type, added when missing.
        /// </summary>
        private static XElement Sub(XElement mbn, int sub, string type)
        {
            if (sub < 0 || sub > 2) throw new ServiceException(ErrorCodes.FAILED, "Subscription " + sub + " out of range");
            XElement state = mbn.Elements("sub").FirstOrDefault(s => (int)s.Attribute("n") == sub && (string)s.Attribute("type") == type);
            if (state == null)
            {
                state = new XElement("sub", new XAttribute("n", sub), new XAttribute("type", type), new XAttribute("active", ""), new XAttribute("pending", ""));
                mbn.Add(state);
            }
            return state;
        }

        private static string Hex(byte[] id)
        {
            return BitConverter.ToString(id).Replace("-", string.Empty);
        }

        private static byte[] FromHex(string hex)
        {
            hex = hex ?? string.Empty;
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
