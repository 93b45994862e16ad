using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talvavan.CommonUtils.MetaBuild;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// Sample builds in fresh temporary folders (formats: src/CommonUtils/MetaBuild/MetaBuild.cs).
    /// </summary>
    public static class TestBuilds
    {
        public static readonly string[] StorageTypes = { "ufs", "emmc" };
        public static readonly string[] Flavors = { "asic", "core_asic" };

        /// <summary>
        /// Writes a meta build with the storage types ufs and emmc (programmer
        /// &lt;type&gt;/prog_firehose_&lt;type&gt;.elf, boot.img shared by the flavors) and the flavors asic and
        /// core_asic (rawprogram0.xml, patch0.xml, system.img); each file's text names its storage
        /// type and flavor, e.g. "ufs asic system". Returns the path of its contents.xml.
        /// </summary>
        public static string MetaBuild(string id = "META.TEST.1.0-00001")
        {
            string root = TestDevices.NewFolder();
            XElement contents = new XElement("contents", new XAttribute("id", id));
            foreach (string type in StorageTypes)
            {
                Write(root, type + "/prog_firehose_" + type + ".elf", "programmer " + type);
                Write(root, type + "/boot.img", type + " boot");
                XElement storage = new XElement("storage", new XAttribute("type", type), new XAttribute("programmer", type + "/prog_firehose_" + type + ".elf"), Listed(type + "/boot.img"));
                foreach (string flavor in Flavors)
                {
                    string dir = type + "/" + flavor + "/";
                    Write(root, dir + "system.img", type + " " + flavor + " system");
                    Write(root, dir + "rawprogram0.xml", new XElement("data",
                        Program("boot", "boot.img", 0), Program("system", "system.img", 64), Program("misc", "", 1088)).ToString());
                    Write(root, dir + "patch0.xml", new XElement("patches", new XElement("patch", new XAttribute("filename", "DISK"),
                        new XAttribute("start_sector", 2), new XAttribute("byte_offset", 88), new XAttribute("size_in_bytes", 8), new XAttribute("value", "NUM_DISK_SECTORS-34."))).ToString());
                    storage.Add(new XElement("flavor", new XAttribute("name", flavor), Listed(dir + "rawprogram0.xml"), Listed(dir + "patch0.xml"), Listed(dir + "system.img")));
                }
                contents.Add(storage);
            }
            string path = Path.Combine(root, "contents.xml");
            contents.Save(path);
            return path;
        }

        /// <summary>
        /// A flat build of a new sample meta build for the storage type and flavor; returns its folder.
        /// </summary>
        public static string FlatBuild(string storageType = "ufs", string flavor = "asic")
        {
            MetaBuild meta = new MetaBuild(MetaBuild());
            meta.ReadMeta();
            string folder = TestDevices.NewFolder();
            meta.FlattenMetaBuild(folder, storageType, flavor, meta.GetDeviceProgrammerFile(storageType, flavor));
            return folder;
        }

        private static XElement Program(string label, string fileName, int startSector)
        {
            return new XElement("program", new XAttribute("label", label), new XAttribute("filename", fileName),
                new XAttribute("start_sector", startSector), new XAttribute("num_partition_sectors", 64), new XAttribute("physical_partition_number", 0));
        }

        private static XElement Listed(string path)
        {
            return new XElement("file", new XAttribute("path", path));
        }

        private static void Write(string root, string relative, string text)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
