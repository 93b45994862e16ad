/*
 * Drives MBNDownload the way PCATCli.Main chooses between listing, mode operations, loading and
 * removing. It reads the printed TABLE rows to check each item's kind, its state per subscription
 * and its identifier. One test loads a software MBN and takes it through select, activate and
 * deactivate on subscription 0. The other covers filters, repeated listing on one instance, load
 * refusals, per-subscription checks and removal.
 */
using System;
using System.IO;
using System.Linq;
using Talvavan.PCATApp.DeviceManagerInterface;
using Xunit;

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// -Plugin MD behind the licence check: MBNDownload made as PCATCli.Main makes it.
    /// </summary>
    [Collection("InProcess")]
    public class MbnDownloadTests
    {
        /// <summary>
        /// Holds the text printed by the latest Do call; Row always reads this.
        /// </summary>
        private string output;

        /// <summary>
        /// Runs one MD job (VIEW, MODE, LOAD or REMOVE, as PCATCli.Main picks it) and returns
        /// "OK:" or "FAIL:" with its response; what it printed goes to output.
        /// </summary>
        private string Do(string view = null, string typeFilter = "", string dataFilter = "", string mode = null, int sub = 0, string id = "", string load = null, string remove = null, MBNDownload m = null)
        {
            // Exactly one call runs: view if given, else mode, else load, else remove.
            string error = null;
            Devices devices = new Devices();
            QutsDevice d = devices.UpdateDeviceType(devices.GetDevice(ref error, TestDevices.Single));
            // A fresh MBNDownload unless one is passed, so a test can list twice on the same
            // instance.
            m = m ?? new MBNDownload(null);
            string e = string.Empty;
            bool ok = false;
            output = TestDevices.Printed(() => ok = view != null ? m.GetMBNsList(d, ref e, view, typeFilter, dataFilter)
                    : mode != null ? m.ModeOperations(d, ref e, mode, sub, id)
                    : load != null ? m.LoadMBN(d, ref e, load) : m.RemoveMBN(d, ref e, remove));
            return (ok ? "OK:" : "FAIL:") + e;
        }

        /// <summary>
        /// The printed TABLE row of an item, split into its cells.
        /// </summary>
        private string[] Row(string description)
        {
            // Matches the description with a space on each side, so a name that only contains it
            // does not match; returns null when no row does.
            string row = output.Split('\n').FirstOrDefault(l => l.Contains(" " + description + " "));
            // Cell 0 is the text before the first '|'.
            return row == null ? null : row.Split('|').Select(c => c.Trim()).ToArray();
        }

        private static string NewMbn(string name, string text)
        {
            string path = Path.Combine(TestDevices.NewFolder(), name);
            // Each file starts with an MCFG line followed by key=value lines; the load refusal
            // below shows the file name must contain mcfg_sw or mcfg_hw.
            File.WriteAllText(path, "MCFG\n" + text + "\n");
            return path;
        }

        [Fact]
        public void LoadedSwMbnIsSelectedActivatedAndDeactivatedOnSubscription0()
        {
            TestDevices.UseInProcess(TestDevices.Single);
            string file = NewMbn("mcfg_sw_eu.mbn", "description=EU-Commercial\nversion=0x05010200");
            Assert.Equal("OK:The Mbn file - " + file + " loaded successfully to device.", Do(load: file));
            Assert.Equal("OK:The Mbn Items - 5 have been populated.", Do("TABLE"));
            // Cells 1 to 6 of the new row: kind, a numeric column, state, two empty columns and
            // the version; cell 7 is the id used below.
            Assert.Equal(new[] { "SW", "50", "Inactive", "", "", "0x05010200" }, Row("EU-Commercial").Skip(1).Take(6));
            string id = Row("EU-Commercial")[7];

            // Passing the lowercase id still selects the MBN, and the later ACT passes the
            // lowercase description.
            Assert.Equal("OK:The Mbn - EU-Commercial selected successfully of subscription - 0.", Do(mode: "SEL", id: id.ToLower()));
            Do("TABLE");
            // After SEL the new MBN is Pending while the current one stays Active until ACT.
            Assert.Equal("Pending", Row("EU-Commercial")[3]);
            Assert.Equal("Active", Row("ROW-Commercial")[3]);
            Assert.Equal("OK:The Mbn - EU-Commercial activated successfully of subscription - 0.", Do(mode: "act", id: "eu-commercial"));
            Do("TABLE");
            Assert.Equal("Active", Row("EU-Commercial")[3]);
            Assert.Equal("Inactive", Row("ROW-Commercial")[3]);
            Assert.StartsWith("OK:", Do(mode: "DEACT", id: id));
            // A second DEACT finds no active software MBN and says so.
            Assert.Contains("No active SW Mbn on subscription 0", Do(mode: "DEACT", id: id));
        }

        [Fact]
        public void MbnViewsFiltersAndRefusals()
        {
            TestDevices.UseInProcess(TestDevices.Single);
            // LIST with filters hw and Generic yields one item, printed with per-subscription
            // state lines.
            Assert.Equal("OK:The Mbn Items - 1 have been populated.", Do("LIST", "hw", "Generic"));
            Assert.Contains(" SUB0           : Active", output);
            MBNDownload once = new MBNDownload(null);
            Assert.Equal("OK:The Mbn Items - 2 have been populated.", Do("TABLE", "SW", m: once));
            // Listing again on the same instance gives the same count rather than adding to it.
            Assert.Equal("OK:The Mbn Items - 2 have been populated.", Do("TABLE", "SW", m: once));
            Assert.Equal(new[] { "Default", "Default", "Default" }, Row("Default-SW").Skip(3).Take(3));

            string none = NewMbn("lab.mbn", "description=Lab");
            Assert.Equal("FAIL:The Mbn file path - " + none + " does not contains either mcfg_sw or mcfg_hw.", Do(load: none));
            string hw = NewMbn("mcfg_hw_lab.mbn", "description=HW-Lab\nchip=SDX55");
            Assert.StartsWith("OK:", Do(load: hw));
            Assert.Contains("is already on the device", Do(load: hw));
            // A hardware MBN made for another chip is refused by validation with both chip names.
            Assert.Contains("is made for chip SDX55, the device's is SM8250", Do(mode: "VAL", sub: 1, id: "HW-Lab"));
            Assert.Equal("OK:The Mbn - SM8250-HW-Generic validated successfully of subscription - 2.", Do(mode: "VAL", sub: 2, id: "SM8250-HW-Generic"));
            // Subscription 3 is out of range, while subscription 2 above passes.
            Assert.Equal("FAIL:The subcription - 3 out of range for  Mbn - HW-Lab .", Do(mode: "SEL", sub: 3, id: "HW-Lab"));
            Assert.Equal("FAIL:The Mbn - nope  not exits on the device.", Do(mode: "SEL", id: "nope"));

            // An MBN that is active on a subscription cannot be removed.
            Assert.Equal("FAIL:The Mbn - ROW-Commercial of subcription - 0 in active state.", Do(remove: "ROW-Commercial"));
            Assert.Equal("OK:The Mbn - HW-Lab removed successfully.", Do(remove: "HW-Lab"));
            Do("TABLE");
            Assert.Null(Row("HW-Lab"));
        }
    }
}
