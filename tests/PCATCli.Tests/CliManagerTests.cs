/*
 * Checks how CliManagerInterface turns an argument array into the arguments object for a
 * CliClasses value: which object gets filled, which defaults stay, that option names and
 * TRUE/FALSE values ignore case, and that a bad argument prints a message and leaves every object
 * null. Parse runs the constructor inside TestDevices.Printed, so each test sees both the parsed
 * objects and the printed text.
 */
using System;
using System.IO;
using Talvavan.CliManager;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    public class CliManagerTests
    {
        /// <summary>
        /// The manager is caught in a local first because a C# lambda cannot assign an out
        /// parameter; the captured output is returned.
        /// </summary>
        private static string Parse(CliClasses cliClass, string[] args, out CliManagerInterface manager)
        {
            CliManagerInterface parsed = null;
            string printed = TestDevices.Printed(() => parsed = new CliManagerInterface(args, cliClass));
            manager = parsed;
            return printed;
        }

        [Fact]
        public void ModeFormFillsModeAndKeepsDefaults()
        {
            CliManagerInterface manager;
            Parse(CliClasses.MonitorMemDump, new[] { "-Mode", "CRASH", "-Device", "X" }, out manager);
            CliArguments2 parsed = manager.commandLineArguments2;
            Assert.Equal("CRASH", parsed.MODE);
            Assert.Equal("X", parsed.DEVICE);
            // Only -Mode and -Device were passed, so these flags and the zero SLOT are the
            // defaults of CliArguments2.
            Assert.True(parsed.RESET && parsed.SKIP9K && parsed.ERASE);
            Assert.False(parsed.SKIP8K || parsed.UNIQUETS);
            Assert.Equal(0, parsed.SLOT);
            // Only the object that matches the parsed form is filled, so the crash collection
            // object stays null even with the MonitorMemDump class.
            Assert.Null(manager.commandLineArguments2CrashCollection);
        }

        [Theory]
        [InlineData("-Plugin", "-device", "-sub", "-reset")]
        [InlineData("-PLUGIN", "-DeViCe", "-SUB", "-RESET")]
        public void PluginFormAndNamesIgnoreCase(string plugin, string device, string sub, string reset)
        {
            CliManagerInterface manager;
            // A value holding a comma and a space, "0,GWL x", arrives as one argument and is kept
            // whole.
            Parse(CliClasses.NVBrowser, new[] { plugin, "NV Browser", device, "8c937456", sub, "2", "-VALUE", "0,GWL x" }, out manager);
            Assert.Equal("8c937456", manager.commandLineArguments2NVBrowser.DEVICE);
            Assert.Equal(2, manager.commandLineArguments2NVBrowser.SUB);
            Assert.Equal("0,GWL x", manager.commandLineArguments2NVBrowser.VALUE);

            // "tRuE" parses as true, and 5000000000 is above the int range, so TIMEOUT must hold a
            // long; SPC was not passed and keeps "000000".
            Parse(CliClasses.DeviceConfiguration, new[] { plugin, "xQCN Operations", reset, "tRuE", "-TIMEOUT", "5000000000" }, out manager);
            Assert.True(manager.commandLineArguments2DeviceConfiguration.RESET);
            Assert.Equal(5000000000L, manager.commandLineArguments2DeviceConfiguration.TIMEOUT);
            Assert.Equal("000000", manager.commandLineArguments2DeviceConfiguration.SPC);
        }

        /// <summary>
        /// Each row gives the class, a fragment of the expected message and the arguments: an
        /// unknown option, -Plugin with the MonitorMemDump class, an option with no value after it,
        /// a stray value, a non-boolean flag, a non-number, and 99999999999, which overflows an
        /// int.
        /// </summary>
        [Theory]
        [InlineData(CliClasses.EFSExplorer, "Unknown option -FOO", "-PLUGIN", "EE", "-FOO", "1")]
        [InlineData(CliClasses.MonitorMemDump, "Unknown option -Plugin", "-Plugin", "CC")]
        [InlineData(CliClasses.NVBrowser, "Missing value for option -DEVICE", "-PLUGIN", "NB", "-DEVICE")]
        [InlineData(CliClasses.CrashCollection, "Unexpected argument \"x\"", "-DEVICE", "a", "x")]
        [InlineData(CliClasses.MonitorMemDump, "-RESET, expected TRUE or FALSE", "-reset", "yes")]
        [InlineData(CliClasses.MBNDownload, "-SUB, expected a whole number", "-SUB", "one")]
        [InlineData(CliClasses.SoftwareDownload, "-SLOT, expected a whole number", "-SLOT", "99999999999")]
        public void BadOptionLeavesArgumentsNull(CliClasses cliClass, string message, params string[] args)
        {
            CliManagerInterface manager;
            string output = Parse(cliClass, args, out manager);
            Assert.Contains(message, output);
            // Reflection reads every public property of the manager, so no arguments object of any
            // class may survive a failed parse.
            Assert.All(typeof(CliManagerInterface).GetProperties(), p => Assert.Null(p.GetValue(manager)));
        }
    }
}
