using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Talvavan.Logging;

namespace Talvavan.CommonUtils.MetaBuild
{
    /// <summary>
    /// A meta build: a folder whose contents.xml names, for each storage type and product flavor,
    /// the device programmer and the files of the download. Paths are relative to that folder:
    /// <code>
    /// &lt;contents id="META.LA.1.0-00042"&gt;
    ///   &lt;storage type="ufs" programmer="ufs/prog_firehose_ddr.elf"&gt;
    ///     &lt;file path="ufs/boot.img"/&gt;                  (a file of every flavor)
    ///     &lt;flavor name="asic"&gt;
    ///       &lt;file path="ufs/asic/rawprogram0.xml"/&gt;
    ///       &lt;file path="ufs/asic/patch0.xml"/&gt;
    ///       &lt;file path="ufs/asic/system.img"/&gt;
    ///     &lt;/flavor&gt;
    ///   &lt;/storage&gt;
    /// &lt;/contents&gt;
    /// </code>
    /// A flat build, what FlattenMetaBuild writes, is one folder holding the device programmer (a
    /// *firehose*.elf or .mbn), the rawprogram*.xml and patch*.xml files and the images they name:
    /// rawprogram: &lt;data&gt;&lt;program label="system" filename="system.img" start_sector="64" .../&gt;&lt;/data&gt;
    /// (a filename relative to the XML's folder; an empty one writes nothing);
    /// patch: &lt;patches&gt;&lt;patch filename="DISK" start_sector="..." byte_offset="..." size_in_bytes="..." value="..."/&gt;&lt;/patches&gt;.
    /// </summary>
    public class MetaBuild
    {
        public const string ContentsFileName = "contents.xml";
        private readonly string contentsFile;
        private XElement contents;

        /// <summary>
        /// The path is the meta build's contents.xml or the folder holding it.
        /// </summary>
        public MetaBuild(string path)
        {
            contentsFile = Path.GetFullPath(Directory.Exists(path) ? Path.Combine(path, ContentsFileName) : path);
            MetaBuildPath = Path.GetDirectoryName(contentsFile);
            StorageTypes = new List<string>();
            ProductFlavors = new List<string>();
        }

        public string MetaBuildPath { get; private set; }
        public string MetaBuildId { get; private set; }
        public List<string> StorageTypes { get; private set; }
        public List<string> ProductFlavors { get; private set; }

        /// <summary>
        /// Reads contents.xml: the id (else the folder's name), the storage types and the flavors.
        /// </summary>
        public void ReadMeta()
        {
            contents = XDocument.Load(contentsFile).Root;
            MetaBuildId = (string)contents.Attribute("id") ?? Path.GetFileName(MetaBuildPath);
            StorageTypes = contents.Elements("storage").Select(s => (string)s.Attribute("type")).Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            ProductFlavors = contents.Descendants("flavor").Select(f => (string)f.Attribute("name")).Where(f => !string.IsNullOrEmpty(f)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The full path of the programmer of the storage type that offers the flavor; empty when none.
        /// </summary>
        public string GetDeviceProgrammerFile(string memoryType, string flavor)
        {
            string programmer = Storages(memoryType, flavor).Select(s => (string)s.Attribute("programmer")).FirstOrDefault(p => !string.IsNullOrEmpty(p));
            return programmer == null ? string.Empty : Path.GetFullPath(Path.Combine(MetaBuildPath, programmer));
        }

        /// <summary>
        /// Copies the device programmer and the files of the storage type and flavor (empty: all)
        /// into the folder; false, with the reason logged, when nothing matches or a file is missing.
        /// </summary>
        public bool FlattenMetaBuild(string outFolder, string memoryType, string flavor, string deviceProgrammer)
        {
            try
            {
                List<string> files = Storages(memoryType, flavor)
                    .SelectMany(s => s.Elements("file").Concat(Flavors(s, flavor).SelectMany(f => f.Elements("file"))))
                    .Select(f => Path.Combine(MetaBuildPath, (string)f.Attribute("path") ?? string.Empty)).ToList();
                if (files.Count == 0)
                {
                    Logger.ConsoleLog("No files in the meta build for memory type - " + memoryType + " & flavor - " + flavor, LogLevel.Error);
                    return false;
                }
                files.Insert(0, deviceProgrammer);
                string missing = files.FirstOrDefault(f => !File.Exists(f));
                if (missing != null)
                {
                    Logger.ConsoleLog("File of the meta build - " + missing + " not exist", LogLevel.Error);
                    return false;
                }
                Directory.CreateDirectory(outFolder);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(outFolder, Path.GetFileName(file)), true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to flatten the meta build - " + MetaBuildPath);
                return false;
            }
        }

        /// <summary>
        /// The storages of the memory type (empty: all) that offer the flavor. The memory type
        /// may be the lower-cased enum name ("memorytypeufs" names storage type "ufs"). A storage
        /// without flavors offers every flavor.
        /// </summary>
        private IEnumerable<XElement> Storages(string memoryType, string flavor)
        {
            string type = (memoryType ?? string.Empty).Trim().ToLowerInvariant();
            if (type.StartsWith("memorytype")) type = type.Substring("memorytype".Length);
            return contents.Elements("storage").Where(s =>
                (type.Length == 0 || string.Equals((string)s.Attribute("type"), type, StringComparison.OrdinalIgnoreCase)) &&
                (!s.Elements("flavor").Any() || Flavors(s, flavor).Any()));
        }

        private static IEnumerable<XElement> Flavors(XElement storage, string flavor)
        {
            return storage.Elements("flavor").Where(f => string.IsNullOrEmpty(flavor) || string.Equals((string)f.Attribute("name"), flavor, StringComparison.OrdinalIgnoreCase));
        }
    }
}
