/*
 * Holds the option sets that CliManagerInterface fills by reflection: each public property's name,
 * in any case, is an option, bool properties take TRUE or FALSE in any case, int and long ones
 * take an invariant-culture whole number (int ones within int range), and string ones keep the
 * text as given. Properties left unset keep the initializers here, or else null, false or 0.
 * CliArguments2 is parsed without skipping a leading -PLUGIN pair, while the plugin sets are
 * parsed after that pair is skipped.
 */
namespace Talvavan.CliManager
{
    // The argument sets filled by CliManagerInterface. Each property is an option of the same
    // name; the initial values are the defaults that the help text states.

    /// <summary>
    /// Options of -MonitorMemDump, -Flatten, -Digest and -Mode.
    /// </summary>
    public class CliArguments2
    {
        public string BUILD { get; set; }
        public string DEVICE { get; set; }
        public string DEVICEPROG { get; set; }
        /// <summary>
        /// An unset dump directory is an empty string here but null in
        /// CliArguments2CrashCollection, so a check for "not given" must handle both.
        /// </summary>
        public string DUMPDIR { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, so only an explicit "-ERASE false" turns it off; the same holds for
        /// RESET.
        /// </summary>
        public bool ERASE { get; set; } = true;
        public string FLAVOR { get; set; }
        public string MEMORYTYPE { get; set; }
        public string MODE { get; set; }
        public string OUT { get; set; }
        public bool RESET { get; set; } = true;
        public bool SKIP8K { get; set; }
        /// <summary>
        /// SKIP9K starts true while SKIP8K starts false.
        /// </summary>
        public bool SKIP9K { get; set; } = true;
        /// <summary>
        /// Parsed as a long and then range-checked, so "-SLOT 3000000000" is rejected as not a
        /// whole number rather than wrapped.
        /// </summary>
        public int SLOT { get; set; }
        public bool UNIQUETS { get; set; }
    }

    /// <summary>
    /// Options of the Crash Collection plugin.
    /// </summary>
    public class CliArguments2CrashCollection
    {
        public string DEVICE { get; set; }
        public string DUMPDIR { get; set; }
        public bool RESET { get; set; } = true;
        public bool SKIP8K { get; set; }
        public bool SKIP9K { get; set; } = true;
        public bool UNIQUETS { get; set; }
    }

    /// <summary>
    /// Options of the xQCN Operations plugin.
    /// </summary>
    public class CliArguments2DeviceConfiguration
    {
        public string DEVICE { get; set; }
        public string DEVICETYPE { get; set; }
        public bool ESNMISMATCH { get; set; }
        public string FILEPATH { get; set; }
        public string FILTER { get; set; } = "Default";
        /// <summary>
        /// "PRI" is the primary file system; "ALT" names the alternate one.
        /// </summary>
        public string FS { get; set; } = "PRI";
        public string MODE { get; set; }
        public bool MULXQCNS { get; set; }
        public bool RESET { get; set; }
        /// <summary>
        /// Kept as a string, so leading zeros such as those of the default survive; no format is
        /// checked during parsing.
        /// </summary>
        public string SPC { get; set; } = "000000";
        /// <summary>
        /// As a long, this accepts values beyond int range, e.g. 3000000000.
        /// </summary>
        public long TIMEOUT { get; set; } = 120000;
        public string TYPE { get; set; } = "XQCN";
    }

    /// <summary>
    /// Options of the EFS Explorer plugin.
    /// </summary>
    public class CliArguments2EFSExplorer
    {
        public string DEVICE { get; set; }
        public string DEVICETYPE { get; set; }
        public string FROM { get; set; }
        public string FS { get; set; } = "PRI";
        public string MODE { get; set; }
        public bool OVERRIDE { get; set; }
        public string SPC { get; set; } = "000000";
        public string TO { get; set; }
        public string TYPE { get; set; }
        public string VALUE { get; set; }
        public string VIEW { get; set; }
    }

    /// <summary>
    /// Options of the MBN Download plugin.
    /// </summary>
    public class CliArguments2MBNDownload
    {
        public string DATAFILTER { get; set; }
        public string DEVICE { get; set; }
        public string DEVICETYPE { get; set; }
        public string ID { get; set; }
        public string LOAD { get; set; }
        public string MODE { get; set; }
        public string REMOVE { get; set; }
        /// <summary>
        /// An int, so text like "one" or a value past int range fails parsing and leaves the whole
        /// set null.
        /// </summary>
        public int SUB { get; set; }
        public string TYPEFILTER { get; set; }
        public string VIEW { get; set; }
    }

    /// <summary>
    /// Options of the NV Browser plugin.
    /// </summary>
    public class CliArguments2NVBrowser
    {
        public string DEVICE { get; set; }
        public string DEVICETYPE { get; set; }
        public string MODE { get; set; }
        public string NVITEM { get; set; }
        public int SUB { get; set; }
        public string VALUE { get; set; }
    }

    /// <summary>
    /// Options of the Software Download plugin.
    /// </summary>
    public class CliArguments2SoftwareDownload
    {
        public string BUILD { get; set; }
        public string CHAINEDDIGEST { get; set; }
        public string DEVICE { get; set; }
        public string DEVICEPROG { get; set; }
        public bool ERASE { get; set; } = true;
        public string FLAVOR { get; set; }
        /// <summary>
        /// MetaBuild takes a memory type either as a storage type ("ufs") or prefixed
        /// ("memorytypeufs"), and treats an empty one as every type.
        /// </summary>
        public string MEMORYTYPE { get; set; }
        public string PATCHPROG { get; set; }
        public string RAWPROG { get; set; }
        public string READIMAGEPATH { get; set; }
        public bool READIMAGES { get; set; }
        public string REMOTEEFSPATH { get; set; }
        public bool RESET { get; set; } = true;
        public string SENDXML { get; set; }
        public string SIGNEDDIGEST { get; set; }
        public bool SKIPSAHARA { get; set; }
        public int SLOT { get; set; }
        public bool UFSPROV { get; set; }
        public string UFSPROVXML { get; set; }
        public int VALDMODE { get; set; }
    }
}
