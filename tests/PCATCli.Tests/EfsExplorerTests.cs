/*
 * Exercises EFSExplorer against in-process devices the way the command line drives it. Each helper
 * builds a fresh Devices, looks up and updates the device by id, runs one explorer call inside
 * TestDevices.Printed, and joins status, printed text and response into one string for the
 * assertions to match. ViewCreateCopyDelete takes one mobile EFS through listing, creating,
 * copying both ways and deleting, and checks each effect on the folder that holds that EFS on
 * disk. The refusal rows require a failed call with its message and an untouched EFS and host
 * file. The Fusion rows check how the device type option picks a chipset.
 */
using System;
using System.IO;
using Talvavan.PCATApp.DeviceConfig;
using Talvavan.PCATApp.DeviceManagerInterface;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// EFS Explorer behind the licence check, as PCATCli.Main calls it.
    /// </summary>
    [Collection("InProcess")]
    public class EfsExplorerTests
    {
        /// <summary>
        /// Shaped like the explorer's listing and mode calls, so Run can drive either; response is
        /// by ref because the explorer reports through it.
        /// </summary>
        private delegate bool Job(EFSExplorer explorer, QutsDevice device, ref string response);

        /// <summary>
        /// "True|" or "False|", then what was printed and the response.
        /// </summary>
        private static string Run(string id, string deviceType, Job job)
        {
            // Shared by the device lookup and the job, so a lookup error and the job's message
            // both reach the returned string.
            string response = string.Empty;
            bool status = false;
            string printed = TestDevices.Printed(() =>
            {
                var devices = new Devices();
                QutsDevice device = devices.UpdateDeviceType(devices.GetDevice(ref response, id));
                status = job(new EFSExplorer(deviceType), device, ref response);
            });
            // A bool concatenates as "True" or "False", which is why callers test
            // StartsWith("True|") or StartsWith("False|").
            return status + "|" + printed + response;
        }

        private static string View(string path, EFSFileSystem fs = EFSFileSystem.MOBILE, string id = TestDevices.Single, string deviceType = null, string spc = "000000")
        {
            return Run(id, deviceType, (EFSExplorer e, QutsDevice d, ref string r) => e.GetEFSItems(d, ref r, spc, path, fs));
        }

        /// <summary>
        /// Over is the overwrite flag. A COPY onto an existing file needs it, and the cases below
        /// show it also lets DELETE DIR remove a non-empty directory.
        /// </summary>
        private static string Mode(string mode, string type, string value, string from = "", string to = "", bool over = false, EFSFileSystem fs = EFSFileSystem.MOBILE, string spc = "000000")
        {
            return Run(TestDevices.Single, null, (EFSExplorer e, QutsDevice d, ref string r) => e.ModeOperations(d, ref r, spc, mode, type, value, from, to, fs, over));
        }

        [Fact]
        public void ViewCreateCopyDelete()
        {
            // UseInProcess returns the devices folder, and the single device's EFS is the
            // single/efs folder under it, so effects can be checked directly on disk.
            string efs = Path.Combine(TestDevices.UseInProcess(TestDevices.Single), "single", "efs");
            string pc = Path.Combine(TestDevices.NewFolder(), "h.txt"), back = pc + ".back";
            File.WriteAllText(pc, "host file");

            string root = View("/");
            Assert.StartsWith("True|", root);
            Assert.Matches(@"  data +\|  +\|  DIRECTORY\|", root);
            Assert.Matches(@"  readme.txt\|  11 +\|  FILE +\|  rw-r--r-- \|  33188\|  1 +\|  \d{4}-", root);
            // Entries must be listed in name order: data, then policyman, then readme.txt.
            Assert.True(root.IndexOf("  data") < root.IndexOf("  policyman") && root.IndexOf("  policyman") < root.IndexOf("  readme.txt"));

            Assert.StartsWith("True|", Mode("CREATE", "DIR", "/a/b"));
            // CREATE FILE copies the host file into the EFS and creates the missing /n/m parents,
            // as the next line confirms on disk.
            Assert.StartsWith("True|", Mode("CREATE", "FILE", "", pc, "/n/m/f.txt"));
            Assert.Equal("host file", File.ReadAllText(Path.Combine(efs, "n", "m", "f.txt")));
            Assert.StartsWith("True|", Mode("COPY", "FILE", "", pc, "/a/c.txt"));
            // The same copy again succeeds only because over is true; without it, the refusal row
            // "exist on phone" applies.
            Assert.StartsWith("True|", Mode("COPY", "FILE", "", pc, "/a/c.txt", true));
            // Copying from the EFS to the host; the next copy onto the same host file also needs
            // over.
            Assert.StartsWith("True|", Mode("COPY", "FILE", "", "/readme.txt", back));
            Assert.StartsWith("True|", Mode("COPY", "FILE", "", "/policyman/carrier_policy.xml", back, true));
            Assert.Equal(File.ReadAllText(Path.Combine(efs, "policyman", "carrier_policy.xml")), File.ReadAllText(back));
            // A path without a leading slash still lands under the EFS root, as the next line
            // checks.
            Assert.StartsWith("True|", Mode("CREATE", "DIR", "r/s"));
            Assert.True(Directory.Exists(Path.Combine(efs, "r", "s")));
            // Both listings share one response and one printed capture, so the output holds /a's
            // entries as well; c.txt's size 9 is the length of "host file".
            string a = Run(TestDevices.Single, null, (EFSExplorer e, QutsDevice d, ref string r) => e.GetEFSItems(d, ref r, "000000", "/", EFSFileSystem.MOBILE) && e.GetEFSItems(d, ref r, "000000", "/a", EFSFileSystem.MOBILE));
            Assert.Matches(@"  b +\|  +\|  DIRECTORY\|", a);
            Assert.Matches(@"  c.txt\|  9 +\|  FILE", a);

            Assert.StartsWith("True|", Mode("DELETE", "FILE", "/a/c.txt"));
            Assert.StartsWith("True|", Mode("DELETE", "DIR", "/a/b"));
            // Once b and c.txt are gone, listing /a prints an empty-directory message.
            Assert.Contains("Return empty directories/files/links from the \"/a\"", View("/a"));
            // /n still holds m/f.txt, so deleting it needs over true; compare the /policyman
            // refusal with over false.
            Assert.StartsWith("True|", Mode("DELETE", "DIR", "/n", over: true));
            Assert.False(Directory.Exists(Path.Combine(efs, "n")));
        }

        /// <summary>
        /// fs is passed as an int and cast to EFSFileSystem, where 1 reports ALTERNATE. A "{pc}" in
        /// from or to is replaced by the host file's path.
        /// </summary>
        [Theory]
        [InlineData("COPY", "FILE", "", "{pc}", "/readme.txt", false, 0, "000000", "The To - /readme.txt exist on phone.")]
        [InlineData("COPY", "FILE", "", "/readme.txt", "{pc}", false, 0, "000000", "exist on the host machine.")]
        [InlineData("DELETE", "DIR", "/policyman", "", "", false, 0, "000000", "Failed to delete directory - /policyman. Status - 1, Response - Directory not empty - /policyman.")]
        [InlineData("DELETE", "DIR", "/", "", "", true, 0, "000000", "The path - / not allowed to delete directory")]
        [InlineData("CREATE", "DIR", "/x", "", "", false, 1, "000000", "The Efs file system - ALTERNATE not supported")]
        [InlineData("CREATE", "DIR", "/x", "", "", false, 0, "111111", "The Spc=111111 verification has failed.")]
        [InlineData("COPY", "DIR", "/x", "", "", false, 0, "000000", "The Efs type - DIR not supported.")]
        public void RefusalsLeaveTheEfsAlone(string mode, string type, string value, string from, string to, bool over, int fs, string spc, string message)
        {
            string efs = Path.Combine(TestDevices.UseInProcess(TestDevices.Single), "single", "efs");
            string pc = Path.Combine(TestDevices.NewFolder(), "h.txt");
            File.WriteAllText(pc, "host file");

            string result = Mode(mode, type, value, from.Replace("{pc}", pc), to.Replace("{pc}", pc), over, (EFSFileSystem)fs, spc);
            Assert.StartsWith("False|", result);
            Assert.Contains(message, result);
            // Whatever the refusal, readme.txt, the host file and policyman stay as they were and
            // /x is not created.
            Assert.Equal("efs sample", File.ReadAllText(Path.Combine(efs, "readme.txt")).Trim());
            Assert.Equal("host file", File.ReadAllText(pc));
            Assert.True(File.Exists(Path.Combine(efs, "policyman", "carrier_policy.xml")) && !Directory.Exists(Path.Combine(efs, "x")));
        }

        /// <summary>
        /// The Fusion device has two chipsets. The device type matches without regard to case, null
        /// falls back to MDM and prints that choice, and an unknown name fails.
        /// </summary>
        [Theory]
        [InlineData("MDM", 0, "EFS State = READY on the SDX55 ", "readme.txt")]
        [InlineData("msm", 0, "EFS State = READY on the SA8155 ", "readme.txt")]
        [InlineData(null, 0, "The selecting -DeviceType = MDM chipset", "EFS State = READY on the SDX55 ")]
        [InlineData("MSM", 1, "  backup|", "The EFS Items - 1 have been populated.")]
        [InlineData("XYZ", 0, "The -DeviceType = XYZ not exist")]
        public void FusionOpensTheChipDeviceTypeNames(string deviceType, int fs, params string[] expected)
        {
            TestDevices.UseInProcess(TestDevices.Fusion);
            // Every row passes SPC "123456" and lists the root.
            string result = View("/", (EFSFileSystem)fs, TestDevices.Fusion, deviceType, "123456");
            // Only the unknown type XYZ is expected to fail.
            Assert.StartsWith(deviceType == "XYZ" ? "False|" : "True|", result);
            Assert.All(expected, e => Assert.Contains(e, result));
        }
    }
}
