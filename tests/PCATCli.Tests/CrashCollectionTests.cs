/*
 * Drives CrashCollection, Devices and ImgManagementService in this process against devices set up
 * by TestDevices.UseInProcess, checking which dump files land in the dump folder, the device's
 * mode afterwards and the progress reported. These classes share singletons such as
 * DeviceManagerInterface.Instance, so the class sits in the "InProcess" collection, whose classes
 * xUnit does not run in parallel. Each lookup first refreshes the device list, so a step sees the
 * mode the step before it set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Talvavan.PCATApp.DeviceDiagService;
using Talvavan.PCATApp.DeviceManagerInterface;
using Talvavan.PCATApp.ImageManagement;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// -Plugin CC and -MonitorMemDump behind the licence check: CrashCollection made as PCATCli.Main makes it.
    /// </summary>
    [Collection("InProcess")]
    public class CrashCollectionTests
    {
        private static QutsDevice Device(string id)
        {
            string error = null;
            // The refresh is called directly, with a null timer state, so that GetDevice works on
            // the current device folders.
            DeviceManagerInterface.Instance.OnQutsDeviceListRefreshTimer(null);
            return new Devices().GetDevice(ref error, id);
        }

        private static string Mode(string id)
        {
            return new Devices().GetDeviceMode(Device(id));
        }

        /// <summary>
        /// The files under folder, relative to it, with a timestamp folder written TS.
        /// </summary>
        private static string Files(string folder)
        {
            if (!Directory.Exists(folder)) return "";
            IEnumerable<string> files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1).Replace('\\', '/'));
            return string.Join(",", files.Select(f => Regex.Replace(f, @"^\d{8}-\d{6}/", "TS/")).OrderBy(f => f, StringComparer.Ordinal));
        }

        /// <summary>
        /// Rows are id, reset, skip8k, skip9k, uniqueTs, expected files and mode: a unique
        /// timestamp puts files under TS, no reset leaves the device CRASHED, the fusion device
        /// with 9K kept adds a 9K folder, and skipping 8K on the single device collects nothing.
        /// </summary>
        [Theory]
        [InlineData(TestDevices.Single, true, false, true, false, "DDRCS0.BIN,OCIMEM.BIN", "NORMAL")]
        [InlineData(TestDevices.Single, false, false, true, true, "TS/DDRCS0.BIN,TS/OCIMEM.BIN", "CRASHED")]
        [InlineData(TestDevices.Fusion, true, false, false, false, "8K/DDRCS0.BIN,8K/OCIMEM.BIN,9K/tombstone_00", "NORMAL")]
        [InlineData(TestDevices.Single, true, true, true, false, "", "NORMAL")]
        public void SingleModeCollectsTheDumpIntoTheDeviceFolder(string id, bool reset, bool skip8k, bool skip9k, bool uniqueTs, string files, string mode)
        {
            TestDevices.UseInProcess(id);
            string error = null;
            Assert.True(new Devices().Crash(Device(id), ref error), error);
            string dumps = TestDevices.NewFolder();
            List<int> progress = new List<int>();
            CrashCollection crashCollection = new CrashCollection(dumps, reset, skip8k, skip9k, uniqueTs, false);
            crashCollection.SetCrashDumpProgressCallback((message, percent) => progress.Add(percent));

            Assert.True(crashCollection.CollectMemoryDump(Device(id), ref error), error);
            // Dumps go to a subfolder named by the upper-case device id.
            Assert.Equal(files, Files(Path.Combine(dumps, id.ToUpper())));
            Assert.Equal(mode, Mode(id));
            // When 8K is collected the last progress is 100; when it is skipped no progress
            // arrives and LastOrDefault gives 0.
            Assert.Equal(skip8k ? 0 : 100, progress.LastOrDefault());
        }

        [Fact]
        public void MonitorModeCollectsAndResetsADeviceThatCrashesWhileItWaits()
        {
            string root = TestDevices.UseInProcess(TestDevices.Single);
            string dumps = TestDevices.NewFolder();
            // The sixth argument is true only here, where the monitor is run.
            CrashCollection monitor = new CrashCollection(dumps, true, false, true, false, true);
            try
            {
                string error = null;
                // The monitor does not return, so it runs on a background thread, which does not
                // keep the test process alive.
                new Thread(() => monitor.InvokeMonitorMemoryDumpCollection(ref error)) { IsBackground = true }.Start();
                string dir = Path.Combine(dumps, TestDevices.Single.ToUpper());
                // The second crash goes to the same folder as the first.
                for (int crash = 0; crash < 2; crash++)
                {
                    // The crash comes from a run of the built program on the same device folder,
                    // so the monitor learns of it only as a device event.
                    Assert.Contains("Successfully crashed the device", TestDevices.Run(root, "-Mode", "CRASH", "-Device", TestDevices.Single));
                    // Polls at most 60 times, half a second apart, about 30 seconds, until the
                    // dump and the NORMAL mode appear.
                    for (int i = 0; i < 60 && (Files(dir) != "DDRCS0.BIN,OCIMEM.BIN" || Mode(TestDevices.Single) != "NORMAL"); i++)
                        Thread.Sleep(500);
                    Assert.Equal("DDRCS0.BIN,OCIMEM.BIN", Files(dir));
                    Assert.Equal("NORMAL", Mode(TestDevices.Single));
                }
            }
            finally
            {
                // The monitor never returns: stop it from reacting to the crashes of later tests.
                DeviceManagerInterface.QUTSEvent -= (EventHandler<QutsEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<QutsEventArgs>), monitor, "OnQutsEvent");
            }
        }

        [Fact]
        public void CrashGoesThroughADiagServiceThatIsAlreadyOpen()
        {
            TestDevices.UseInProcess(TestDevices.Single);
            string error = null;
            // The diag service is opened first, so Crash must succeed while the service is already
            // open.
            Assert.True(DeviceDiagService.Instance.InitializeService(Device(TestDevices.Single)), DeviceDiagService.Instance.ErrorString);
            Assert.True(new Devices().Crash(Device(TestDevices.Single), ref error), error);
            Assert.Equal("CRASHED", Mode(TestDevices.Single));
        }

        [Fact]
        public void OnlyACrashedDeviceGivesADump()
        {
            TestDevices.UseInProcess(TestDevices.Single);
            string dumps = TestDevices.NewFolder();
            string error = null;
            // A NORMAL device has no Sahara protocol, so collection fails before writing anything.
            Assert.False(new CrashCollection(dumps, true, false, true, false).CollectMemoryDump(Device(TestDevices.Single), ref error));
            Assert.Equal("Sahara protocol not found in the device, please check device crashed or not", error);

            ImgManagementService service = ImgManagementService.Instance;
            Assert.False(service.StartDumpCollection(Device(TestDevices.Single), dumps));
            Assert.Contains("A memory dump collection needs the device in", service.Response.ErrorString);

            // In EDL the device has Sahara but in flasher mode, which is refused too; the mode
            // stays EDL and the dump folder stays empty.
            Assert.True(new Devices().Edl(Device(TestDevices.Single), ref error), error);
            Assert.False(new CrashCollection(dumps, true, false, true, false).CollectMemoryDump(Device(TestDevices.Single), ref error));
            Assert.Equal("Device not found in crash state, Device Mode - SaharaFlasherMode", error);
            Assert.Equal("EDL", Mode(TestDevices.Single));
            Assert.Empty(Directory.GetFileSystemEntries(dumps));
        }
    }
}
