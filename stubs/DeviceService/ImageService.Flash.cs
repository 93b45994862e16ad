// Stand-in for the flashing part of the device service's image management service: a Firehose
// download writes the images that rawprogram XMLs name into the device's partitions/ folder
// (partitions/<physical partition>/<label>), reads them back, validates them (SHA-256, or against
// the digests of a verified download, see Digest.cs), provisions UFS and carries out a Firehose
// XML; a flashless (Sahara) download loads the images a Sahara config names into the device's
// flashless/ folder and writes its remote EFS files to the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Common;

namespace Quts
{
    /// <summary>
    /// What a Firehose download is asked to do.
    /// </summary>
    public class FlashOptions
    {
        public string SearchPath { get; set; }
        public string Programmer { get; set; }
        public bool SkipSahara { get; set; }
        public string MemoryType { get; set; }
        public int Slot { get; set; }
        public List<string> RawPrograms { get; set; }
        public List<string> Patches { get; set; }
        public bool Erase { get; set; }
        public bool Reset { get; set; }
        public bool ReadImages { get; set; }
        public string ReadPath { get; set; }

        /// <summary>
        /// 0 none, 1 and 2 SHA-256 of each written image against its source, 3 read back and compare.
        /// </summary>
        public int Validation { get; set; }
        public string ChainedDigests { get; set; }
        public string SignedDigests { get; set; }
        public string UfsProvisioning { get; set; }
        public string FirehoseXml { get; set; }
    }

    public static partial class ImageClient
    {
        /// <summary>
        /// Loads the programmer on a normal or emergency download device (a normal one is sent to
        /// emergency download first; SkipSahara sends none, so the device must be in emergency
        /// download already), then does the one job the options ask for; with Reset the device
        /// comes up normal, else it stays in emergency download.
        /// </summary>
        public static void Flash(long deviceHandle, FlashOptions options, Action<int> progress)
        {
            DeviceFolder device = DeviceFolder.Find(deviceHandle);
            if (options.SkipSahara)
                device.RequireMode(DeviceMode.EDL, "A Firehose download without Sahara");
            else if (device.Mode != DeviceMode.NORMAL && device.Mode != DeviceMode.EDL)
                throw new ServiceException(ErrorCodes.INVALID_STATE, "A Firehose download needs the device in NORMAL or EDL mode, it is in " + device.Mode + " mode");
            else if (!File.Exists(options.Programmer ?? ""))
                throw new ServiceException(ErrorCodes.FAILED, "Device programmer - " + options.Programmer + " not found");
            device.SetMode(DeviceMode.EDL);

            string partitions = device.SubFolder("partitions");
            bool reset = options.Reset;
            if (!string.IsNullOrEmpty(options.UfsProvisioning))
                ProvisionUfs(device, options);
            else if (!string.IsNullOrEmpty(options.FirehoseXml))
                reset |= RunFirehoseXml(partitions, options, progress);
            else if (options.ReadImages)
                ReadImages(partitions, Programs(options), options.ReadPath, progress);
            else
                Program(partitions, options, progress);

            if (reset) device.SetMode(DeviceMode.NORMAL);
        }

        /// <summary>
        /// Loads every image the Sahara config names into a device in emergency download, writes
        /// its remote EFS files (two copies of its EFS) to remoteEfsPath when given, and brings it
        /// up normal.
        /// </summary>
        public static void Flashless(long deviceHandle, string saharaConfig, string remoteEfsPath, Action<int> progress)
        {
            DeviceFolder device = DeviceFolder.Find(deviceHandle);
            device.RequireMode(DeviceMode.EDL, "A Sahara (flashless) download");
            List<XElement> images = Load(saharaConfig, "Sahara config").Descendants("image").ToList();
            if (images.Count == 0)
                throw new ServiceException(ErrorCodes.FAILED, "Sahara config - " + saharaConfig + " names no image");

            string loaded = device.SubFolder("flashless");
            if (Directory.Exists(loaded)) Directory.Delete(loaded, true);
            Directory.CreateDirectory(loaded);
            for (int i = 0; i < images.Count; i++)
            {
                string image = Source((string)images[i].Attribute("image_path"), Path.GetDirectoryName(Path.GetFullPath(saharaConfig)));
                File.Copy(image, Path.Combine(loaded, (string)images[i].Attribute("image_id") + "_" + Path.GetFileName(image)), true);
                progress((i + 1) * 100 / images.Count);
            }

            if (!string.IsNullOrEmpty(remoteEfsPath))
            {
                Directory.CreateDirectory(remoteEfsPath);
                byte[] efs = PackFolder(device.SubFolder("efs"));
                File.WriteAllBytes(Path.Combine(remoteEfsPath, "modem_fs1"), efs);
                File.WriteAllBytes(Path.Combine(remoteEfsPath, "modem_fs2"), efs);
            }
            device.SetMode(DeviceMode.NORMAL);
        }

        private class ProgramEntry
        {
            public string File;
            public string Partition;
            public long Capacity;
        }

        /// <summary>
        /// Writes the images of the rawprogram XMLs (erasing the partitions first when asked),
        /// records the patches, and validates as asked.
        /// </summary>
        private static void Program(string partitions, FlashOptions options, Action<int> progress)
        {
            List<ProgramEntry> programs = Programs(options);
            // A verified (VIP) download checks the whole download against its digests first.
            if (!string.IsNullOrEmpty(options.ChainedDigests) || !string.IsNullOrEmpty(options.SignedDigests))
                Digests.Verify(options.RawPrograms, options.Patches, options.MemoryType, options.Erase, options.Reset, options.Slot, options.ChainedDigests, options.SignedDigests);
            if (options.Erase && Directory.Exists(partitions)) Directory.Delete(partitions, true);
            Directory.CreateDirectory(partitions);

            for (int i = 0; i < programs.Count; i++)
            {
                ProgramEntry entry = programs[i];
                string source = Source(entry.File, options.SearchPath);
                string target = Path.Combine(partitions, entry.Partition);
                WritePartition(source, target, entry.Capacity);
                if ((options.Validation == 1 || options.Validation == 2) && !Sha256(source).SequenceEqual(Sha256(target)))
                    throw new ServiceException(ErrorCodes.FAILED, "SHA256 validation failed for image - " + source + ", the partition " + entry.Partition + " differs");
                progress((i + 1) * 100 / programs.Count);
            }

            foreach (string patchXml in options.Patches ?? new List<string>())
                RecordPatches(partitions, Load(patchXml, "Patch XML").Descendants("patch"));

            if (options.Validation == 3)
            {
                ReadImages(partitions, programs, options.ReadPath, p => { });
                foreach (ProgramEntry entry in programs)
                    if (!Sha256(Source(entry.File, options.SearchPath)).SequenceEqual(Sha256(Path.Combine(options.ReadPath, Path.GetFileName(entry.File)))))
                        throw new ServiceException(ErrorCodes.FAILED, "Read back validation failed for image - " + entry.File);
            }
        }

        /// <summary>
        /// The program entries of the rawprogram XMLs that carry an image.
        /// </summary>
        private static List<ProgramEntry> Programs(FlashOptions options)
        {
            List<ProgramEntry> programs = new List<ProgramEntry>();
            foreach (string rawProgram in options.RawPrograms ?? new List<string>())
                programs.AddRange(Load(rawProgram, "Rawprogram XML").Descendants("program").Select(Entry).Where(p => !string.IsNullOrEmpty(p.File)));
            if (programs.Count == 0)
                throw new ServiceException(ErrorCodes.FAILED, "The rawprogram XMLs name no image to program");
            return programs;
        }

        private static ProgramEntry Entry(XElement command)
        {
            string label = (string)command.Attribute("label");
            string file = (string)command.Attribute("filename");
            long sectors = ParseLong((string)command.Attribute("num_partition_sectors"));
            long sectorSize = ParseLong((string)command.Attribute("SECTOR_SIZE_IN_BYTES"));
            return new ProgramEntry
            {
                File = file,
                Partition = Path.Combine(((string)command.Attribute("physical_partition_number")) ?? "0", string.IsNullOrEmpty(label) ? Path.GetFileName(file ?? "") : label),
                Capacity = sectors * sectorSize
            };
        }

        /// <summary>
        /// Copies each partition to readPath under its image's file name.
        /// </summary>
        private static void ReadImages(string partitions, List<ProgramEntry> programs, string readPath, Action<int> progress)
        {
            if (string.IsNullOrEmpty(readPath))
                throw new ServiceException(ErrorCodes.FAILED, "No path to read the images into");
            Directory.CreateDirectory(readPath);
            for (int i = 0; i < programs.Count; i++)
            {
                string partition = Path.Combine(partitions, programs[i].Partition);
                if (!File.Exists(partition))
                    throw new ServiceException(ErrorCodes.FAILED, "Partition " + programs[i].Partition + " not found on the device");
                File.Copy(partition, Path.Combine(readPath, Path.GetFileName(programs[i].File)), true);
                progress((i + 1) * 100 / programs.Count);
            }
        }

        /// <summary>
        /// Stores the UFS provisioning XML on the device (its ufs elements configure the LUNs).
        /// </summary>
        private static void ProvisionUfs(DeviceFolder device, FlashOptions options)
        {
            if (string.IsNullOrEmpty(options.MemoryType) || options.MemoryType.IndexOf("ufs", StringComparison.OrdinalIgnoreCase) < 0)
                throw new ServiceException(ErrorCodes.FAILED, "UFS provisioning needs UFS memory, not " + options.MemoryType);
            XElement xml = Load(options.UfsProvisioning, "UFS provisioning XML");
            if (!xml.Descendants("ufs").Any())
                throw new ServiceException(ErrorCodes.FAILED, "UFS provisioning XML - " + options.UfsProvisioning + " has no ufs element");
            xml.Save(device.SubFolder("ufs_provisioning.xml"));
        }

        /// <summary>
        /// Carries out the commands of a Firehose XML on the partitions: program, read, erase,
        /// patch, power (reset) and the commands that change nothing (configure, nop, getstorageinfo).
        /// True when the XML asks for a reset.
        /// </summary>
        private static bool RunFirehoseXml(string partitions, FlashOptions options, Action<int> progress)
        {
            bool reset = false;
            List<XElement> commands = Load(options.FirehoseXml, "Firehose XML").Elements().ToList();
            string xmlFolder = Path.GetDirectoryName(Path.GetFullPath(options.FirehoseXml));
            Directory.CreateDirectory(partitions);
            for (int i = 0; i < commands.Count; i++)
            {
                XElement command = commands[i];
                ProgramEntry entry = Entry(command);
                switch (command.Name.LocalName.ToLowerInvariant())
                {
                    case "program":
                        WritePartition(Source(entry.File, options.SearchPath, xmlFolder), Path.Combine(partitions, entry.Partition), entry.Capacity);
                        break;
                    case "read":
                        ReadImages(partitions, new List<ProgramEntry> { entry }, options.ReadPath, p => { });
                        break;
                    case "erase":
                        // A label erases that partition, none the whole physical partition.
                        string erased = Path.Combine(partitions, command.Attribute("label") == null ? (string)command.Attribute("physical_partition_number") ?? "0" : entry.Partition);
                        if (File.Exists(erased)) File.Delete(erased);
                        if (Directory.Exists(erased)) Directory.Delete(erased, true);
                        break;
                    case "patch":
                        RecordPatches(partitions, new[] { command });
                        break;
                    case "power":
                        reset |= string.Equals((string)command.Attribute("value"), "reset", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "configure":
                    case "nop":
                    case "getstorageinfo":
                        break;
                    default:
                        throw new ServiceException(ErrorCodes.FAILED, "Unsupported Firehose command - " + command.Name.LocalName);
                }
                progress((i + 1) * 100 / commands.Count);
            }
            return reset;
        }

        /// <summary>
        /// Adds the patches to partitions/patches.xml, where the device keeps the patches applied.
        /// </summary>
        private static void RecordPatches(string partitions, IEnumerable<XElement> patches)
        {
            string file = Path.Combine(partitions, "patches.xml");
            XElement applied = File.Exists(file) ? XElement.Load(file) : new XElement("patches");
            applied.Add(patches.Select(p => new XElement(p)));
            applied.Save(file);
        }

        /// <summary>
        /// Writes an image into a partition; an image larger than the partition's capacity (when
        /// the XML gives one) is cut to it, as the device has no more sectors for it.
        /// </summary>
        private static void WritePartition(string source, string target, long capacity)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            byte[] data = File.ReadAllBytes(source);
            if (capacity > 0 && data.Length > capacity) Array.Resize(ref data, (int)capacity);
            File.WriteAllBytes(target, data);
        }

        /// <summary>
        /// The full path of an image: as given when rooted, else in the first folder that has it.
        /// </summary>
        private static string Source(string file, params string[] folders)
        {
            if (string.IsNullOrEmpty(file))
                throw new ServiceException(ErrorCodes.FAILED, "A command names no image file");
            foreach (string folder in folders.Where(f => f != null))
            {
                if (File.Exists(Path.Combine(folder, file))) return Path.Combine(folder, file);
            }
            throw new ServiceException(ErrorCodes.FAILED, "Image file - " + file + " not found in " + string.Join(", ", folders.Where(f => f != null)));
        }

        private static XElement Load(string path, string what)
        {
            try
            {
                return XElement.Load(path);
            }
            catch (Exception ex)
            {
                throw new ServiceException(ErrorCodes.FAILED, what + " - " + path + " cannot be read: " + ex.Message);
            }
        }

        private static byte[] Sha256(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return sha.ComputeHash(stream);
            }
        }

        private static long ParseLong(string text)
        {
            long value;
            return long.TryParse(text, out value) ? value : 0;
        }

        /// <summary>
        /// The files of a folder in one blob: per file its relative path, length and bytes.
        /// </summary>
        private static byte[] PackFolder(string folder)
        {
            using (MemoryStream memory = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memory))
            {
                string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
                writer.Write(files.Length);
                foreach (string file in files)
                {
                    byte[] data = File.ReadAllBytes(file);
                    writer.Write(file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar).Replace('\\', '/'));
                    writer.Write(data.Length);
                    writer.Write(data);
                }
                writer.Flush();
                return memory.ToArray();
            }
        }
    }
}
