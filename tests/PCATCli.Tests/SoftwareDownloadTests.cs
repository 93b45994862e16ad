/*
 * Downloads to the single in-process device through SoftwareDownload, built with the positional
 * values Main passes, then inspects the files behind the device's partitions, its mode and the
 * progress reported. The cases are a flat build download validated against digests and then read
 * back, a flashless Sahara load that needs the device in EDL, a Firehose XML of program, read,
 * erase and power commands, and the refusals. Partition files sit at single/partitions/<physical
 * partition>/<label> under the devices folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common;
using Talvavan.PCATApp.DeviceManagerInterface;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// -Plugin SD behind the licence check: SoftwareDownload made with the values that PCATCli.Main
    /// passes (an option not given is empty, RESET and ERASE true), on the single sample device.
    /// </summary>
    [Collection("InProcess")]
    public class SoftwareDownloadTests
    {
        /// <summary>
        /// The device text that success and failure messages quote.
        /// </summary>
        private const string Description = "Talvavan HS-USB Diagnostics 9091 (8c937456)";
        /// <summary>
        /// Each percent the progress callback reports; xUnit makes a new instance per test, so it
        /// starts empty in each one.
        /// </summary>
        private readonly List<int> progress = new List<int>();

        private string Run(bool expected, string build, string memoryType = "UFS", string deviceProg = "", string readImagePath = "", string remoteEfs = "",
            bool reset = true, int valdMode = 0, string chained = "", string signed = "", bool ufsProv = false, string ufsProvXml = "", string sendXml = "", bool readImages = false)
        {
            var softwareDownload = new SoftwareDownload(build, memoryType, deviceProg, null, readImagePath, remoteEfs, false, reset, true, valdMode, chained, signed,
                ufsProv, ufsProvXml, sendXml, readImages, string.Empty, string.Empty, "", false, 0);
            softwareDownload.SetBuildDownloadProgressCallback((message, percent) => progress.Add(percent));
            string response = string.Empty;
            DeviceManagerInterface.Instance.OnQutsDeviceListRefreshTimer(null);
            QutsDevice device = new Devices().GetDevice(ref response, TestDevices.Single);
            // A non-empty sendXml sends that Firehose XML; otherwise the build is downloaded, or
            // read when readImages is set.
            bool status = sendXml.Length > 0 ? softwareDownload.SendFirehoseXml(device, ref response) : softwareDownload.DownloadBuild(device, ref response);
            Assert.True(expected == status, response);
            return response;
        }

        private static DeviceMode Mode()
        {
            // Single throws unless exactly one device folder exists, so the mode checks also
            // confirm there is one device.
            return Quts.DeviceFolder.All().Single().Mode;
        }

        private static string Partition(string devices, string name)
        {
            return File.ReadAllText(Path.Combine(devices, "single", "partitions", "0", name));
        }

        /// <summary>
        /// -Digest -BUILD flat -MEMORYTYPE UFS -OUT outDir, as Main makes it.
        /// </summary>
        private static void Digest(string flat, string outDir)
        {
            // Same arguments as the -Digest call in FlattenDigestTests, with the output folder
            // always given.
            var digest = new SoftwareDownload(flat, "UFS", string.Empty, string.Empty, string.Empty, string.Empty, false, true, true, 0, string.Empty, string.Empty,
                false, string.Empty, string.Empty, false, string.Empty, string.Empty, outDir, false, 0);
            string response = string.Empty;
            Assert.True(digest.DigestBuild(ref response), response);
        }

        [Fact]
        public void FlatBuildDownloadWritesThePartitionsAndReadsThemBack()
        {
            string devices = TestDevices.UseInProcess(TestDevices.Single);
            string flat = TestBuilds.FlatBuild();
            // A stale file in physical partition 5 must be gone after the download, so downloading
            // clears partitions instead of only overwriting them.
            string old = Path.Combine(devices, "single", "partitions", "5", "old");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "old");
            string digests = TestDevices.NewFolder();
            Digest(flat, digests);

            Assert.Equal("Downloading software images completed on the device - " + Description,
                Run(true, flat, valdMode: 1, chained: Path.Combine(digests, "ChainedTableOfDigests.bin"), signed: Path.Combine(digests, "DigestsToSign.bin.mbn")));
            Assert.Equal("ufs boot", Partition(devices, "boot"));
            Assert.Equal("ufs asic system", Partition(devices, "system"));
            Assert.False(File.Exists(old));
            // The patch file records the NUM_DISK_SECTORS-34 expression from the build's patches.
            Assert.Contains("NUM_DISK_SECTORS-34.", File.ReadAllText(Path.Combine(devices, "single", "partitions", "patches.xml")));
            // With reset true the device ends in NORMAL mode, and the last progress report is 100.
            Assert.Equal(DeviceMode.NORMAL, Mode());
            Assert.Equal(100, progress.Last());

            string read = Path.Combine(TestDevices.NewFolder(), "read");
            // Reading with reset false leaves the device in EDL, as the mode check after it shows.
            Assert.Equal("Reading software images completed from the device - " + Description, Run(true, flat, readImagePath: read, readImages: true, reset: false));
            Assert.Equal(new[] { "ufs boot", "ufs asic system" }, new[] { "boot.img", "system.img" }.Select(f => File.ReadAllText(Path.Combine(read, f))));
            Assert.Equal(DeviceMode.EDL, Mode());
        }

        [Fact]
        public void FlashlessLoadsTheSaharaConfigOnADeviceInEdl()
        {
            string devices = TestDevices.UseInProcess(TestDevices.Single);
            string folder = TestDevices.NewFolder();
            File.WriteAllText(Path.Combine(folder, "sbl1.mbn"), "sbl1");
            File.WriteAllText(Path.Combine(folder, "apps.mbn"), "apps");
            string config = Path.Combine(folder, "sahara_config.xml");
            // One image_path is relative and one absolute; both images are loaded.
            new XElement("sahara_config", new XElement("images",
                new XElement("image", new XAttribute("image_id", 21), new XAttribute("image_path", "sbl1.mbn")),
                new XElement("image", new XAttribute("image_id", 13), new XAttribute("image_path", Path.Combine(folder, "apps.mbn"))))).Save(config);
            string remote = Path.Combine(TestDevices.NewFolder(), "remoteefs");

            // A normal device is rebooted and waited for 60 s; it does not come up in EDL.
            Assert.Equal("Device - " + Description + " not found in sahara download mode", Run(false, config, "", remoteEfs: remote));
            Assert.False(Directory.Exists(remote));

            string error = string.Empty;
            Devices edl = new Devices();
            // Switching the device to EDL first lets the same load succeed.
            Assert.True(edl.Edl(edl.GetDevice(ref error, TestDevices.Single), ref error), error);
            Assert.Equal("Build loaded successfully on the device - " + Description + " using Sahara protocol", Run(true, config, "", remoteEfs: remote));
            Assert.Equal("sbl1", File.ReadAllText(Path.Combine(devices, "single", "flashless", "21_sbl1.mbn")));
            Assert.Equal("apps", File.ReadAllText(Path.Combine(devices, "single", "flashless", "13_apps.mbn")));
            // Both remote EFS files come out identical and longer than 4 bytes.
            Assert.Equal(File.ReadAllBytes(Path.Combine(remote, "modem_fs1")), File.ReadAllBytes(Path.Combine(remote, "modem_fs2")));
            Assert.True(new FileInfo(Path.Combine(remote, "modem_fs1")).Length > 4);
            Assert.Equal(DeviceMode.NORMAL, Mode());
            Assert.Equal(100, progress.Last());
        }

        [Fact]
        public void SendXmlCarriesOutTheFirehoseCommands()
        {
            string devices = TestDevices.UseInProcess(TestDevices.Single);
            string flat = TestBuilds.FlatBuild();
            string old = Path.Combine(devices, "single", "partitions", "0", "old");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            File.WriteAllText(old, "old");
            string xml = Path.Combine(flat, "commands.xml");
            // Program, read back, erase the stale file, then reset: each effect is checked below.
            new XElement("data",
                new XElement("program", new XAttribute("label", "boot"), new XAttribute("filename", "boot.img"), new XAttribute("physical_partition_number", 0)),
                new XElement("read", new XAttribute("label", "boot"), new XAttribute("filename", "boot_read.img"), new XAttribute("physical_partition_number", 0)),
                new XElement("erase", new XAttribute("label", "old"), new XAttribute("physical_partition_number", 0)),
                new XElement("power", new XAttribute("value", "reset"))).Save(xml);
            string read = Path.Combine(TestDevices.NewFolder(), "read");

            // No build is given, so the programmer must be passed explicitly.
            Assert.Equal("Firehose XML sent successfully to the device - " + Description,
                Run(true, null, deviceProg: Path.Combine(flat, "prog_firehose_ufs.elf"), readImagePath: read, reset: false, sendXml: xml));
            Assert.Equal("ufs boot", Partition(devices, "boot"));
            Assert.Equal("ufs boot", File.ReadAllText(Path.Combine(read, "boot_read.img")));
            Assert.False(File.Exists(old));
            // The power reset command ends in NORMAL mode although reset is false.
            Assert.Equal(DeviceMode.NORMAL, Mode());
        }

        [Fact]
        public void DownloadRefusals()
        {
            string devices = TestDevices.UseInProcess(TestDevices.Single);
            string flat = TestBuilds.FlatBuild();
            Assert.Equal("Memory Type = None, it required for FLATBUILD and METABUILD", Run(false, flat, ""));
            string missing = Path.Combine(flat, "prog_firehose_missing.elf");
            Assert.Equal("Device programmer file - " + missing + " not exist", Run(false, flat, deviceProg: missing));
            Assert.Equal("Chained digest file - " + missing + " doesn't exist", Run(false, flat, chained: missing, signed: missing));
            string ufsXml = Path.Combine(flat, "provision.xml");
            new XElement("data", new XElement("ufs", new XAttribute("bNumberLU", 1))).Save(ufsXml);
            Assert.Equal("The Ufs provision has supported for UFS Memory Type", Run(false, flat, "EMMC", ufsProv: true, ufsProvXml: ufsXml));
            Assert.Equal("PCATCli parameter, -DeviceProg = Empty/Not Exists", Run(false, null, deviceProg: missing, sendXml: ufsXml));
            // None of the refusals above created the partitions folder.
            Assert.False(Directory.Exists(Path.Combine(devices, "single", "partitions")));

            // An image cut to its partition's size fails SHA-256 validation.
            string rawProgram = Path.Combine(flat, "rawprogram0.xml");
            // Shrinks boot to 4 sectors of 1 byte, so only part of the image fits.
            File.WriteAllText(rawProgram, File.ReadAllText(rawProgram).Replace("num_partition_sectors=\"64\"", "num_partition_sectors=\"4\" SECTOR_SIZE_IN_BYTES=\"1\""));
            Assert.Contains("Response - SHA256 validation failed for image - " + Path.Combine(flat, "boot.img"), Run(false, flat, valdMode: 1));
            // "ufs " is the first 4 bytes of "ufs boot": the cut image is written before SHA-256
            // validation fails.
            Assert.Equal("ufs ", Partition(devices, "boot"));
        }
    }
}
