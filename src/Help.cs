/*
 * Builds the help text the command-line tool prints: one general screen of commands with examples,
 * and one screen per plugin. GetHelp and GetPluginHelp each fill a fresh StringBuilder with fixed
 * lines and return its text, so neither keeps state between calls. GetPluginsHelp is the entry
 * point for plugin help. It first asks a new Plugins instance whether the named plugin is
 * licensed, then matches the name, ignoring case, to an EnumPlugins value and hands that value to
 * GetPluginHelp. The text comes back through the ref string, and the bool says whether that string
 * holds help or a message instead.
 */
using System;
using System.Text;

namespace Talvavan.PCATCli
{
    /// <summary>
    /// Holds no data beyond the Plugins reference, so instances can be created freely. The field
    /// stays null until GetPluginsHelp runs.
    /// </summary>
    public class Help
    {
        /// <summary>
        /// Set to a new Plugins on every GetPluginsHelp call and read only within that call.
        /// GetPluginHelp's parameter of the same name hides this field, so inside that method the
        /// name means the enum value.
        /// </summary>
        private Plugins plugins;
        /// <summary>
        /// Nothing needs setting up here, since every method builds its output from scratch.
        /// </summary>
        public Help()
        {
        }

        /// <summary>
        /// Returns the general help screen as one string: the usage line, the command list with
        /// sub-options indented beneath their command, then a tutorial of example invocations.
        /// Every line is a literal, so each call returns identical text and does not depend on
        /// which plugins are licensed.
        /// </summary>
        public string GetHelp()
        {
            // A new builder per call keeps the method free of shared state.
            StringBuilder master = new StringBuilder();
            // AppendLine with an empty string emits only a line break, which gives a blank line
            // before the usage text.
            master.AppendLine("");
            // AppendLine adds Environment.NewLine only at the end, so the two embedded \n
            // characters break inside the same call. The output is the usage line, one blank line,
            // then "Commands:". Where NewLine is CRLF, these inner breaks are bare line feeds.
            master.AppendLine("USAGE: PCAT <COMMAND> args" + "\n" + "\n" + "Commands:");
            // Each command entry is padded with spaces so that its colon and description line up
            // with the others. Keep the same width when adding or renaming entries, or the columns
            // drift.
            master.AppendLine(
                "  -VERSION                                                              : Display PCAT version information"
                );
            master.AppendLine(
                "  -PLUGINS                                                              : Lists licensed plugins or add-ons"
                );
            master.AppendLine(
                "  -DEVICES                                                              : Lists available Talvavan devices on the machine"
                );
            // The -DEVICE placeholder lists the forms of identifier the option is documented to
            // accept. The same placeholder text recurs in the usage line of GetPluginHelp, so edit
            // the two together.
            master.AppendLine(
                "  -PROTOCOLS -DEVICE <ID/DESC/ADB SN/MSM SN>                            : Lists available protocols on the device"
                );
            // This entry describes the path served by GetPluginsHelp below, which returns one
            // GetPluginHelp block for the named plugin.
            master.AppendLine(
                "  -HELP -PLUGIN <NAME>                                                  : Lists available subcommands for plugins"
                );
            // Only RESET appears in the usage form. The description lists the other mode words the
            // option is documented to take.
            master.AppendLine(
                "  -MODE RESET -DEVICE <ID/DESC/ADB SN/MSM SN>                           : Trigger mode operations on the device, for example -MODE [RESET|CRASH|EDL]"
                );
            // Sub-options under a command are indented four spaces deeper than commands, which is
            // how the reader tells options from commands. The defaults shown are plain text:
            // nothing in this class reads or applies them.
            master.AppendLine(
                "  -MONITORMEMDUMP -DUMPDIR <DIR> -RESET <TRUE> -UNIQUETS <TRUE>         : Monitor devices for downloading memory dumps"
                );
            master.AppendLine(
                "      -DUMPDIR                                                          : Directory path to download memory dumps"
                );
            master.AppendLine(
                "      -RESET                                                            : Reset device.  Default value: true"
                );
            // -SKIP8K and -SKIP9K appear here and again in the crash collection block of
            // GetPluginHelp with the same defaults, false and true. A change to either default
            // needs both copies updated.
            master.AppendLine(
                "      -SKIP8K                                                           : Skip 8K memory dump. Default value: false"
                );
            master.AppendLine(
                "      -SKIP9K                                                           : Skip 9K memory dump. Default value: true"
                );
            master.AppendLine(
                "      -UNIQUETS                                                         : Save memory dumps with unique timestamped folder.  Default value: false"
                );
            // -FLATTEN and -DIGEST share the indented options that follow, from -BUILD to -OUT.
            // Not every option applies to both; each usage line names the ones it takes.
            master.AppendLine(
                "  -FLATTEN -BUILD <FILE> -MEMORYTYPE <VALUE> -FLAVOR <VALUE> -OUT <DIR> : Flattens meta build"
                );
            // Here -BUILD takes a directory, whereas -FLATTEN above takes a file. The tutorial
            // follows the same split: a contents.xml path for flattening and a folder for the
            // digest.
            master.AppendLine(
                "  -DIGEST  -BUILD <DIR>  -MEMORYTYPE <VALUE> -ERASE <TRUE> -SLOT <SLOTID> -OUT <DIR> : Create digest file for VIP download"
                );
            master.AppendLine(
                "      -BUILD                                                            : Meta build path"
                );
            master.AppendLine(
                "      -MEMORYTYPE                                                       : Flash memory type. for example -MEMORYTYPE [UFS|EMMC|NAND|SPINOR]"
                );
            master.AppendLine(
                "      -FLAVOR                                                           : Product flavor. for example -FLAVOR [asic|core_asic|sa8195_la|sa8195_lv]"
                );
            // -DEVICEPROG is not named in either usage line above. The tutorial shows it as an
            // extra option to -FLATTEN.
            master.AppendLine(
                "      -DEVICEPROG                                                       : Device programmer file path"
                );
            master.AppendLine(
                "      -ERASE                                                            : Erase the entire flash memory before programming. Default value: true"
                );
            master.AppendLine(
                "      -SLOT                                                             : Memory slot information for digest build. Default value: 0, for example -SLOT [0|1]"
                );
            master.AppendLine(
                "      -OUT                                                              : Outpit Directory path"
                );

            // Separator lines frame the tutorial heading. The same three-line pattern opens each
            // plugin tutorial in GetPluginHelp.
            master.AppendLine("---------------------------------------------");
            master.AppendLine("  Help tutorial");
            master.AppendLine("---------------------------------------------");
            // Each tutorial entry is a description line, a command line indented by two spaces,
            // and a blank line.
            master.AppendLine("Show PCAT cli options");
            master.AppendLine("  PCAT -HELP");
            master.AppendLine("");
            master.AppendLine("Show PCAT cli options");
            master.AppendLine("  PCAT -PLUGINS");
            master.AppendLine("");
            master.AppendLine("Show Licensed plugins or add-ons options");
            // The example passes the short code CC after -PLUGIN. GetPluginsHelp shows how a
            // plugin name is checked and matched.
            master.AppendLine("  PCAT -HELP -PLUGIN CC");
            master.AppendLine("");
            master.AppendLine("Available protocols on the device");
            master.AppendLine("  PCAT -PROTOCOLS  -DEVICE 8c937456");
            master.AppendLine("");
            master.AppendLine("Reset the device");
            master.AppendLine("  PCAT -MODE RESET -DEVICE 8c937456");
            master.AppendLine("");
            master.AppendLine("Performs monitor memory dump");
            master.AppendLine("  PCAT -MONITORMEMDUMP");
            master.AppendLine("");
            master.AppendLine("Performs monitor memory dump with custom directory path");
            // Backslashes and quotes are escaped in the C# literal. The printed line therefore
            // reads -DUMPDIR "C:\TEMP", with single backslashes and visible quotes, as a user
            // would type it.
            master.AppendLine("  PCAT -MONITORMEMDUMP -DUMPDIR \"C:\\TEMP\" -RESET TRUE");
            master.AppendLine("");
            master.AppendLine(
                "Performs monitor memory dump with custom directory path & unique timestamped folder");
            // This example sets all five options listed under -MONITORMEMDUMP, so it shows the
            // full form of that command.
            master.AppendLine(
                "  PCAT -MONITORMEMDUMP -DUMPDIR \"C:\\TEMP\" -RESET TRUE -SKIP8K FALSE -SKIP9K TRUE -UNIQUETS TRUE"
                );
            master.AppendLine("");
            master.AppendLine("Performs flatten meta build");
            // The -BUILD value is a contents.xml file, matching the <FILE> placeholder in the
            // -FLATTEN usage line.
            master.AppendLine("  PCAT -FLATTEN -BUILD \"C:\\TEMP\\contents.xml\" -MEMORYTYPE UFS -FLAVOR asic -OUT \"C:\\TEMP\"");
            master.AppendLine("");
            master.AppendLine("Performs flatten meta build with device programmer");
            master.AppendLine("  PCAT -FLATTEN -BUILD \"C:\\TEMP\\contents.xml\" -MEMORYTYPE UFS -FLAVOR asic -OUT \"C:\\TEMP\" -DEVICEPROG \"C:\\TEMP\\prog_emmc_firehose_8996_ddr.elf\" ");
            master.AppendLine("");
            master.AppendLine("Create digest file for VIP download with slot 0");
            // The -BUILD value is a folder, matching <DIR> in the -DIGEST usage line. -SLOT 0
            // matches the default listed for -SLOT.
            master.AppendLine("  PCAT -DIGEST -BUILD \"C:\\TEMP\\FLATBUILD\" -MEMORYTYPE UFS -ERASE TRUE -RESET TRUE -SLOT 0 -OUT \"C:\\TEMP\"");
            master.AppendLine("");
            
            // ToString copies the accumulated text once, and the builder goes out of scope with
            // the method.
            return master.ToString();
        }

        /// <summary>
        /// Builds the help for one plugin: a shared usage header, then a switch on the enum that
        /// appends that plugin's option list and tutorial. A value with no matching case reaches
        /// default, which yields only the header and the "Commands:" heading. The parameter named
        /// plugins hides the class field, so every use inside this method refers to the enum value,
        /// not the Plugins instance.
        /// </summary>
        public string GetPluginHelp(EnumPlugins plugins)
        {
            StringBuilder master = new StringBuilder();
            master.AppendLine("");
            // The usage line is the same for every plugin, so it is written once before the switch
            // rather than in each case.
            master.AppendLine(
                "USAGE: PCAT -PLUGIN <ID/NAME> -DEVICE <ID/DESC/ADB SN/MSM SN> -DEVICETYPE <MDM/MSM> <COMMAND> args"
                );

            // This note is printed for every plugin, even though no option block below mentions
            // -DEVICETYPE.
            master.AppendLine("NOTE: The DEVICETYPE is an optional and a used for fusion target.");
            // The leading empty string adds nothing. The NOTE line already ended with a line
            // break, so the two \n characters leave two blank lines before "Commands:".
            master.AppendLine("" + "\n" + "\n" + "Commands:");

            // Each case appends its option lines, with [Required] or [Optional] markers in a fixed
            // column, then a separator-framed tutorial, and ends with break. C# does not let one
            // case fall into the next, so each block stands alone.
            switch (plugins)
            {
                // These options repeat the sub-options of -MONITORMEMDUMP in GetHelp with the same
                // defaults. Only the -RESET wording changes, to refer to crash collection.
                case EnumPlugins.CRASH_COLLECTION:
                    master.AppendLine(
                        "  -DUMPDIR              [Optional]          :Directory path for the crash logs/RAM Dumps.");
                    master.AppendLine(
                        "  -RESET                [Optional]          :Reset device after crash collection. Default value: true");
                    master.AppendLine(
                        "  -SKIP8K               [Optional]          :Skip 8K memory dump. Default value: false");
                    master.AppendLine(
                        "  -SKIP9K               [Optional]          :Skip 9K memory dump. Default value: true");
                    master.AppendLine(
                        "  -UNIQUETS             [Optional]          :Save memory dumps with unique timestamped folder. Default value: false");

                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("  Crash Collection help tutorial");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("Collect memory dump from the device");
                    // The tutorial names the plugin by a short code after -PLUGIN, while
                    // GetPluginsHelp compares only against full names. That comparison happens
                    // after ValidatePluginLicensed has had the chance to rewrite the name, which
                    // it receives by ref.
                    master.AppendLine("PCAT -PLUGIN CC -DEVICE 8c937456 -DUMPDIR \"C:\\TEMP\" -RESET TRUE");
                    master.AppendLine("");
                    master.AppendLine("Collect memory dump from the device with unique timestamped folder");
                    master.AppendLine(
                        "PCAT -PLUGIN CC -DEVICE 8c937456 -DUMPDIR \"C:\\TEMP\" -RESET TRUE -SKIP8K FALSE -SKIP9K TRUE -UNIQUETS TRUE");
                    master.AppendLine("");
                    break;

                // This is the longest block. Several options have multi-line descriptions, and
                // their continuation lines are padded so the colon stays under the colon of the
                // option line above.
                case EnumPlugins.SOFTWARE_DOWNLOAD:

                    master.AppendLine(
                        "  -BUILD                [Optional]          : Flat build, meta build & flashless build path"
                    );
                    // Continuation lines carry no option name. Here they list the three build
                    // forms -BUILD is documented to take, each shown by its path: a contents.xml
                    // file, a folder, or a Flashless_config.xml file.
                    master.AppendLine(
                        "                                            :e.g.");
                    master.AppendLine(
                        "                                            :     METABUILD       => -BUILD \"...contents.xml\"");
                    master.AppendLine(
                        "                                            :     FLATBUILD       => -BUILD \"C:\\TEMP\"");
                    master.AppendLine(
                        "                                            :     FLASHLESSBUILD  => -BUILD \"...Flashless_config.xml\""
                    );
                    master.AppendLine(
                        "  -MEMORYTYPE           [Optional]          : Flash memory type, for example -MEMORYTYPE [UFS|EMMC|NAND|SPINOR], applicable only for meta build and flat build"
                    );
                    // -RESET is documented separately in each plugin, with different defaults:
                    // true here and in crash collection, false in the xQCN block.
                    master.AppendLine(
                        "  -RESET                [Optional]          : Reset device after firmware download.  Default value: true"
                    );
                    master.AppendLine(
                        "  -DEVICEPROG           [Optional]          : Device programmer file path");
                    master.AppendLine(
                        "  -SKIPSAHARA           [Optional]          : Skip transferring device programmer using Sahara. Default value: false");
                    master.AppendLine(
                        "  -ERASE                [Optional]          : Erase the entire flash memory before programming. Default value: true"
                    );
                    master.AppendLine(
                        "  -FLAVOR               [Optional]          : Product flavor. for example -FLAVOR [asic|core_asic|sa8195_la|sa8195_lv]");
                    
                    master.AppendLine(
                        "  -READIMAGES           [Optional]          : Read firmware images from the device. Default value: false");
                    master.AppendLine(
                        "  -READIMAGEPATH        [Optional]          : Path to read firmware images from the device");
                    master.AppendLine(
                        "  -REMOTEEFSPATH        [Optional]          : Path to download remote efs sync files from the device");
                    // -VALDMODE takes a number. The three lines below give the meaning of 0, 1 and
                    // 2, and 0 is the default.
                    master.AppendLine(
                        "  -VALDMODE             [Optional]          : Validate firmware images during the download. Default value: 0");
                    master.AppendLine(
                        "                                            : e.g.");
                    master.AppendLine(
                        "                                            :     NO_VALIDATION                   => -VALDMODE 0");
                    master.AppendLine(
                        "                                            :     SHA256_DISK_IMAGE_VALIDATION    => -VALDMODE 1");
                    master.AppendLine(
                        "                                            :     SHA256_BUILD_DIGEST_VALIDATION  => -VALDMODE 2");
                    master.AppendLine(
                        "  -CHAINEDDIGEST        [Optional]          : Chained digest file for VIP download. for example -CHAINEDDIGEST [\"C:\\TEMP\\ChainedTableOfDigests.bin\"]");
                    master.AppendLine(
                        "  -SIGNEDDIGEST         [Optional]          : Signed digest file for VIP download. for example -SIGNEDDIGEST [\"C:\\TEMP\\DigestsToSign.bin.mbn\"]");
                    // -UFSPROV switches provisioning on and -UFSPROVXML names its XML. The
                    // provisioning example in the tutorial sets both.
                    master.AppendLine(
                        "  -UFSPROV              [Optional]          : UFS Provision support.  Default value: false");
                    master.AppendLine(
                        "  -UFSPROVXML           [Optional]          : UFS Provision XML file"
                    );
                    master.AppendLine(
                        "  -SENDXML              [Optional]          : Send Firehose XML to the device");
                    // Several XML files are passed as one quoted value with paths separated by
                    // semicolons. The same form is used for -PATCHPROG.
                    master.AppendLine(
                        "  -RAWPROG              [Optional]          : Raw program XML files for firmware download. for example -RAWPROG [\"C:\\TEMP\\rawprogram1.xml;C:\\TEMP\\rawprogram2.xml\"]");
                    master.AppendLine(
                        "  -PATCHPROG            [Optional]          : Patch program XML files for firmware download. for example -PATCHPROG [\"C:\\TEMP\\patch0.xml;C:\\TEMP\\patch1.xml\"]");
                    master.AppendLine(
                        "  -SLOT                 [Optional]          : Memory slot information for firmware download. Default value: 0, for example -SLOT [0|1]");

                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("  Software Download help tutorial");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("Download meta build on the device");
                    // The SD examples start from a plain meta build download. Each later example
                    // adds one feature: a second slot, a flat build, flashless, provisioning,
                    // image read-back, custom XML lists, digest download, and a direct XML send.
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\contents.xml\" -MEMORYTYPE UFS -FLAVOR asic");
                    master.AppendLine("");
                    master.AppendLine("Download meta build on the device memory slot 1");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\contents.xml\" -MEMORYTYPE UFS -FLAVOR asic -SLOT 1");
                    master.AppendLine("");
                    master.AppendLine("Download flat build on the device");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\UFS\" -MEMORYTYPE UFS -FLAVOR asic");
                    master.AppendLine("");
                    master.AppendLine("Download flashless build on the device");
                    master.AppendLine("  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\Flashless_config.xml\" -REMOTEEFSPATH \"C:\\TEMP\\REMOTEPATH\"");
                    master.AppendLine("");
                    master.AppendLine("Perform UFS provision on the device");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\UFS\" -MEMORYTYPE UFS -FLAVOR asic -UFSPROV TRUE -UFSPROVXML \"C:\\TEMP\\provision.xml\"");
                    master.AppendLine("");
                    master.AppendLine("Read partition images from the device");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\UFS\" -MEMORYTYPE UFS  -FLAVOR asic -READIMAGES TRUE -READIMAGEPATH \"C:\\TEMP\\READIMAGEPATH\"");
                    master.AppendLine("");
                    master.AppendLine("Provide custom raw or patch xmls for download");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\UFS\" -MEMORYTYPE UFS  -FLAVOR asic -RAWPROG \"C:\\TEMP\\rawprogram0.xml;C:\\TEMP\\rawprogram1.xml\" -PATCHPROG \"C:\\TEMP\\patch0.xml;C:\\TEMP\\patch1.xml\"");
                    master.AppendLine("");
                    master.AppendLine("Perform VIP download on the device");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE 8c937456 -BUILD \"C:\\TEMP\\UFS\" -MEMORYTYPE UFS -FLAVOR asic -CHAINEDDIGEST \"C:\\TEMP\\ChainedTableOfDigests.bin\" -SIGNEDDIGEST \"C:\\TEMP\\DigestsToSign.bin.mbn\"");
                    master.AppendLine("");
                    master.AppendLine("Dump device PBL information");
                    master.AppendLine(
                        "  PCAT -PLUGIN SD -DEVICE f0700465 -DEVICEPROG=\"C:\\prog_firehose_ddr.elf\" -SENDXML \"C:\\Peek_PBL.xml\" -MEMORYTYPE UFS -READIMAGEPATH \"C:\\Temp\""
                    );
                    master.AppendLine("");
                    break;

                // Options for listing MBN items and running transactions on them. The continuation
                // lines explain the four -MODE values, and -SUB and -ID pick the subscription and
                // the item each transaction acts on.
                case EnumPlugins.MBN_DOWNLOAD:
                    master.AppendLine(
                        "  -TYPEFILTER           [Optional]          :Filter MBNs using by MBN Type. for example -TYPEFILTER [HARDWARE|SOFTWARE]");
                    master.AppendLine(
                        "  -DATAFILTER           [Optional]          :Filter MBNs using by MBN description. for example -DATAFILTER [\"hw_default\"] ");
                    master.AppendLine(
                        "  -VIEW                 [Optional]          :View format for MBNs. for example -VIEW [TABLE|LIST]");
                    master.AppendLine(
                        "  -MODE                 [Optional]          :Perform transactions on the subscription id of the MBNs, Like Activate, DeActivate, Select & Validate"
                    );
                    master.AppendLine(
                        "                                            :e.g.");
                    master.AppendLine(
                        "                                            :-MODE ACT   => Activates a MBN that was selected for a specified subscription.");
                    master.AppendLine(
                        "                                            :-MODE DEACT => Deactivates an active MBN being used for a specified subscription.");
                    master.AppendLine(
                        "                                            :-MODE SEL   => Selects the next MBN to be used.");
                    master.AppendLine(
                        "                                            :-MODE VAL   => Validates a MBN for a specified subscription.");
                    master.AppendLine(
                        "  -SUB                  [Optional]          :Provide subscription id to perform transactions. Default value: 0");
                    master.AppendLine(
                        "  -ID                   [Optional]          :Provide MBN Id/Desc to perform transactions on MBN.");
                    master.AppendLine(
                        "  -LOAD                 [Optional]          :The (.mbn) file path to load MBN on the device. for example -LOAD [\"C:\\mcfg_sw.mbn\"]"
                    );
                    master.AppendLine(
                        "                                            :Note");
                    // The note is printed as written. This class does not check the file name it
                    // describes.
                    master.AppendLine(
                        "                                            :1. FILEPATH MUST INCLUDE \"sw\" or \"hw\" IN THE NAME.");
                    master.AppendLine(
                        "  -REMOVE               [Optional]          :Remove MBN from the device. for example -REMOVE [\"Id\"]");

                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("  Mbn Download help tutorial");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("Read MBN items display as table view from the device");
                    master.AppendLine("  PCAT -PLUGIN MD -DEVICE 8c937456 -VIEW   TABLE");
                    master.AppendLine("");
                    master.AppendLine("Select MBN item using MBN id to the device");
                    // The MD examples identify an item with -ID either by a long id or by a quoted
                    // description, matching the Id/Desc wording of the -ID option line.
                    master.AppendLine(
                        "  PCAT -PLUGIN MD -DEVICE 8c937456 -MODE   SEL   -SUB 0 -ID 1502B01409873D917375EF7EF7BCCC895A74B32E"
                        );
                    master.AppendLine("");
                    master.AppendLine("Select MBN item using MBN description to the device");
                    master.AppendLine("  PCAT -PLUGIN MD -DEVICE 8c937456 -MODE   SEL   -SUB 0 -ID \"Row_Commercial\"");
                    master.AppendLine("");
                    master.AppendLine("Activate MBN item using MBN id to the device");
                    master.AppendLine(
                        "  PCAT -PLUGIN MD -DEVICE 8c937456 -MODE   ACT   -SUB 0 -ID 1502B01409873D917375EF7EF7BCCC895A74B32E"
                        );
                    master.AppendLine("");
                    master.AppendLine("Deactivate MBN item using MBN id to the device");
                    master.AppendLine(
                        "  PCAT -PLUGIN MD -DEVICE 8c937456 -MODE   DEACT -SUB 0 -ID 1502B01409873D917375EF7EF7BCCC895A74B32E"
                        );
                    master.AppendLine("");
                    master.AppendLine("Load MBN item to the device");
                    master.AppendLine("  PCAT -PLUGIN MD -DEVICE 8c937456 -LOAD   \"C:\\TEMP\\mcfg_sw.mbn\"");
                    master.AppendLine("");
                    master.AppendLine("Remove MBN item using MBN id from the device");
                    master.AppendLine("  PCAT -PLUGIN MD -DEVICE 8c937456 -REMOVE 1502B01409873D917375EF7EF7BCCC895A74B32E"
                        );
                    master.AppendLine("");
                    break;

                // -MODE and -FILEPATH are marked [Required]; the remaining options carry the
                // defaults printed beside them.
                case EnumPlugins.DEVICE_CONFIGURATION:
                    master.AppendLine(
                        "  -MODE                 [Required]          :Contains operation mode for XQCN/CEFS. for example -MODE [BACKUP|RESTORE]");
                    master.AppendLine(
                        "  -FILEPATH             [Required]          :Contains file path for XQCN/CEFS operation type.");
                    master.AppendLine(
                        "  -TYPE                 [Optional]          :Contains types to perform operations. Default value: XQCN, for example -TYPE [XQCN|CEFS]");
                    master.AppendLine(
                        "  -SPC                  [Optional]          :Six digit SPC for security access to the device. Default value: 000000");
                    // -TIMEOUT is in milliseconds, so its printed default of 120000 is two
                    // minutes.
                    master.AppendLine(
                        "  -TIMEOUT              [Optional]          :Time in milliseconds to wait for the device to reset if -RESET is true Default value: 120000");
                    master.AppendLine(
                        "  -FILTER               [Optional]          :Optional filter for which items to restore. This parameter is empty if it is not needed. Default value: DEFAULT"
                    );
                    master.AppendLine(
                        "                                            :e.g.");
                    master.AppendLine(
                        "                                            :-FILTER DEFAULT");
                    master.AppendLine(
                        "                                            :-FILTER RF");
                    master.AppendLine(
                        "  -ESNMISMATCH          [Optional]          :Indicates that the operation can proceed if the device ESN does not match the ESN of the XQCN file. Default value: false"
                    );
                    master.AppendLine(
                        "  -RESET                [Optional]          :Whether to reset the device to normal operating mode after restoring. Default value: false"
                        );
                    master.AppendLine(
                        "  -MULXQCNS             [Optional]          :Allow only to restore multiple xQCN files. Default value: false"
                        );
                    master.AppendLine(
                        "                                            :-FILEPATH contains multiple file path with comma-separated. See examples for more info"
                    );
                    // -FS is listed again in the EFS_EXPLORER block with the same PRI|ALT choice
                    // and PRI default, but there it is marked [Required].
                    master.AppendLine(
                        "  -FS                   [Optional]          :Contains File system type. Default value: PRI. -FS [PRI|ALT]"
                    );

                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("  xQCN operations help tutorial");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("Backup .xqcn contents as file from the device");
                    master.AppendLine(
                        "PCAT -PLUGIN DC -DEVICE 8c937456 -MODE BACKUP  -SPC 000000 -TIMEOUT 120000 -FILEPATH \"C:\\TEMP\\test.xqcn\"");
                    master.AppendLine("");
                    master.AppendLine("Restore .xqcn file to the device");
                    master.AppendLine(
                        "PCAT -PLUGIN DC -DEVICE 8c937456 -MODE RESTORE -SPC 000000 -TIMEOUT 120000 -ESNMISMATCH TRUE  -RESET TRUE -FILEPATH \"C:\\TEMP\\test.xqcn\"");
                    master.AppendLine("");
                    master.AppendLine("Restore mutiple .xqcn files to the device");
                    master.AppendLine(
                        "PCAT -PLUGIN DC -DEVICE 8c937456 -MODE RESTORE -SPC 000000 -TIMEOUT 120000 -ESNMISMATCH TRUE  -RESET TRUE -FILEPATH \"C:\\TEMP\\test.xqcn;C:\\TEMP\\test2.xqcn\" -MULXQCNS TRUE"
                        );
                    master.AppendLine("");
                    // The last example switches -TYPE from its XQCN default to CEFS, names a .mbn
                    // path, and adds -FS PRI.
                    master.AppendLine("Backup .mbn contents from the device");
                    master.AppendLine(
                        "PCAT -PLUGIN DC -DEVICE 8c937456 -MODE BACKUP  -TYPE CEFS  -FILEPATH \"C:\\TEMP\\test.mbn\" -FS PRI");
                    master.AppendLine("");
                    break;

                // Lines in this block are mostly single AppendLine calls on one source line rather
                // than wrapped calls. Both forms produce the same output.
                case EnumPlugins.EFS_EXPLORER:
                    master.AppendLine(
                        "  -FS                   [Required]          :Contains File system type. Default value: PRI, for example -FS [PRI|ALT]");
                    master.AppendLine(
                        "  -VIEW                 [Optional]          :View format for file system contents. for example -VIEW [TABLE]");
                    master.AppendLine(
                        "  -MODE                 [Optional]          :Contains EFS operation type. for example -MODE [CREATE|DELETE|COPY]");
                    master.AppendLine("  -TYPE                 [Optional]          :Contains type to perform operations. for example -TYPE [FILE|DIR|LINK]");
                    master.AppendLine("                                            :Note");
                    // LINK appears among the -TYPE values, and this note marks it as not
                    // supported.
                    master.AppendLine("                                            :-TYPE LINK  => Not Supported.");
                    master.AppendLine("  -VALUE                [Optional]          :Contains value of TYPE for perform operations.");
                    master.AppendLine("  -FROM                 [Optional]          :Contains value to perform COPY/CREATE file operation.");
                    master.AppendLine("  -TO                   [Optional]          :Contains value to perform COPY/CREATE file operation.");
                    master.AppendLine("  -OVERRIDE             [Optional]          :Contains value to perform force copy files & delete folder. Default value: false");
                    master.AppendLine("  -SPC                  [Optional]          :Six digit SPC for security access to the device. Default value: 000000");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("  Efs Explorer help tutorial");
                    master.AppendLine("---------------------------------------------");
                    // The examples cover reading, then creating and deleting directories and
                    // files, then copying in both directions. The direction is given only by which
                    // of -FROM and -TO holds the host path.
                    master.AppendLine("Read Efs items display as table view from the device");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -VIEW TABLE  -VALUE /");
                    master.AppendLine("");
                    master.AppendLine("Create Efs directory to the device");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE CREATE -TYPE DIR  -VALUE /test");
                    master.AppendLine("");
                    master.AppendLine("Delete Efs directory to the device");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE DELETE -TYPE DIR  -VALUE /test");
                    master.AppendLine("");
                    master.AppendLine("Create Efs file from host machine to the device");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE CREATE -TYPE FILE -FROM  C:\\TEMP\\test.txt -TO /test.txt");
                    master.AppendLine("");
                    master.AppendLine("Delete Efs file to the device");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE DELETE -TYPE FILE -VALUE /test.txt");
                    master.AppendLine("");
                    master.AppendLine("Copy Efs file from host machine to the device");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE COPY   -TYPE FILE -FROM  C:\\TEMP\\test.txt -TO /test.txt");
                    master.AppendLine("");
                    master.AppendLine("Copy Efs file from the device to host machine");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE COPY   -TYPE FILE -FROM  /test.txt -TO C:\\TEMP\\test.txt");
                    master.AppendLine("");
                    master.AppendLine("Copy Efs file with overide option from the device to host machine");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE COPY   -TYPE FILE -FROM  /test.txt -TO C:\\TEMP\\test.txt -OVERRIDE TRUE");
                    master.AppendLine("");
                    master.AppendLine("Delete Efs file with overide option from the device to host machine");
                    master.AppendLine("  PCAT -PLUGIN EE -DEVICE 8c937456 -FS PRI -MODE DELETE   -TYPE DIR  -VALUE /test -OVERRIDE TRUE");
                    master.AppendLine("");
                    break;

                // -MODE and -NVITEM are required. -NVITEM takes an id or a name, and the tutorial
                // shows one of each.
                case EnumPlugins.NV_BROWSER:
                    master.AppendLine("  -MODE                 [Required]          :Contains NV operation type.");
                    master.AppendLine("                                            :e.g.");
                    master.AppendLine(
                        "                                            :-MODE READ  => Reading NV item.");
                    master.AppendLine(
                        "                                            :-MODE WRITE => Writing NV item.");
                    master.AppendLine("  -NVITEM               [Required]          :Contains NV Item id or Name.");
                    master.AppendLine("  -SUB                  [Optional]          :Provide subscription id to perform NV transactions. Default value: 0");
                    master.AppendLine(
                        "  -VALUE                [Optional]          :Contains NV Item values list.");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("  Nv Browser help tutorial");
                    master.AppendLine("---------------------------------------------");
                    master.AppendLine("Read Nv item using Nv item number from the device");
                    master.AppendLine("  PCAT -PLUGIN NB -DEVICE 8c937456 -MODE READ  -NVITEM 0");
                    master.AppendLine("");
                    master.AppendLine("Read Nv item using Nv item name from the device");
                    master.AppendLine("  PCAT -PLUGIN NB -DEVICE 8c937456 -MODE READ  -NVITEM esn");
                    master.AppendLine("");
                    master.AppendLine("Write Nv item using Nv item number to the device");
                    master.AppendLine("  PCAT -PLUGIN NB -DEVICE 8c937456 -MODE WRITE -NVITEM 0  -VALUE 1");
                    master.AppendLine("");
                    master.AppendLine("Write Nv item using Nv item number with subcription to the device");
                    // A value containing a comma is wrapped in quotes so it stays one argument on
                    // the command line.
                    master.AppendLine("  PCAT -PLUGIN NB -DEVICE 8c937456 -MODE WRITE -NVITEM 10 -VALUE \"0,GWL\" -SUB 1");
                    master.AppendLine("");
                    break;

                // This case prints only "Not Implemented." beneath the header. GetPluginsHelp has
                // no name that selects it, so it is reached only by a caller passing this enum
                // value directly.
                case EnumPlugins.SERVICE_PROGRAMMING:
                    master.AppendLine("Not Implemented.");
                    break;

                // Any other enum value leaves only the usage header and the "Commands:" heading in
                // the output.
                default:
                    break;
            }

            return master.ToString();
        }

        /// <summary>
        /// Fills outString with help for a plugin given by name and reports success. A new Plugins
        /// is created on each call, and the name must first pass ValidatePluginLicensed. On failure
        /// the method returns false without writing outString itself, so the caller sees whatever
        /// the validator stored there. Because pluginName is passed by ref, the comparisons below
        /// run on the value the validator leaves in it, which need not be the caller's original
        /// text.
        /// </summary>
        public bool GetPluginsHelp(ref string outString, string pluginName)
        {
            plugins = new Plugins();
            if (!plugins.ValidatePluginLicensed(ref outString, ref pluginName))
            {
                return false;
            }

            // string.Compare with OrdinalIgnoreCase returns 0 when the strings differ only in
            // letter case, so "crash collection" or "CRASH COLLECTION" selects this branch;
            // different spacing or spelling does not. Branches are tried in order, and the first
            // match wins.
            if (string.Compare(@"Crash Collection", pluginName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                outString = this.GetPluginHelp(EnumPlugins.CRASH_COLLECTION);
            }
            else if (string.Compare(@"Software Download", pluginName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                outString = this.GetPluginHelp(EnumPlugins.SOFTWARE_DOWNLOAD);
            }
            else if (string.Compare(@"MBN Download", pluginName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                outString = this.GetPluginHelp(EnumPlugins.MBN_DOWNLOAD);
            }
            else if (string.Compare(@"xQCN Operations", pluginName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The name "xQCN Operations" maps to DEVICE_CONFIGURATION, whose tutorial is
                // headed xQCN operations. The name and the enum member differ, so search for both
                // when renaming.
                outString = this.GetPluginHelp(EnumPlugins.DEVICE_CONFIGURATION);
            }
            else if (string.Compare(@"EFS Explorer", pluginName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                outString = this.GetPluginHelp(EnumPlugins.EFS_EXPLORER);
            }
            else if (string.Compare(@"NV Browser", pluginName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                outString = this.GetPluginHelp(EnumPlugins.NV_BROWSER);
            }
            else
            {
                // A name that passed the license check but matches none of the six names above
                // gets a message naming it and false. A null name would concatenate as an empty
                // string here.
                outString = "The " + pluginName + " is not supported yet.\n";
                return false;
            }

            // True means outString now holds the GetPluginHelp text for the matched plugin.
            return true;
        }
    }
}
