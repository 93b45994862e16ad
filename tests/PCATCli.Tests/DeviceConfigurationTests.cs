/*
 * Runs DeviceConfiguration's xQCN and CEFS operations in this process against devices set up by
 * TestDevices.UseInProcess, checking the response text, the printed output, the written files and
 * each device's nv.xml. The device service reads the ESN from NV item 0, admits items by id
 * through a filter, and checks the SPC before a restore, which the expected messages follow.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Talvavan.PCATApp.DeviceConfig;
using Talvavan.PCATApp.DeviceManagerInterface;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// -Plugin DC behind the licence check: DeviceConfiguration made as PCATCli.Main makes it.
    /// </summary>
    [Collection("InProcess")]
    public class DeviceConfigurationTests
    {
        /// <summary>
        /// Set by each test from UseInProcess; Nv reads the devices under it.
        /// </summary>
        private string root;
        /// <summary>
        /// What the last Run printed, for checks on messages that do not reach the response.
        /// </summary>
        private string output;

        private string Nv(string device)
        {
            // Each item element is serialised and the items joined by newlines, so two devices' NV
            // can be compared as text.
            return string.Join("\n", XElement.Load(Path.Combine(root, device, "nv.xml")).Elements("item").Select(e => e.ToString()));
        }

        /// <summary>
        /// Defaults give an xQCN backup of the mobile EFS with no reset, the ESN required to match,
        /// SPC "000000", the Default filter and a single file. A new DeviceConfiguration is made
        /// per call with a 120000 timeout, after the device's type is updated.
        /// </summary>
        private bool Run(string id, string path, out string response, DeviceConfigModes mode = DeviceConfigModes.BACKUP, DeviceConfigTypes type = DeviceConfigTypes.XQCN,
            EFSFileSystem fs = EFSFileSystem.MOBILE, bool reset = false, bool esnMismatch = false, string spc = "000000", string filter = "Default", bool multiple = false)
        {
            string error = null;
            Devices devices = new Devices();
            QutsDevice device = devices.UpdateDeviceType(devices.GetDevice(ref error, id));
            DeviceConfiguration config = new DeviceConfiguration(path, reset, esnMismatch, 120000, spc, filter, string.Empty, multiple);
            string text = string.Empty;
            bool status = false;
            output = TestDevices.Printed(() => status = config.DeviceConfigModeOperations(device, ref text, mode, type, fs));
            response = text;
            return status;
        }

        [Fact]
        public void XqcnBackupOfOneDeviceRestoresOntoTheOtherWithEsnMismatchAllowed()
        {
            root = TestDevices.UseInProcess();
            string file = Path.Combine(root, "single.xqcn");
            string response;
            Assert.True(Run(TestDevices.Single, file, out response), response);
            Assert.Equal("The xQcn Operation - BACKUP completed on the device", response);
            // Five items are written with the Default filter.
            Assert.Equal(5, XElement.Load(file).Elements("item").Count());

            // SPC 123456 gets past the fusion device's SPC check, so the restore fails only on the
            // ESNs, taken from item 0 of each device; once the mismatch is allowed, the fusion
            // device's NV ends as the single device's.
            Assert.False(Run(TestDevices.Fusion, file, out response, DeviceConfigModes.RESTORE, spc: "123456"));
            Assert.Contains("The ESN of the xQcn file (0x8C937456) differs from the device's (0x4F2E1A7C)", response);
            Assert.True(Run(TestDevices.Fusion, file, out response, DeviceConfigModes.RESTORE, spc: "123456", esnMismatch: true), response);
            Assert.Equal(Nv("single"), Nv("fusion"));
        }

        [Fact]
        public void XqcnFiltersSpcSeveralFilesAndReset()
        {
            root = TestDevices.UseInProcess();
            string rf = Path.Combine(root, "rf.xqcn"), all = Path.Combine(root, "all.xqcn");
            string response;
            Assert.True(Run(TestDevices.Fusion, rf, out response, filter: "rf"), response);
            // The rf filter admits only ids 441 and 1877, written in that order.
            Assert.Equal(new[] { 441, 1877 }, XElement.Load(rf).Elements("item").Select(i => (int)i.Attribute("id")));
            Assert.True(Run(TestDevices.Single, all, out response, filter: "unknown"), response);
            Assert.Contains("Unexpected filter found, set filter = Default", output);
            Assert.Equal(5, XElement.Load(all).Elements("item").Count());

            // The fusion device refuses the default SPC "000000".
            Assert.False(Run(TestDevices.Fusion, rf, out response, DeviceConfigModes.RESTORE));
            Assert.Contains("ErrorString - The SPC is wrong", response);
            // Two paths joined by ";" are refused unless multiple files are allowed; once allowed,
            // the space after the semicolon is accepted too, and the reset message names the
            // single device.
            Assert.False(Run(TestDevices.Single, all + ";" + rf, out response, DeviceConfigModes.RESTORE));
            Assert.Equal("The xQcn Operation - RESTORE supported for multiple xQcn files if \"-MULXQCNS\"  true.", response);
            Assert.True(Run(TestDevices.Single, all + "; " + rf, out response, DeviceConfigModes.RESTORE, reset: true, esnMismatch: true, multiple: true), response);
            Assert.Contains("Uploaded xQcn File - " + rf + ",  Status - TRUE", output);
            Assert.Contains("Succeeded to reset the device - Talvavan HS-USB Diagnostics 9091 (8c937456).", output);
            // Item 0 keeps the single device's ESN because the rf file admits no item 0, while
            // item 1877 takes the fusion device's value.
            Assert.Contains("<item id=\"0\" name=\"esn\" sub=\"0\">0x8C937456</item>", Nv("single"));
            Assert.Contains("<item id=\"1877\" name=\"rf_bc_config\" sub=\"0\">0x0000000000000187</item>", Nv("single"));
        }

        [Fact]
        public void CefsBackupWritesAnImageAndRefusesTheRest()
        {
            root = TestDevices.UseInProcess();
            string image = Path.Combine(root, "efs.zip");
            string response;
            // The fusion device's alternate EFS is zipped; unzipped, it holds backup/alt.txt.
            Assert.True(Run(TestDevices.Fusion, image, out response, type: DeviceConfigTypes.CEFS, fs: EFSFileSystem.ALTERNATE), response);
            ZipFile.ExtractToDirectory(image, Path.Combine(root, "image"));
            Assert.Equal(new[] { "alt.txt" }, Directory.GetFiles(Path.Combine(root, "image", "backup")).Select(Path.GetFileName));
            // The single device has no alternate EFS, a CEFS restore is not supported, and an
            // empty path is refused.
            Assert.False(Run(TestDevices.Single, image, out response, type: DeviceConfigTypes.CEFS, fs: EFSFileSystem.ALTERNATE));
            Assert.Contains("The device has no alternate EFS", response);
            Assert.False(Run(TestDevices.Single, image, out response, DeviceConfigModes.RESTORE, DeviceConfigTypes.CEFS));
            Assert.Equal("The CEFS Operation - RESTORE not supported.", response);
            Assert.False(Run(TestDevices.Single, "", out response));
            Assert.Equal("The file path == Null or Empty.", response);
        }
    }
}
