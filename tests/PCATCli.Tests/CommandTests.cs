/*
 * Runs the built program through TestDevices.Run and checks its printed text: parse failures and
 * help, the version line, licensed commands that stop at the licence check, the device list,
 * protocol lookup, and -Mode moves between NORMAL, CRASHED and EDL. Tests that change a device's
 * state pass a folder from TestDevices.Copy and reuse it across runs, so each run sees the state
 * the one before it left.
 */
using System.IO;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// The commands that need no licence, run through the built program.
    /// </summary>
    public class CommandTests
    {
        [Theory]
        [InlineData()]
        [InlineData("Devices")]
        public void WithoutAnOptionFailsToParseAndPrintsTheHelp(params string[] args)
        {
            string output = TestDevices.Run(null, args);
            Assert.Contains("Failed to parse PCAT Command Line Arguments", output);
            Assert.Contains("USAGE: PCAT <COMMAND> args", output);
        }

        [Fact]
        public void HelpPrintsTheGeneralHelp()
        {
            Assert.Contains("-MONITORMEMDUMP -DUMPDIR <DIR>", TestDevices.Run(null, "-Help"));
            // -Plugin with no name after it is reported as a missing PluginName rather than as an
            // unknown plugin.
            Assert.Contains("Missing argument \"PluginName\"", TestDevices.Run(null, "-Help", "-Plugin"));
        }

        [Fact]
        public void VersionPrintsTheBuildsVersion()
        {
            // The expected version is read from the PCATCli assembly the test references, so the
            // check follows whatever version the build stamps.
            string version = typeof(PCATCli).Assembly.GetName().Version.ToString();
            Assert.Contains("Product Configuration Assistant Tool [Version " + version + "]", TestDevices.Run(null, "-Version"));
        }

        [Theory]
        [InlineData("Failed to validate license of the Plugins.", "-Plugins")]
        [InlineData("Unknown plugin name - CC", "-Help", "-Plugin", "CC")]
        [InlineData("License validation failed for plugin - CC", "-Plugin", "CC", "-Device", TestDevices.Single)]
        [InlineData("The Monitor memory dump requires license of plugin - Crash Collection", "-MonitorMemDump")]
        [InlineData("The flattem meta build requires license of plugin - Software Download", "-Flatten", "-BUILD", "contents.xml")]
        [InlineData("The digest flat build requires license of plugin - Software Download", "-Digest", "-BUILD", "build")]
        public void LicensedCommandsStopAtTheLicenceCheck(string refusal, params string[] args)
        {
            string output = TestDevices.Run(null, args);
            Assert.Contains(refusal, output);
            Assert.DoesNotContain("Status", output);
        }

        [Fact]
        public void PluginHelpListsThePluginsOptions()
        {
            // Plugin help is asked of Help directly, in this process, for one plugin value.
            string help = new Help().GetPluginHelp(EnumPlugins.CRASH_COLLECTION);
            Assert.Contains("-SKIP9K               [Optional]", help);
            Assert.Contains("Crash Collection help tutorial", help);
        }

        [Fact]
        public void DevicesListsEachDeviceWithItsChipsModeAndSerials()
        {
            string output = TestDevices.Run(TestDevices.Copy(), "-Devices");
            // A row is the id, the bracketed protocols and chips, and the mode, joined by "|  ";
            // 4f2e1a7c carries two chips, 8c937456 one.
            Assert.Contains("4f2e1a7c|  [DIAG] [QMI] [ADB] [SDX55] [SA8155]|  NORMAL", output);
            Assert.Contains("8c937456|  [DIAG] [QMI] [ADB] [SM8250]", output);
            Assert.Contains("a8c93745", output);
            Assert.Contains("Talvavan HS-USB Diagnostics 90DB (4f2e1a7c)", output);
        }

        [Theory]
        [InlineData("4f2e1a7c")]
        [InlineData("Talvavan HS-USB Diagnostics 90DB (4f2e1a7c)")]
        [InlineData("b4f2e1a7")]
        public void ProtocolsFindsTheDeviceByIdDescriptionOrAdbSerial(string device)
        {
            string output = TestDevices.Run(null, "-Protocols", "-Device", device);
            Assert.Contains("Talvavan HS-USB Diagnostics MDM (SDX55)", output);
            Assert.Contains("Android Debug Bridge (b4f2e1a7)", output);
        }

        [Fact]
        public void ProtocolsOfAnUnknownDeviceIsNotFound()
        {
            Assert.Contains("Device - nosuch not found in Device Manager", TestDevices.Run(null, "-Protocols", "-Device", "nosuch"));
        }

        [Fact]
        public void ModeCrashEdlAndResetChangeTheDevicesMode()
        {
            // One copy serves every run below, so each assertion depends on the modes the earlier
            // runs left.
            string devices = TestDevices.Copy();
            Assert.Contains("Successfully crashed the device", TestDevices.Run(devices, "-Mode", "CRASH", "-Device", TestDevices.Fusion));
            Assert.Contains("Successfully forced the device", TestDevices.Run(devices, "-Mode", "EDL", "-Device", TestDevices.Single));
            string modes = TestDevices.Run(devices, "-Devices");
            // A crashed or EDL device lists only SAHARA; " *" allows the padding before the mode
            // column.
            Assert.Matches(@"4f2e1a7c\|  \[SAHARA\] *\|  CRASHED", modes);
            Assert.Matches(@"8c937456\|  \[SAHARA\] *\|  EDL", modes);

            // From CRASHED or EDL, asking for the same mode is refused, and asking for the other
            // mode is refused with a request to reset first.
            Assert.Contains("is already in Crash state", TestDevices.Run(devices, "-Mode", "CRASH", "-Device", TestDevices.Fusion));
            Assert.Contains("is already in Crash state. Please reset", TestDevices.Run(devices, "-Mode", "EDL", "-Device", TestDevices.Fusion));
            Assert.Contains("is already in EDL state.", TestDevices.Run(devices, "-Mode", "EDL", "-Device", TestDevices.Single));
            Assert.Contains("is already in EDL state. Please reset", TestDevices.Run(devices, "-Mode", "CRASH", "-Device", TestDevices.Single));
            Assert.Contains("Have you missed any of these( EDL, CRASH & RESET )", TestDevices.Run(devices, "-Mode", "FOO", "-Device", TestDevices.Single));

            // RESET brings both devices back, after which CRASH works again on the single device
            // and the fusion device lists DIAG and NORMAL.
            Assert.Contains("Successfully reset the device", TestDevices.Run(devices, "-Mode", "RESET", "-Device", TestDevices.Fusion));
            Assert.Contains("Successfully reset the device", TestDevices.Run(devices, "-Mode", "RESET", "-Device", TestDevices.Single));
            Assert.Contains("Successfully crashed the device", TestDevices.Run(devices, "-Mode", "CRASH", "-Device", TestDevices.Single));
            Assert.Matches(@"4f2e1a7c\|  \[DIAG\].*\|  NORMAL", TestDevices.Run(devices, "-Devices"));
        }

        [Fact]
        public void ACommandWithoutADeviceNeedsASingleDevice()
        {
            string devices = TestDevices.Copy();
            // With no -Device the command needs exactly one device; deleting the fusion folder
            // leaves one, which is then picked.
            Assert.Contains("More than one device found in Device Manager", TestDevices.Run(devices, "-Mode", "CRASH"));
            Directory.Delete(Path.Combine(devices, "fusion"), true);
            Assert.Contains("Successfully crashed the device - Talvavan HS-USB Diagnostics 9091 (8c937456)", TestDevices.Run(devices, "-Mode", "CRASH"));
        }
    }
}
