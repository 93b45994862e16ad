/*
 * Parses the command line once into a primary option and dispatches to a single branch of one
 * switch in Main. The listing commands (devices, plugins, protocols) fill a DataTable whose
 * columns are filled by position, print it with DataTablePrinter, and write a tab-separated copy
 * of each row to the log. Most operation commands first check a plugin license, then parse further
 * arguments through CliManagerInterface, resolve a QutsDevice, build the matching PCATApp worker,
 * and log its boolean status together with the shared ResponseText. A branch that completes sets
 * IsExit, which OnProcessExit turns into exit code 0, otherwise -1; OnProcessExit also disposes
 * the Quts client held by the static devices field when a branch created it. GetCommonProgress and
 * GetDownloadProgress are handed to workers as callbacks and draw progress on the console through
 * the shared spinner.
 */
using Common;
using Talvavan.CliManager;
using Talvavan.CommonUtils;
using Talvavan.Logging;
using Talvavan.PCATApp;
using Talvavan.PCATApp.DeviceManagerInterface;
using System;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Talvavan.PCATCli
{
    /// <summary>
    /// PCATCli Application
    /// </summary>
    public class PCATCli
    {
        /// <summary>
        /// Public Instance of cliManager
        /// </summary>
        public static CliManagerInterface cliManager;

        /// <summary>
        /// The CliConsole instance variable
        /// </summary>
        public static CliConsole cliConsole = CliConsole.Instance;

        /// <summary>
        /// The plugins instance variable
        /// </summary>
        public static Plugins plugins = null;

        /// <summary>
        /// The devices instance variable
        /// </summary>
        public static Devices devices = null;

        /// <summary>
        /// The help instance variable
        /// </summary>
        public static Help help = new Help();

        /// <summary>
        /// The spinner instance variable
        /// </summary>
        public static Spinner spinner = new Spinner();

        /// <summary>
        /// The Not Available string
        /// </summary>
        public static string NotAvailable = "NA";

        /// <summary>
        /// Success flag for the whole run. It starts false and only a branch that finishes its
        /// command sets it to true. An early break, a failed parse, an unsupported plugin or a
        /// caught exception leaves it false, and OnProcessExit then reports exit code -1.
        /// </summary>
        private static bool IsExit = false;

        /// <summary>
        /// Holds the parsed command line. Main reads it only to pick the switch branch; the
        /// branches still index the raw args array directly (args[1], args[2]) or hand args to
        /// CliManagerInterface for their own sub-arguments.
        /// </summary>
        private static PCATCliOptions Options;

        /// <summary>
        ///  The GetCommonProgress call back function.
        /// </summary>
        /// <param name="progressMsg">Indicates the progress message</param>
        /// <param name="progressPercentage">Indicates the progress percentage</param>
        public static void GetCommonProgress(string progressMsg, int progressPercentage)
        {
            // The leading carriage return moves the cursor back to the start of the console line,
            // so each progress message overwrites the previous one instead of scrolling. The text
            // is indented by CliConsole.ConstSpace and ends with " ... " so the spinner output
            // follows on the same line.
            cliConsole.Write("\r" + CliConsole.ConstSpace + progressMsg + " ... ");
            // Any negative percentage is normalised to -1 before it reaches the spinner, so a
            // caller may pass any negative number to mean "no percentage". For example -7 becomes
            // Start(-1), while 0 or 45 is passed through unchanged.
            if (progressPercentage >= 0) spinner.Start(progressPercentage);
            else spinner.Start(-1);
        }

        /// <summary>
        /// The GetDownloadProgress callback function
        /// </summary>
        /// <param name="stringProgress">Indicates the progress message</param>
        public static void GetDownloadProgress(string stringProgress)
        {
            // Unlike GetCommonProgress, the text is written exactly as received, with no carriage
            // return or indent, so the worker that calls it controls line placement. The spinner
            // is always started with -1, the same value GetCommonProgress uses when no percentage
            // is given.
            cliConsole.Write(stringProgress);
            spinner.Start(-1);
        }

        /// <summary>
        /// The entry point
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            // The handler is registered before any other step, so an exception that is not caught
            // anywhere, including one raised while the logger is set up, still reaches
            // CurrentDomainUnhandledException, which forces OnProcessExit.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            // The file logger is named after the running process, and the console logger is
            // initialised next. Both must be ready before the first Logger.ConsoleLog call in the
            // switch below.
            Logger.Initialize(Process.GetCurrentProcess().ProcessName);
            Logger.InitializeConsoleLogger("PCATCli");
            // Hands the console's current background and foreground colours to cliConsole before
            // any command output is written.
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
            // If the lookup returns null, a bare SoftwareInfo("PCAT") is created. A null or empty
            // Version is then replaced by "UNKNOWN", so the log line below and the version command
            // always have a non-empty version string to print.
            SoftwareInfo pcatAppVersionInfo = CurrentApplication.GetPcatVersionInfo("PCAT");
            if (pcatAppVersionInfo == null) pcatAppVersionInfo = new SoftwareInfo("PCAT");
            if (string.IsNullOrEmpty(pcatAppVersionInfo.Version)) pcatAppVersionInfo.SetVersion("UNKNOWN");
            Logger.LogInfo("PCATCli Version: " + pcatAppVersionInfo.Version + ", HostName - " + Environment.MachineName.ToUpper());
            Logger.LogInfo("PCATCli Solution Configuration - [ PCAT-DEBUG ]");
            // Every branch shares this one string. Callees receive it by ref and fill it with a
            // status or error message, which the branch then logs. It starts empty, so a branch
            // that logs it without a callee having written to it prints an empty response.
            string ResponseText = string.Empty;
            try
            {
                // Parsing is inside the try block. An exception from PCATCliOptions or
                // ParseArguments is therefore logged by the catch block and ends with exit code -1
                // instead of escaping Main.
                Options = new PCATCliOptions(args);
                // A failed parse and a parse that yields PrimaryOption.None are handled alike: an
                // error plus the general help text. IsExit stays false, so the process exits with
                // -1 even though help was printed.
                if (!Options.ParseArguments() || (Options.PrimaryOption == PrimaryOption.None))
                {
                    /// Invalid playload or Failed to parse Command Line Arguments.
                    Logger.ConsoleLog("Failed to parse PCAT Command Line Arguments", LogLevel.Error, null, false);
                    // The help text is logged at Info here, while the successful help command
                    // below logs it at Warn.
                    Logger.ConsoleLog(help.GetHelp(), LogLevel.Info, null, false);
                }
                else switch (Options.PrimaryOption)
                {
                    // This branch reads the raw argument count. Exactly one argument prints the
                    // general help and succeeds; two arguments are reported as a missing plugin
                    // name; three or more require args[1] to equal -Plugin, ignoring case, with
                    // args[2] taken as the plugin name. Example: "PCAT -Help -Plugin X" has Length
                    // 3 and looks up help for X.
                    case PrimaryOption.Help:
                        {
                            if (args.Length == 1)
                            {
                                /// Help Command
                                Logger.ConsoleLog(help.GetHelp(), LogLevel.Warn, null, false);
                                IsExit = true;
                            }
                            else if (args.Length < 3)
                                Logger.ConsoleLog("Missing argument \"PluginName\", Please try \"PCAT -Help -Plugin <PluginName>\"", LogLevel.Fatal, null, false);
                            else if (args[1].Equals("-Plugin", StringComparison.InvariantCultureIgnoreCase))
                            {
                                /// Help Plugin Command
                                string helpText = string.Empty;
                                // GetPluginsHelp fills helpText by ref and returns false for a
                                // name it does not recognise. Only a found plugin counts as
                                // success; an unknown name is reported as Fatal and the exit code
                                // is -1.
                                if (help.GetPluginsHelp(ref helpText, args[2]))
                                {
                                    Logger.ConsoleLog(helpText, LogLevel.Warn, null, false);
                                    IsExit = true;
                                }
                                else
                                {
                                    Logger.ConsoleLog("Unknown plugin name - " + args[2] + ", Please try \"PCAT -Help -Plugins\" for available plugins", LogLevel.Fatal, null, false);
                                }
                            }
                            else
                                Logger.ConsoleLog("Unknown Help argument, Please try \"PCAT -Help -Plugin <PluginName>\"", LogLevel.Fatal, null, false);
                        }
                        break;
                    // Prints the version resolved at start-up, which after the fallback above is
                    // never null or empty. No further arguments are read.
                    case PrimaryOption.Version:
                        {
                            /// Version Command
                            Logger.ConsoleLog("Product Configuration Assistant Tool [Version " + pcatAppVersionInfo.Version + "]", LogLevel.Warn, null, false);
                            IsExit = true;
                        }
                        break;
                    case PrimaryOption.Devices:
                        {
                            /// Devices Command
                            devices = new Devices();
                            // GetDevices returns the device list and writes any message into
                            // ResponseText. Devices is kept in the static field, so OnProcessExit
                            // later disposes its Quts client.
                            List<QutsDevice> devicesDetails = devices.GetDevices(ref ResponseText);
                            // An empty list is the failure case. ResponseText from GetDevices is
                            // then logged as the error and IsExit stays false.
                            if (devicesDetails.Count > 0)
                            {
                                /// Build the data table.
                                DataTable dt = new DataTable();
                                // The six columns are filled by position from deviceValues below,
                                // so the order of the Add calls there must match this order. The
                                // "DEVICE TYPE" column receives the protocol list and "DEVICE
                                // STATE" receives the mode string.
                                DataColumn column1 = new DataColumn("ID");
                                DataColumn column2 = new DataColumn("DEVICE TYPE");
                                DataColumn column3 = new DataColumn("DEVICE STATE");
                                DataColumn column4 = new DataColumn("SERIAL NUMBER");
                                DataColumn column5 = new DataColumn("ADB SERIAL NUMBER");
                                DataColumn column6 = new DataColumn("DESCRIPTION");
                                dt.Columns.AddRange(new DataColumn[] { column1, column2, column3, column4, column5, column6 });
                                // This header mirrors the table columns with tabs and goes only to
                                // the log; the console sees the printed table instead.
                                Logger.LogInfo("ID" + "\t" + "DEVICE TYPE" + "\t\t" + "DEVICE STATE" + "\t\t" + "SERIAL NUMBER" + "\t\t" + "ADB SERIAL NUMBER" + "\t\t" + "DESCRIPTION");
                                // Iterates over an array copy of the list rather than the list
                                // itself.
                                foreach (QutsDevice qutsDevice in devicesDetails.ToArray())
                                {
                                    // ID, mode, serial numbers and description are read from the
                                    // record returned by UpdateDeviceType. The protocol list below
                                    // is still read from the original qutsDevice.ProtocolMap.
                                    QutsDevice qutsDevicesModified = devices.UpdateDeviceType(qutsDevice);

                                    string deviceProtocols = string.Empty;
                                    // Appends each protocol key in brackets followed by a space,
                                    // then trims the trailing space. For keys A and B the result
                                    // is "[A] [B]". An empty map leaves an empty string, which
                                    // shows as "NA" in the table.
                                    foreach (KeyValuePair<string, long> protocol in qutsDevice.ProtocolMap)
                                    {
                                        deviceProtocols += "[" + protocol.Key + "] ";
                                    }
                                    deviceProtocols = deviceProtocols.Trim();
                                    string deviceMode = devices.GetDeviceMode(qutsDevicesModified);
                                    string deviceId = devices.GetDeviceId(qutsDevicesModified);
                                    List<string> deviceValues = new List<string>();
                                    // Any value that is null, empty or whitespace is replaced by
                                    // NotAvailable ("NA"), so the printed table has no blank
                                    // cells.
                                    deviceValues.Add(string.IsNullOrWhiteSpace(deviceId) ? (NotAvailable) : deviceId);
                                    deviceValues.Add(string.IsNullOrWhiteSpace(deviceProtocols) ? (NotAvailable) : deviceProtocols);
                                    deviceValues.Add(string.IsNullOrWhiteSpace(deviceMode) ? (NotAvailable) : deviceMode);
                                    deviceValues.Add(string.IsNullOrWhiteSpace(qutsDevicesModified.SerialNumber) ? (NotAvailable) : qutsDevicesModified.SerialNumber);
                                    deviceValues.Add(string.IsNullOrWhiteSpace(qutsDevicesModified.AdbSerialNumber) ? (NotAvailable) : qutsDevicesModified.AdbSerialNumber);
                                    deviceValues.Add(string.IsNullOrWhiteSpace(qutsDevicesModified.Description) ? (NotAvailable) : qutsDevicesModified.Description);
                                    // The log line uses the raw values, not the "NA" substitutes,
                                    // so a missing value appears there as an empty field between
                                    // tabs.
                                    Logger.LogInfo(devices.GetDeviceId(qutsDevicesModified) + "\t" +
                                        deviceProtocols + "\t\t" +
                                        deviceMode + "\t\t" +
                                        qutsDevicesModified.SerialNumber + "\t\t" +
                                        qutsDevicesModified.AdbSerialNumber + "\t\t" +
                                        qutsDevicesModified.Description);
                                    // Rows.Add with an object array assigns the values to columns
                                    // by position, which is why deviceValues follows the column
                                    // order exactly.
                                    dt.Rows.Add(deviceValues.ToArray());
                                }
                                /// Print the data table.
                                DataTablePrinter dataTablePrinter = new DataTablePrinter(dt);
                                // The table is printed once, after all rows are added. The command
                                // succeeds only when at least one device was listed.
                                dataTablePrinter.Print2(PrintType.TABLE);
                                IsExit = true;
                            }
                            else
                            {
                                Logger.ConsoleLog(ResponseText, LogLevel.Error);
                            }
                        }
                        break;
                    // Lists the licensed plugins, keyed by short name with the full name as value.
                    // An empty dictionary is the failure case, in which ResponseText is logged as
                    // an error and IsExit stays false.
                    case PrimaryOption.Plugins:
                        {
                            /// Plugins Command
                            plugins = new Plugins();
                            // GetLicensedPlugins returns the licensed plugins and writes any
                            // message into ResponseText.
                            Dictionary<string, string> pluginInfo = plugins.GetLicensedPlugins(ref ResponseText);
                            if (pluginInfo.Count > 0)
                            {
                                /// Build the data table.
                                DataTable dt = new DataTable();
                                DataColumn column1 = new DataColumn("SHORTNAME");
                                DataColumn column2 = new DataColumn("NAME");
                                DataColumn column3 = new DataColumn("CLI AVAILABILITY");
                                dt.Columns.AddRange(new DataColumn[] { column1, column2, column3 });

                                // The header goes only to the log and ends with an extra newline;
                                // the console output is the table printed below.
                                Logger.LogInfo("SHORTNAME" + "\t" + "PLUGIN NAME" + "\t\t" + "CLI AVAILABILITY" + "\t" + "\n");
                                foreach (KeyValuePair<string, string> plugin in pluginInfo)
                                {
                                    List<string> pluginValues = new List<string>();
                                    // A plugin is marked SUPPORTED for the command line only if
                                    // its short name equals one of six fixed codes, compared
                                    // ignoring case under the current culture. For example a key
                                    // "cc" matches "CC" and shows SUPPORTED; any other key shows
                                    // NOT SUPPORTED.
                                    if (string.Compare(plugin.Key, "CC", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                                        string.Compare(plugin.Key, "MD", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                                        string.Compare(plugin.Key, "SD", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                                        string.Compare(plugin.Key, "DC", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                                        string.Compare(plugin.Key, "EE", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                                        string.Compare(plugin.Key, "NB", StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        // The row is key, full name and status, in the order of
                                        // the three columns defined above.
                                        pluginValues.Add(plugin.Key);
                                        pluginValues.Add(plugin.Value);
                                        pluginValues.Add("SUPPORTED");
                                        // For a supported plugin the log line carries only the key
                                        // and name; the "NOT SUPPORTED" suffix appears only in the
                                        // other branch's log line.
                                        Logger.LogInfo(plugin.Key + "\t\t" + plugin.Value);
                                    }
                                    else
                                    {
                                        pluginValues.Add(plugin.Key);
                                        pluginValues.Add(plugin.Value);
                                        pluginValues.Add("NOT SUPPORTED");
                                        Logger.LogInfo(plugin.Key + "\t\t" + plugin.Value + "\t\t NOT SUPPORTED");
                                    }
                                    // Both branches add their row here, so every licensed plugin
                                    // appears in the table whatever its status.
                                    dt.Rows.Add(pluginValues.ToArray());
                                }
                                /// Print the data table.
                                DataTablePrinter dataTablePrinter = new DataTablePrinter(dt);
                                dataTablePrinter.Print2(PrintType.TABLE);
                                IsExit = true;
                            }
                            else
                            {
                                Logger.ConsoleLog(ResponseText, LogLevel.Error);
                            }
                        }
                        break;
                    // Needs at least three arguments: args[1] must be -DEVICE, ignoring case, and
                    // args[2] is the device id or description passed to GetProtocols. If three or
                    // more arguments are given but args[1] is something else, neither branch runs
                    // and nothing is printed, so the run ends silently with exit code -1.
                    case PrimaryOption.Protocols:
                        {
                            /// Protocols Command
                            if (args.Length < 3)
                            {
                                Logger.ConsoleLog("Protocols arguments are missing, please try \"PCAT -Protocols -Device \"Device Id or Description\"\"", LogLevel.Fatal, null, false);
                            }
                            else if (args[1].Equals("-DEVICE", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Devices is stored in the static field here as well, so
                                // OnProcessExit disposes its Quts client on every path that gets
                                // this far.
                                devices = new Devices();
                                /// Build the data table.
                                DataTable dt = new DataTable();
                                DataColumn column1 = new DataColumn("TYPE");
                                DataColumn column2 = new DataColumn("STATE");
                                DataColumn column3 = new DataColumn("DESCRIPTION");
                                dt.Columns.AddRange(new DataColumn[] { column1, column2, column3 });
                                // GetProtocols receives args[2] as the device selector and writes
                                // its messages into ResponseText.
                                var protocolsList = devices.GetProtocols(ref ResponseText, args[2]);
                                // There are two failure results. Null is logged as Fatal and an
                                // empty list as Error; both leave IsExit false.
                                if (null == protocolsList)
                                {
                                    IsExit = false;
                                    Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                }
                                else if (protocolsList.Count > 0)
                                {
                                    Logger.LogInfo("PROTOCOL TYPE" + "\t\t" + "PROTOCOL STATE" + "\t\t" + "PROTOCOL DESCRIPTION" + "\t" + "\n");
                                    foreach (ProtocolInfo protocol in protocolsList)
                                    {
                                        List<string> protocolValues = new List<string>();
                                        // ProtocolType and ProtocolState are turned into text with
                                        // ToString for both the table and the log line.
                                        protocolValues.Add(protocol.ProtocolType.ToString());
                                        protocolValues.Add(protocol.ProtocolState.ToString());
                                        protocolValues.Add(protocol.Description);
                                        Logger.LogInfo(protocol.ProtocolType.ToString() + "\t\t" + protocol.ProtocolState.ToString() + "\t\t" + protocol.Description);
                                        dt.Rows.Add(protocolValues.ToArray());
                                    }
                                    /// Print the data table.
                                    DataTablePrinter dataTablePrinter = new DataTablePrinter(dt);
                                    dataTablePrinter.Print2(PrintType.TABLE);
                                    // Success requires at least one protocol row to have been
                                    // printed.
                                    IsExit = true;
                                }
                                else
                                {
                                    Logger.ConsoleLog(ResponseText, LogLevel.Error);
                                }
                            }
                        }
                        break;
                    // The license of the plugin named "Crash Collection" is checked first.
                    case PrimaryOption.MonitorMemDump:
                        {
                            /// Monitor Memory Dump Command
                            plugins = new Plugins();
                            string pluginName = "Crash Collection";
                            // pluginName is passed by ref, so the failure message prints whatever
                            // name ValidatePluginLicensed leaves in it. The break leaves the
                            // switch with IsExit false.
                            if (!plugins.ValidatePluginLicensed(ref ResponseText, ref pluginName))
                            {
                                Logger.ConsoleLog("The Monitor memory dump requires license of plugin - " + pluginName + ", Please try \"PCAT -Plugins\" to check supported plugins", LogLevel.Fatal, null, false);
                                break;
                            }
                            CliArguments2 cliCommandArguments = null;

                            // When further arguments follow, args[0] is dropped and the rest is
                            // parsed with the MonitorMemDump argument class. When there are none,
                            // a CliArguments2 is filled with fixed defaults and no parsing
                            // happens.
                            if (args.Length > 1)
                            {
                                /// Monitor memory dump command with arguments
                                List<string> extractArgs = args.ToList();
                                extractArgs.RemoveAt(0);
                                // The parsed values are read from
                                // cliManager.commandLineArguments2, the general argument object,
                                // rather than a plugin-specific one.
                                cliManager = new CliManagerInterface(extractArgs.ToArray(), CliClasses.MonitorMemDump);
                                cliCommandArguments = cliManager.commandLineArguments2;
                            }
                            else
                            {
                                /// Monitor memory dump command without arguments
                                cliCommandArguments = new CliArguments2();
                                // Defaults for a run with no further arguments: RESET true,
                                // DUMPDIR empty, SKIP8K false, SKIP9K true, UNIQUETS false.
                                // Changing them changes what that bare run does.
                                cliCommandArguments.RESET = true;
                                cliCommandArguments.DUMPDIR = string.Empty;
                                cliCommandArguments.SKIP8K = false;
                                cliCommandArguments.SKIP9K = true;
                                cliCommandArguments.UNIQUETS = false;
                            }
                            // The last constructor argument is true here. The Crash Collection
                            // plugin branch below passes false, with the other five values taken
                            // from its own parsed arguments.
                            var monitorMemoryDump = new CrashCollection(cliCommandArguments.DUMPDIR, cliCommandArguments.RESET, cliCommandArguments.SKIP8K, cliCommandArguments.SKIP9K, cliCommandArguments.UNIQUETS, true);
                            // No device is looked up or passed for this command. Status and
                            // ResponseText are both logged, at Warn on success and Fatal on
                            // failure; every operation branch below follows the same pattern.
                            bool status = monitorMemoryDump.InvokeMonitorMemoryDumpCollection(ref ResponseText);
                            Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                            Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                            if (status)
                            {
                                IsExit = true;
                            }
                        }
                        break;
                    // The flatten command requires the license of the plugin named "Software
                    // Download"; pluginName is passed by ref as in the monitor branch.
                    case PrimaryOption.Flatten:
                        {
                            /// Flatten Command
                            plugins = new Plugins();
                            string pluginName = "Software Download";
                            if (!plugins.ValidatePluginLicensed(ref ResponseText, ref pluginName))
                            {
                                Logger.ConsoleLog("The flattem meta build requires license of plugin - " + pluginName + ", Please try \"PCAT -Plugins\" to check supported plugins", LogLevel.Fatal, null, false);
                                break;
                            }
                            CliArguments2 cliCommandArguments = null;
                            // args[0] is dropped before parsing. The rest is parsed with
                            // CliClasses.MonitorMemDump, and BUILD, MEMORYTYPE, DEVICEPROG, FLAVOR
                            // and OUT are read from commandLineArguments2.
                            List<string> extractArgs = args.ToList();
                            extractArgs.RemoveAt(0);
                            cliManager = new CliManagerInterface(extractArgs.ToArray(), CliClasses.MonitorMemDump);
                            cliCommandArguments = cliManager.commandLineArguments2;
                            //string build, string memorytype, string device, string flavor, string readImagePath, string remoteEfsPath, bool skipSahara, bool reset,
                            //bool erase, int valdmode, string chainedDigest, string signedDigest, bool ufsProv, string ufsprovxml, string sendXml, bool readImages, string rawprogram, string patch, bool doValidation, int slot = 0
                            var flattenMetaBuild = new SoftwareDownload(cliCommandArguments.BUILD,
                                                                         cliCommandArguments.MEMORYTYPE == null ? string.Empty : cliCommandArguments.MEMORYTYPE, 
                                                                         cliCommandArguments.DEVICEPROG == null ? string.Empty : cliCommandArguments.DEVICEPROG, 
                                                                         cliCommandArguments.FLAVOR, string.Empty, string.Empty, false, false, false, 0, string.Empty, string.Empty, 
                                                                         false, string.Empty, string.Empty, false, string.Empty, string.Empty ,cliCommandArguments.OUT == null ? string.Empty : cliCommandArguments.OUT, true);
                            // In the constructor call, a null MEMORYTYPE, DEVICEPROG or OUT
                            // becomes an empty string, while BUILD and FLAVOR pass as parsed. OUT
                            // is the nineteenth argument and true the twentieth. Both callbacks
                            // are registered before FlattenBuild so its progress is drawn on the
                            // console.
                            flattenMetaBuild.SetBuildDownloadProgressCallback(GetCommonProgress);
                            flattenMetaBuild.SetDownloadProgressCallback(GetDownloadProgress);
                            // The start message is logged before the flatten call so it appears
                            // ahead of any progress output.
                            Logger.ConsoleLog("Performing Flatting Meta Build ...");
                            // Only the boolean result decides success; ResponseText carries the
                            // detail logged on the next two lines.
                            bool status = flattenMetaBuild.FlattenBuild(ref ResponseText);
                            Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                            Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                            if (status)
                            {
                                IsExit = true;
                            }
                        }
                        break;
                    // The digest command uses the same license check and argument parsing as
                    // flatten. Only BUILD, MEMORYTYPE, RESET, ERASE, OUT and SLOT come from the
                    // arguments; the twentieth argument is false and SLOT is passed as a
                    // twenty-first.
                    case PrimaryOption.Digest:
                        {
                            /// Digest Command
                            plugins = new Plugins();
                            string pluginName = "Software Download";
                            if (!plugins.ValidatePluginLicensed(ref ResponseText, ref pluginName))
                            {
                                Logger.ConsoleLog("The digest flat build requires license of plugin - " + pluginName + ", Please try \"PCAT -Plugins\" to check supported plugins", LogLevel.Fatal, null, false);
                                break;
                            }
                            CliArguments2 cliCommandArguments = null;
                            List<string> extractArgs = args.ToList();
                            extractArgs.RemoveAt(0);
                            cliManager = new CliManagerInterface(extractArgs.ToArray(), CliClasses.MonitorMemDump);
                            // Assigning devices here means OnProcessExit finds the field non-null
                            // and calls DisposeQutsClient, even though this branch looks up no
                            // device.
                            devices = new Devices();
                            cliCommandArguments = cliManager.commandLineArguments2;
                            //string build, string memorytype, string device, string flavor, string readImagePath, string remoteEfsPath, bool skipSahara, bool reset,
                            //bool erase, int valdmode, string chainedDigest, string signedDigest, bool ufsProv, string ufsprovxml, string sendXml, bool readImages, string rawprogram, string patch, bool doValidation, int slot = 0
                            var digestFlatBuild = new SoftwareDownload(cliCommandArguments.BUILD,
                                                                       cliCommandArguments.MEMORYTYPE == null ? string.Empty : cliCommandArguments.MEMORYTYPE,
                                                                       string.Empty, string.Empty, string.Empty, string.Empty,
                                                                       false,
                                                                       cliCommandArguments.RESET,
                                                                       cliCommandArguments.ERASE,
                                                                      0, string.Empty, string.Empty, false, string.Empty, string.Empty, false, string.Empty, string.Empty, cliCommandArguments.OUT == null ? string.Empty : cliCommandArguments.OUT, false, cliCommandArguments.SLOT);
                            // Progress callbacks are registered before DigestBuild runs, as in the
                            // flatten branch.
                            digestFlatBuild.SetBuildDownloadProgressCallback(GetCommonProgress);
                            digestFlatBuild.SetDownloadProgressCallback(GetDownloadProgress);
                            Logger.ConsoleLog("Performing Digest Flat Build ...");
                            // DigestBuild writes its message into ResponseText, which is logged
                            // together with the status.
                            bool status = digestFlatBuild.DigestBuild(ref ResponseText);
                            Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                            Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                            if (status)
                            {
                                IsExit = true;
                            }
                        }
                        break;
                    // Needs at least one argument after args[0]. The whole args array, including
                    // args[0], goes to the parser, and DEVICE selects the device. No plugin
                    // license is checked for this command.
                    case PrimaryOption.Mode:
                        {
                            /// Mode Command
                            if (args.Length < 2)
                            {
                                Logger.ConsoleLog("Mode arguments are missing, please try \"PCAT -Help\"", LogLevel.Fatal, null, false);
                            }
                            else
                            {
                                cliManager = new CliManagerInterface(args, CliClasses.MonitorMemDump);
                                CliArguments2 cliCommandArguments = cliManager.commandLineArguments2;

                                devices = new Devices();
                                // A failed lookup returns null and leaves its reason in
                                // ResponseText. The break then skips the mode call and IsExit
                                // stays false.
                                QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                if (qutsDevice == null)
                                {
                                    Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                    break;
                                }
                                bool status = false;
                                // MODE is matched ordinally, ignoring case, against RESET, CRASH
                                // and EDL; for example "edl" calls devices.Edl. A null MODE never
                                // compares equal, because string.Compare orders null before any
                                // string, so it lands in the final else with status false and a
                                // hint in ResponseText.
                                if (string.Compare(cliCommandArguments.MODE, "RESET", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    status = devices.Reset(qutsDevice, ref ResponseText);
                                }
                                else if (string.Compare(cliCommandArguments.MODE, "CRASH", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    status = devices.Crash(qutsDevice, ref ResponseText);
                                }
                                else if (string.Compare(cliCommandArguments.MODE, "EDL", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    status = devices.Edl(qutsDevice, ref ResponseText);
                                }
                                else
                                {
                                    ResponseText = "Have you missed any of these( EDL, CRASH & RESET ) parameters";
                                }

                                // status keeps its initial false when no mode matched, so the hint
                                // is logged at Fatal and the exit code is -1.
                                Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                if (status)
                                {
                                    IsExit = true;
                                }
                            }
                        }
                        break;
                    // args[1] is the plugin's display name. Each known plugin parses the full args
                    // with its own argument class, resolves DEVICE to a QutsDevice and runs one
                    // worker call.
                    case PrimaryOption.Plugin:
                        {
                            /// Main Command
                            if (args.Length == 1)
                            {
                                // Without a plugin name, the error and the general help are both
                                // printed, and the run still ends with exit code -1.
                                Logger.ConsoleLog("Missing argument value \"PluginName\", Please try \"PCAT -Plugins\" to check supported plugins", LogLevel.Fatal, null, false);
                                Logger.ConsoleLog(help.GetHelp(), LogLevel.Warn, null, false);
                                IsExit = false;
                            }
                            else
                            {
                                plugins = new Plugins();
                                // args[1] is passed by ref, so the names compared in the else-if
                                // chain below are whatever value ValidatePluginLicensed leaves in
                                // it. A failed check stops here with exit code -1.
                                if (!plugins.ValidatePluginLicensed(ref ResponseText, ref args[1]))
                                {
                                    Logger.ConsoleLog("License validation failed for plugin - " + args[1] + ", Please try \"PCAT -Plugins\" to check supported plugins", LogLevel.Fatal, null, false);
                                }
                                else if (string.Compare(args[1], "Crash Collection", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    /// Crash Collection Command
                                    cliManager = new CliManagerInterface(args, CliClasses.CrashCollection);
                                    // CliManagerInterface exposes one argument object per plugin
                                    // class. Only the one matching the class passed to its
                                    // constructor is read here.
                                    CliArguments2CrashCollection cliCommandArguments = cliManager.commandLineArguments2CrashCollection;
                                    // A null argument object skips the whole operation without any
                                    // message, leaving IsExit false and the exit code at -1. The
                                    // same null check guards every plugin branch below.
                                    if (cliCommandArguments != null)
                                    {
                                        devices = new Devices();
                                        // On a failed device lookup, ResponseText holds the reason
                                        // and the break goes straight to OnProcessExit with exit
                                        // code -1.
                                        QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                        if (qutsDevice == null)
                                        {
                                            Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                            break;
                                        }
                                        // The last constructor argument is false here. The monitor
                                        // branch above passes true, with the same five other
                                        // parameters.
                                        var crashCollection = new CrashCollection(cliCommandArguments.DUMPDIR, cliCommandArguments.RESET, cliCommandArguments.SKIP8K, cliCommandArguments.SKIP9K, cliCommandArguments.UNIQUETS, false);
                                        // Only the common progress callback is registered for
                                        // crash collection; GetDownloadProgress is not used in
                                        // this branch.
                                        crashCollection.SetCrashDumpProgressCallback(GetCommonProgress);
                                        Logger.ConsoleLog("Downloading memory dump from the device - " + qutsDevice.Description);
                                        // The device description was logged just before, so the
                                        // console shows which device the dump is being collected
                                        // from before the call returns.
                                        bool status = crashCollection.CollectMemoryDump(qutsDevice, ref ResponseText);
                                        Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        if (status)
                                        {
                                            IsExit = true;
                                        }
                                    }
                                }
                                else if (string.Compare(args[1], "Software Download", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    /// Software Download Command
                                    cliManager = new CliManagerInterface(args, CliClasses.SoftwareDownload);
                                    // The Software Download argument object supplies every
                                    // constructor value below.
                                    CliArguments2SoftwareDownload cliCommandArguments = cliManager.commandLineArguments2SoftwareDownload;
                                    if (cliCommandArguments != null)
                                    {
                                        devices = new Devices();
                                        QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                        if (qutsDevice == null)
                                        {
                                            Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                            break;
                                        }
                                        //string build, string memorytype, string device, string flavor, string readImagePath, string remoteEfsPath, bool skipSahara, bool reset,
                                        //bool erase, int valdmode, string chainedDigest, string signedDigest, bool ufsProv, string ufsprovxml, string sendXml, bool readImages, string rawprogram, string patch, bool doValidation, int slot = 0
                                        var softwareDownload = new SoftwareDownload(cliCommandArguments.BUILD,
                                                                                    cliCommandArguments.MEMORYTYPE == null ? string.Empty : cliCommandArguments.MEMORYTYPE, 
                                                                                    cliCommandArguments.DEVICEPROG == null ? string.Empty : cliCommandArguments.DEVICEPROG, 
                                                                                    cliCommandArguments.FLAVOR, 
                                                                                    cliCommandArguments.READIMAGEPATH == null ? string.Empty : cliCommandArguments.READIMAGEPATH,
                                                                                    cliCommandArguments.REMOTEEFSPATH == null ? string.Empty : cliCommandArguments.REMOTEEFSPATH, 
                                                                                    cliCommandArguments.SKIPSAHARA, 
                                                                                    cliCommandArguments.RESET, 
                                                                                    cliCommandArguments.ERASE, 
                                                                                    cliCommandArguments.VALDMODE,
                                                                                    cliCommandArguments.CHAINEDDIGEST == null ? string.Empty : cliCommandArguments.CHAINEDDIGEST, 
                                                                                    cliCommandArguments.SIGNEDDIGEST == null ? string.Empty : cliCommandArguments.SIGNEDDIGEST, 
                                                                                    cliCommandArguments.UFSPROV, 
                                                                                    cliCommandArguments.UFSPROVXML == null ? string.Empty : cliCommandArguments.UFSPROVXML,
                                                                                    cliCommandArguments.SENDXML == null ? string.Empty : cliCommandArguments.SENDXML, 
                                                                                    cliCommandArguments.READIMAGES, 
                                                                                    cliCommandArguments.RAWPROG == null ? string.Empty : cliCommandArguments.RAWPROG,
                                                                                    cliCommandArguments.PATCHPROG == null ? string.Empty : cliCommandArguments.PATCHPROG, "", false, cliCommandArguments.SLOT);
                                        // In the constructor call, every optional string argument
                                        // except BUILD and FLAVOR has null mapped to an empty
                                        // string. The nineteenth argument is an empty literal, the
                                        // twentieth false and SLOT last. Both progress callbacks
                                        // are set before either action runs.
                                        softwareDownload.SetBuildDownloadProgressCallback(GetCommonProgress);
                                        softwareDownload.SetDownloadProgressCallback(GetDownloadProgress);
                                        bool status = false;
                                        // A non-whitespace SENDXML sends that XML with
                                        // SendFirehoseXml and skips the build download entirely.
                                        // Otherwise DownloadBuild runs, and READIMAGES here only
                                        // selects the wording of the start message ("from" or "on"
                                        // the device).
                                        if (!string.IsNullOrWhiteSpace(cliCommandArguments.SENDXML))
                                        {
                                            status = softwareDownload.SendFirehoseXml(qutsDevice, ref ResponseText);
                                        }
                                        else
                                        {
                                            if (cliCommandArguments.READIMAGES) Logger.ConsoleLog("Downloading build from the device - " + qutsDevice.Description);
                                            else Logger.ConsoleLog("Downloading build on the device - " + qutsDevice.Description);
                                            status = softwareDownload.DownloadBuild(qutsDevice, ref ResponseText);
                                        }
                                        Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        if (status)
                                        {
                                            IsExit = true;
                                        }
                                    }
                                }
                                else if (string.Compare(args[1], "MBN Download", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    /// MBN Download Command
                                    cliManager = new CliManagerInterface(args, CliClasses.MBNDownload);
                                    // The MBN Download argument object supplies DEVICETYPE, the
                                    // action arguments and their filters.
                                    CliArguments2MBNDownload cliCommandArguments = cliManager.commandLineArguments2MBNDownload;
                                    if (cliCommandArguments != null)
                                    {
                                        devices = new Devices();
                                        QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                        if (qutsDevice == null)
                                        {
                                            Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                            break;
                                        }
                                        // The resolved device is replaced by the record
                                        // UpdateDeviceType returns before any MBN call receives
                                        // it. The EFS, xQCN and NV branches do the same.
                                        qutsDevice = devices.UpdateDeviceType(qutsDevice);
                                        var mbndownload = new MBNDownload(cliCommandArguments.DEVICETYPE);
                                        Logger.ConsoleLog("Performing Mbns transaction on the device - " + qutsDevice.Description);
                                        bool status = false;
                                        // Only one MBN action runs, picked by the first non-null
                                        // argument in the order VIEW, MODE, LOAD, REMOVE. For
                                        // example, with both LOAD and REMOVE given only LoadMBN
                                        // runs. Within each call the selecting argument is already
                                        // known to be non-null, so its null check always passes
                                        // its own value.
                                        if (cliCommandArguments.VIEW != null)
                                        {
                                            status = mbndownload.GetMBNsList(qutsDevice,
                                                                             ref ResponseText,
                                                                             cliCommandArguments.VIEW == null ? string.Empty : cliCommandArguments.VIEW,
                                                                             cliCommandArguments.TYPEFILTER == null ? string.Empty : cliCommandArguments.TYPEFILTER, 
                                                                             cliCommandArguments.DATAFILTER == null ? string.Empty : cliCommandArguments.DATAFILTER);
                                        }
                                        else if (cliCommandArguments.MODE != null)
                                        {
                                            // ModeOperations receives MODE and SUB as parsed and
                                            // ID with null mapped to an empty string.
                                            status = mbndownload.ModeOperations(qutsDevice,
                                                                                ref ResponseText,
                                                                                cliCommandArguments.MODE,
                                                                                cliCommandArguments.SUB,
                                                                                cliCommandArguments.ID == null ? string.Empty : cliCommandArguments.ID);
                                        }
                                        else if (cliCommandArguments.LOAD != null)
                                        {
                                            status = mbndownload.LoadMBN(qutsDevice,
                                                                         ref ResponseText,
                                                                         cliCommandArguments.LOAD == null ? string.Empty : cliCommandArguments.LOAD);
                                        }
                                        else if (cliCommandArguments.REMOVE != null)
                                        {
                                            status = mbndownload.RemoveMBN(qutsDevice,
                                                                           ref ResponseText,
                                                                           cliCommandArguments.REMOVE == null ? string.Empty : cliCommandArguments.REMOVE);
                                        }
                                        else
                                        {
                                            // With no action argument, status stays false and this
                                            // hint becomes the logged response.
                                            ResponseText = "Have you missed any of these (-VIEW, -MODE, -LOAD & -REMOVE) parameters.";
                                        }
                                        Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        if (status)
                                        {
                                            IsExit = true;
                                        }
                                    }
                                }
                                else if (string.Compare(args[1], "xQCN Operations", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    /// Device Configuration Command
                                    cliManager = new CliManagerInterface(args, CliClasses.DeviceConfiguration);
                                    // The xQCN Operations argument object supplies the file path,
                                    // flags, filters and mode used below.
                                    CliArguments2DeviceConfiguration cliCommandArguments = cliManager.commandLineArguments2DeviceConfiguration;
                                    if (cliCommandArguments != null)
                                    {
                                        devices = new Devices();
                                        QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                        if (qutsDevice == null)
                                        {
                                            Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                            break;
                                        }
                                        qutsDevice = devices.UpdateDeviceType(qutsDevice);
                                        // Defaults for absent values: a TIMEOUT of 0 becomes 120 *
                                        // 1000 = 120000, a null SPC becomes "000000", a null
                                        // FILTER becomes "Default" and a null DEVICETYPE becomes
                                        // empty. An explicit TIMEOUT of 0 is treated the same as
                                        // an absent one.
                                        var deviceConfig = new DeviceConfiguration(cliCommandArguments.FILEPATH, cliCommandArguments.RESET,
                                                                                   cliCommandArguments.ESNMISMATCH, cliCommandArguments.TIMEOUT == 0 ? (120 * 1000) : cliCommandArguments.TIMEOUT, 
                                                                                   cliCommandArguments.SPC == null ? "000000" : cliCommandArguments.SPC, cliCommandArguments.FILTER == null ? "Default" : cliCommandArguments.FILTER,
                                                                                   cliCommandArguments.DEVICETYPE == null ? string.Empty : cliCommandArguments.DEVICETYPE, cliCommandArguments.MULXQCNS);
                                        // Only the download-style callback is registered; it
                                        // receives the xQCN progress text unchanged.
                                        deviceConfig.SetXQCNProgressCallback(GetDownloadProgress);
                                        // TYPE is upper-cased and then compared exactly, so "cefs"
                                        // also selects CEFS. A missing TYPE or "XQCN" gives XQCN;
                                        // any other value logs a warning and falls back to XQCN.
                                        DeviceConfigTypes type;
                                        if (cliCommandArguments.TYPE == null) type = DeviceConfigTypes.XQCN; // Default
                                        else if(string.Compare(cliCommandArguments.TYPE.ToUpper(), "XQCN") == 0) type = DeviceConfigTypes.XQCN;
                                        else if (string.Compare(cliCommandArguments.TYPE.ToUpper(), "CEFS") == 0) type = DeviceConfigTypes.CEFS;
                                        else
                                        {
                                            Logger.ConsoleLog("The Device Config type - " + cliCommandArguments.TYPE + " unrecognized. The Default Device Config type PRI selected.", LogLevel.Warn);
                                            type = DeviceConfigTypes.XQCN;
                                        }
                                        // The file system starts as MOBILE and FS is read only for
                                        // CEFS. There, "PRI" maps to MOBILE, "ALT" to ALTERNATE,
                                        // and anything else logs a warning and stays MOBILE. For
                                        // an XQCN transaction any FS argument is ignored.
                                        Talvavan.PCATApp.DeviceConfig.EFSFileSystem fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE;
                                        if (type == DeviceConfigTypes.CEFS)
                                        {
                                            if (cliCommandArguments.FS == null) fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE; // Default
                                            else if (string.Compare(cliCommandArguments.FS.ToUpper(), "PRI") == 0) fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE;
                                            else if (string.Compare(cliCommandArguments.FS.ToUpper(), "ALT") == 0) fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.ALTERNATE;
                                            else
                                            {
                                                Logger.ConsoleLog("The Efs type - " + cliCommandArguments.FS + " unrecognized. The Default Efs type PRI selected.", LogLevel.Warn);
                                                fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE;
                                            }
                                        }
                                        bool status = false;
                                        // The start message includes the chosen type, so a
                                        // fallback from an unrecognised TYPE is visible in the
                                        // output as XQCN.
                                        Logger.ConsoleLog("Performing " + type.ToString() + " transaction on the device - " + qutsDevice.Description);
                                        // BACKUP and RESTORE both call DeviceConfigModeOperations
                                        // and differ only in the DeviceConfigModes value. MODE is
                                        // compared ordinally, ignoring case; null or any other
                                        // value gives status false with a hint.
                                        if (string.Compare(cliCommandArguments.MODE, "BACKUP", StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            status = deviceConfig.DeviceConfigModeOperations(qutsDevice,
                                                                                             ref ResponseText,
                                                                                             DeviceConfigModes.BACKUP,
                                                                                             type,
                                                                                             fileSystem);
                                        }
                                        else if (string.Compare(cliCommandArguments.MODE, "RESTORE", StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            status = deviceConfig.DeviceConfigModeOperations(qutsDevice,
                                                                                             ref ResponseText,
                                                                                             DeviceConfigModes.RESTORE,
                                                                                             type,
                                                                                             fileSystem);
                                        }
                                        else
                                        {
                                            ResponseText = "Have you missed any of these ( BACKUP or RESTORE ) options. ";
                                        }
                                        Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        if (status)
                                        {
                                            IsExit = true;
                                        }
                                    }
                                }
                                else if (string.Compare(args[1], "EFS Explorer", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    /// EFS Explorer Command
                                    cliManager = new CliManagerInterface(args, CliClasses.EFSExplorer);
                                    // The EFS Explorer argument object supplies DEVICETYPE, SPC,
                                    // FS, VIEW, MODE and the path arguments used below.
                                    CliArguments2EFSExplorer cliCommandArguments = cliManager.commandLineArguments2EFSExplorer;
                                    if (cliCommandArguments != null)
                                    {
                                        devices = new Devices();
                                        QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                        if (qutsDevice == null)
                                        {
                                            Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                            break;
                                        }
                                        qutsDevice = devices.UpdateDeviceType(qutsDevice);
                                        var efsExplorer = new EFSExplorer(cliCommandArguments.DEVICETYPE);
                                        bool status = false;
                                        Logger.ConsoleLog("Performing Efs transaction on the device - " + qutsDevice.Description);
                                        Talvavan.PCATApp.DeviceConfig.EFSFileSystem fileSystem;
                                        // Unlike the xQCN branch, FS is mapped for every EFS
                                        // command. Null or "PRI" gives MOBILE, "ALT" gives
                                        // ALTERNATE, and other values log a warning and fall back
                                        // to MOBILE.
                                        if (cliCommandArguments.FS == null) fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE; // Default
                                        else if (string.Compare(cliCommandArguments.FS.ToUpper(), "PRI") == 0) fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE;
                                        else if (string.Compare(cliCommandArguments.FS.ToUpper(), "ALT") == 0) fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.ALTERNATE;
                                        else
                                        {
                                            Logger.ConsoleLog("The Efs type - " + cliCommandArguments.FS + " unrecognized. The Default Efs type PRI selected.", LogLevel.Warn);
                                            fileSystem = Talvavan.PCATApp.DeviceConfig.EFSFileSystem.MOBILE;
                                        }
                                        // VIEW takes precedence over MODE. The listing path is
                                        // VALUE, or the root "/" when no VALUE was given. SPC is
                                        // passed exactly as parsed, null included, to both calls.
                                        if (cliCommandArguments.VIEW != null)
                                        {
                                            status = efsExplorer.GetEFSItems(qutsDevice,
                                                                             ref ResponseText,
                                                                             cliCommandArguments.SPC,
                                                                             cliCommandArguments.VALUE == null ? "/" : cliCommandArguments.VALUE, 
                                                                             fileSystem);
                                        }
                                        else if (cliCommandArguments.MODE != null)
                                        {
                                            // In ModeOperations every string argument except SPC
                                            // has null mapped to an empty string, and OVERRIDE and
                                            // the chosen file system are passed through unchanged.
                                            status = efsExplorer.ModeOperations(qutsDevice,
                                                                                ref ResponseText,
                                                                                cliCommandArguments.SPC,
                                                                                cliCommandArguments.MODE == null ? string.Empty : cliCommandArguments.MODE,
                                                                                cliCommandArguments.TYPE == null ? string.Empty : cliCommandArguments.TYPE,
                                                                                cliCommandArguments.VALUE == null ? string.Empty : cliCommandArguments.VALUE,
                                                                                cliCommandArguments.FROM == null ? string.Empty : cliCommandArguments.FROM, 
                                                                                cliCommandArguments.TO == null ? string.Empty : cliCommandArguments.TO,
                                                                                fileSystem, cliCommandArguments.OVERRIDE);
                                        }
                                        else
                                        {
                                            // With neither VIEW nor MODE given, status stays false
                                            // and this hint is logged as the response.
                                            ResponseText = "Have you missed any of these (-VIEW OR -MODE) parameters.";
                                        }
                                        Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        if (status)
                                        {
                                            IsExit = true;
                                        }
                                    }
                                }
                                else if (string.Compare(args[1], "NV Browser", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    /// NV Browser Command
                                    cliManager = new CliManagerInterface(args, CliClasses.NVBrowser);
                                    // The NV Browser argument object supplies DEVICE, DEVICETYPE,
                                    // MODE, NVITEM, SUB and VALUE.
                                    CliArguments2NVBrowser cliCommandArguments = cliManager.commandLineArguments2NVBrowser;
                                    if (cliCommandArguments != null)
                                    {
                                        devices = new Devices();
                                        QutsDevice qutsDevice = devices.GetDevice(ref ResponseText, cliCommandArguments.DEVICE);
                                        if (qutsDevice == null)
                                        {
                                            Logger.ConsoleLog(ResponseText, LogLevel.Fatal);
                                            break;
                                        }
                                        qutsDevice = devices.UpdateDeviceType(qutsDevice);
                                        var nvBrowser = new NVBrowser(cliCommandArguments.DEVICETYPE);
                                        Logger.ConsoleLog("Performing NV transaction on the device - " + qutsDevice.Description);
                                        // NVOperations gets MODE, NVITEM and SUB as parsed; only
                                        // VALUE has null mapped to an empty string. Unlike the
                                        // other plugins, no mode check happens here, so handling
                                        // of a missing or unknown MODE is left to NVOperations.
                                        bool status = nvBrowser.NVOperations(qutsDevice,
                                                                             ref ResponseText,
                                                                             cliCommandArguments.MODE,
                                                                             cliCommandArguments.NVITEM,
                                                                             cliCommandArguments.SUB,
                                                                             cliCommandArguments.VALUE == null ? string.Empty : cliCommandArguments.VALUE);
                                        Logger.ConsoleLog("Status    - " + status.ToString().ToUpper(), ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        Logger.ConsoleLog("Response  - " + ResponseText, ((status) ? LogLevel.Warn : LogLevel.Fatal));
                                        if (status)
                                        {
                                            IsExit = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached only by a plugin that passed license validation but
                                    // matches none of the names above. It is logged as a warning
                                    // and the exit code stays -1.
                                    Logger.ConsoleLog("The plugin - " + args[1] + " not supported yet.", LogLevel.Warn);
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from parsing and from every branch. The message goes to the
                // console at Critical, the full exception goes to the log, and IsExit is reset to
                // false, so even a branch that had already set success reports -1.
                Logger.ConsoleLog(ex.Message, LogLevel.Critical);
                Logger.LogException(ex);
                IsExit = false;
            }
            // Reached after every branch, break or caught exception. Cleanup, the exit code and
            // logger shutdown all happen in OnProcessExit.
            OnProcessExit();
        }

        /// <summary>
        /// The OnProcessExit function
        /// </summary>
        /// <param name="force"></param>
        private static void OnProcessExit(bool force = false)
        {
            // Exit code 0 on success, -1 otherwise. It is set before the Quts client disposal and
            // again after it, so the value is already in place while the disposal runs.
            Environment.ExitCode = (IsExit ? 0 : -1);
            // devices is non-null only if a branch created a Devices object. Setting the field to
            // null after disposal makes a second call to this method skip the disposal.
            if (devices != null)
            {
                Logger.LogInfo("The Desposing Quts client object.");
                devices.DisposeQutsClient();
                devices = null;
            }
            Environment.ExitCode = (IsExit ? 0 : -1);
            // The closing line records the process name and id. It is the last entry written
            // before the logger stops.
            Logger.LogInfo(string.Format("**************** Closing Application Name - {0} , ProcessId = {1} ****************", Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id));
            // Logger is stopped before the optional Kill below, because Kill ends the process at
            // once.
            Logger.Stop();
            // Kill runs on Linux or when forced by the unhandled-exception handler. The
            // non-short-circuit | evaluates both operands, which here has no side effect. In other
            // cases Main simply returns and the runtime uses Environment.ExitCode.
            if (Utils.IsLinuxOS | force) Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// The CurrentDomainUnhandledException function
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Writes directly to the console rather than through Logger. The exception object is
            // printed only when it is an Exception.
            Console.WriteLine("Caught Unhandled Exception");
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
                Console.WriteLine(e.ExceptionObject);
            // force is true, so the process is killed after cleanup on any OS. The exit code comes
            // from IsExit as it stands when the exception arrives.
            OnProcessExit(true);
        }
    }
}
