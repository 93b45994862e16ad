/*
 * Runs NVBrowser.NVOperations on in-process devices as the command line does, joining status,
 * printed text and response into one string. Reads by number and by name must agree, and a write
 * to one subscription leaves another's value in place. The theory rows cover failures and device
 * type choice on the Fusion device, and each row also requires the device's nv.xml to be unchanged
 * afterwards.
 */
using System;
using System.IO;
using Talvavan.PCATApp.DeviceManagerInterface;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// NV Browser behind the licence check, as PCATCli.Main calls it.
    /// </summary>
    [Collection("InProcess")]
    public class NvBrowserTests
    {
        /// <summary>
        /// "True|" or "False|", then what was printed and the response.
        /// </summary>
        private static string Nv(string mode, string item, int sub = 0, string value = "", string id = TestDevices.Single, string deviceType = null)
        {
            // Shared by the lookup and the operation, so either one's message appears in the
            // result.
            string response = string.Empty;
            bool status = false;
            string printed = TestDevices.Printed(() =>
            {
                var devices = new Devices();
                QutsDevice device = devices.UpdateDeviceType(devices.GetDevice(ref response, id));
                status = new NVBrowser(deviceType).NVOperations(device, ref response, mode, item, sub, value);
            });
            return status + "|" + printed + response;
        }

        [Fact]
        public void ReadByNumberOrNameAndWriteOneSubscription()
        {
            TestDevices.UseInProcess(TestDevices.Single);
            // Item 0 and the name esn must read the same value.
            string byNumber = Nv("READ", "0"), byName = Nv("READ", "esn");
            Assert.StartsWith("True|", byNumber);
            Assert.Contains("NV value - 0x8C937456", byNumber);
            Assert.Contains("NV value - 0x8C937456", byName);

            // Writes the list "0,G" to item 10 on subscription 1 only.
            Assert.StartsWith("True|", Nv("WRITE", "10", 1, "0,G"));
            // The trailing newline makes the check match the whole value rather than a prefix.
            Assert.Contains("NV value - 0,G" + Environment.NewLine, Nv("READ", "pref_mode", 1));
            // Subscription 0 keeps its own value for the same item.
            Assert.Contains("NV value - 0,GWL" + Environment.NewLine, Nv("READ", "10", 0));
        }

        [Theory]
        [InlineData(TestDevices.Single, null, "WRITE", "10", "", false, "The value list found == None or Empty.")]
        [InlineData(TestDevices.Single, null, "READ", "foo", "", false, "Failed to read NV - foo. Status - 1, Response - NV item foo is not on the device")]
        [InlineData(TestDevices.Single, null, "WRITE", "9999", "1", false, "Failed to write NV - 9999. Status - 1")]
        [InlineData(TestDevices.Single, null, "ERASE", "0", "", false, "Invalid NV mode - ERASE found")]
        [InlineData(TestDevices.Fusion, "XYZ", "READ", "esn", "", false, "The -DeviceType = XYZ not exist")]
        [InlineData(TestDevices.Fusion, "MDM", "READ", "esn", "", true, "-DeviceType = MDM chipset as a device.", "NV value - 0x4F2E1A7C")]
        [InlineData(TestDevices.Fusion, "msm", "READ", "0", "", true, "-DeviceType = msm chipset as a device.", "NV value - 0x4F2E1A7C")]
        [InlineData(TestDevices.Fusion, null, "READ", "esn", "", true, "-DeviceType = MDM chipset", "NV value - 0x4F2E1A7C")]
        public void NvOperationsBranches(string id, string deviceType, string mode, string item, string value, bool status, params string[] expected)
        {
            // Each device's NV items live in an nv.xml under its own folder; its text is taken
            // before the call to compare afterwards.
            string nv = Path.Combine(TestDevices.UseInProcess(id), id == TestDevices.Single ? "single" : "fusion", "nv.xml");
            string before = File.ReadAllText(nv);
            string result = Nv(mode, item, 0, value, id, deviceType);
            Assert.StartsWith(status + "|", result);
            Assert.All(expected, e => Assert.Contains(e, result));
            // Every row either reads or fails, so the file must come out unchanged.
            Assert.Equal(before, File.ReadAllText(nv));
        }
    }
}
