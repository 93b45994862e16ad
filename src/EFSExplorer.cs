/*
 * Lists, creates, deletes and copies items in a device's EFS file system from a command line and
 * reports each outcome as a bool plus a message in a ref errorString. The public ModeOperations
 * and GetEFSItems methods run the same setup chain: check the device, wait for its protocol with
 * IsProtocolReady, start the shared DevConfigService through InitService, wait for EFS, validate
 * the Spc and check the chosen file system. After that chain, ModeOperations hands off to the
 * private Create, Delete or Copy handler, while GetEFSItems fills and prints a DataTable through
 * PopulateEFSItems. Both public methods release the service in a finally block, so each call
 * starts and ends one service session on the singleton.
 */
using Common;
using Talvavan.Logging;
using Talvavan.PCATApp.DeviceConfig;
using Talvavan.PCATApp.DeviceManagerInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Talvavan.PCATCli
{
      /// <summary>
      /// This class is used to create/delete directory, copy/create file in EFS file system.
      /// </summary>
    public class EFSExplorer
    {
        /// <summary>
        /// Optional device type given to the constructor. It is passed by ref to
        /// GetProtocolFromDeviceType, so that call can overwrite it, and the changed value is what
        /// later calls and log lines on this instance see.
        /// </summary>
        private String DeviceType;
        /// <summary>
        /// Singleton that does every device-side step here: service start and stop, EFS state, Spc
        /// check, path tests and file operations. Its ErrorCode and ErrorString are read right
        /// after a failed call to build messages.
        /// </summary>
        private DevConfigService devConfigService;
        private DeviceManagerInterface deviceManagerInterface;
        private CliConsole cliConsole;
        /// <summary>
        /// One table is kept for the life of the instance and rebuilt on each GetEFSItems call, so
        /// column names and row cells must stay in the order that AddColumns and PopulateEFSItems
        /// agree on.
        /// </summary>
        private DataTable dataTable = null;
        private DataTablePrinter dataTablePrinter = null;
        /// <summary>
        /// Shared by both public methods as the message when IsProtocolReady returns false.
        /// </summary>
        private const string diagNotReady = "We do not proceed the transcation because of DIAG is not ready.";

        /// <summary>
        /// This constructor is use to initialize instances of classes.
        /// </summary>
        public EFSExplorer(String sDeviceType = null)
        {
            this.DeviceType = sDeviceType;
            // The console colours are set to whatever the process console uses at construction
            // time, so output keeps the current colours.
            this.cliConsole = CliConsole.Instance;
            this.cliConsole.SetColor(System.Console.BackgroundColor, System.Console.ForegroundColor);
            this.devConfigService = DevConfigService.Instance;
            this.deviceManagerInterface = DeviceManagerInterface.Instance;
            this.dataTable = new DataTable();
        }

        /// <summary>
        /// Turns a host-style path into an EFS path: every backslash becomes a forward slash, then
        /// each non-overlapping pair of slashes collapses to one. For example "\a\\b" becomes
        /// "/a//b" and then "/a/b". ModeOperations, GetEFSItems and PopulateEFSItems run paths
        /// through it before using them.
        /// </summary>
        private String ModifyTreePath(String dirPath)
        {
            String modifiedPath = dirPath;
            modifiedPath = modifiedPath.Replace("\\", "/");
            modifiedPath = modifiedPath.Replace("//", "/");
            return modifiedPath;
        }

        /// <summary>
        /// Adds the eight columns in the same order as the eight cells PopulateEFSItems writes for
        /// each row. Calling it twice on one table without a Reset in between makes
        /// DataColumnCollection reject the repeated names.
        /// </summary>
        public void AddColumns()
        {
            // Create new DataColumn with ColumnName
            DataColumn efsName = new DataColumn("NAME");
            DataColumn efsSize = new DataColumn("SIZE (IN BYTES)");
            DataColumn efsType = new DataColumn("TYPE");
            DataColumn efsAttributes = new DataColumn("ATTRIBUTES");
            DataColumn efsMode = new DataColumn("MODE");
            DataColumn efsLinks = new DataColumn("LINKS");
            DataColumn efsCreated = new DataColumn("CREATED TIME");
            DataColumn efsModified = new DataColumn("MODIFIED TIME");  
            
            // Add the column to DataTable.Columns
            this.dataTable.Columns.AddRange(new DataColumn[] { efsName , efsSize , efsType , efsAttributes, efsMode, efsLinks , efsCreated , efsModified });
        }

        /// <summary>
        /// Picks one protocol of the device and waits until it reports PSTATE_READY. It returns the
        /// wait result for the first protocol that matches, or false when none matches.
        /// </summary>
        public bool IsProtocolReady(QutsDevice deviceInfo)
        {
            long iProtocolFromDeviceType = 0;

            if (deviceInfo.IsFusion)
            {
                if (String.IsNullOrEmpty(DeviceType))
                {
                    // For a fusion device the protocol handle is looked up from DeviceType. A
                    // handle of 0 means no specific protocol was chosen, and the loop then falls
                    // back to the first DIAG protocol.
                    iProtocolFromDeviceType = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                }
                else
                {
                    iProtocolFromDeviceType = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                }
            }

            // ToList iterates over a copy of the protocol collection. When the device is not
            // fusion, iProtocolFromDeviceType stays 0, so only the DIAG rule below applies.
            foreach (var prot in deviceInfo.Protocols.ToList())
            {
                if (iProtocolFromDeviceType == 0)
                {
                    if (prot.ProtocolType == ProtocolType.DIAG)
                    {
                        return Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE, "", prot.DeviceHandle, prot.ProtocolHandle, ProtocolState.PSTATE_READY);
                    }
                }
                else
                {
                    // With a nonzero handle only the protocol whose ProtocolHandle equals it is
                    // waited on. A DIAG protocol with another handle is ignored in this case.
                    if (iProtocolFromDeviceType == prot.ProtocolHandle)
                    {
                        return Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE, "", prot.DeviceHandle, prot.ProtocolHandle, ProtocolState.PSTATE_READY);
                    }
                }
            }

            // Reached when the list is empty of a DIAG protocol in the 0 case, or has no protocol
            // with the looked-up handle.
            return false;
        }

        /// <summary>
        /// Starts the device config service for this device. A fusion device starts on the protocol
        /// handle found from DeviceType, and any other device uses the plain InitializeService
        /// call. The result decides whether the public methods go on or report an initialization
        /// failure.
        /// </summary>
        private bool InitService(QutsDevice deviceInfo)
        {
            bool bIsInitService = false;

            if (deviceInfo.IsFusion)
            {
                long iProtocolFromDeviceType = 0;

                if (String.IsNullOrEmpty(DeviceType))
                {
                    iProtocolFromDeviceType = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                    // The Warn line is logged when no device type was known before this lookup,
                    // and it prints the value the lookup wrote back into DeviceType.
                    Logger.ConsoleLog("The -DeviceType == Empty, The selecting -DeviceType = " + DeviceType + " chipset as a default device", LogLevel.Warn, null, true);
                }
                else
                {
                    iProtocolFromDeviceType = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                    Logger.ConsoleLog("The selecting -DeviceType = " + DeviceType + " chipset as a device.", LogLevel.Debug, null, true);
                }
                
                bIsInitService = this.devConfigService.InitializeServiceByProtocol(deviceInfo, iProtocolFromDeviceType);
            }
            else
            {
                bIsInitService = this.devConfigService.InitializeService(deviceInfo);
            }
            
            return bIsInitService;
        }

        /// <summary>
        /// Reads the directory listing at dirPath and turns each item into a row of eight strings
        /// for the DataTable. It returns false only when the listing call itself fails. An empty
        /// directory returns true with an empty efsItems list and an explanatory message in
        /// errorString, and GetEFSItems then passes that message back unchanged.
        /// </summary>
        private bool PopulateEFSItems(out List<List<string>> efsItems, ref string errorString, string dirPath = "/", EFSFileSystem eFSFileSystem = EFSFileSystem.HOTPLUG)
        {
            efsItems = new List<List<string>>();
            // The path is normalised here as well, so a caller can pass backslashes. The same
            // normalised form is used to build each file's full path below.
            dirPath = this.ModifyTreePath(dirPath);
            List<EFSItem> efsItemList = new List<EFSItem>();
            if (!this.devConfigService.GetDirectoryContents(ref efsItemList, dirPath, eFSFileSystem))
            {
                errorString = string.Format("Failed to get efs items. Status - {0}, Response - {1}", this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                return false;
            }
            else if (efsItemList.Count == 0)
            {
                errorString = "Return empty directories/files/links from the \"" + dirPath + "\"";
                return true;
            }
            else
            {
                efsItemList.Sort();
                efsItemList.Sort(default(EFSItem));
                foreach (EFSItem item in efsItemList)
                {
                    List<string> efsItemsList = new List<string>();
                    // Directories and links only have a name and a type to show, so their other
                    // six cells are empty strings to keep the row at eight cells.
                    if (item.efsType == EFSType.DIR)
                    {
                        efsItemsList.Add(item.name);
                        efsItemsList.Add("");
                        efsItemsList.Add("DIRECTORY");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                    }
                    else if (item.efsType == EFSType.FILE)
                    {
                        EFSFileAttribute efsFileAttribute = new EFSFileAttribute();
                        // The file path is joined with "/" and normalised again, so a dirPath of
                        // "/" gives "//name", which becomes "/name".
                        string filePath = this.ModifyTreePath(dirPath + "/" + item.name);

                        if (!this.devConfigService.GetFileAttributes(ref efsFileAttribute, filePath, eFSFileSystem))
                        {
                            Logger.LogDebug(string.Format("Failed to get attributes from the file - {0}. Status - {1}, Response - {2}", filePath, this.devConfigService.ErrorCode, this.devConfigService.ErrorString));
                            // A file whose attributes cannot be read is left out of the result and
                            // logged at debug level only. The method still returns true, so the
                            // printed row count can be lower than the number of items in the
                            // listing.
                            continue;
                        }
                        else
                        {
                            efsItemsList.Add(item.name);
                            efsItemsList.Add(efsFileAttribute.fileSize.ToString());
                            efsItemsList.Add("FILE");
                            efsItemsList.Add(efsFileAttribute.attributes);
                            efsItemsList.Add(efsFileAttribute.mode.ToString());
                            efsItemsList.Add(efsFileAttribute.numberOfLinks.ToString());
                            efsItemsList.Add(efsFileAttribute.createdTime);
                            efsItemsList.Add(efsFileAttribute.modifiedTime);
                        }
                    }
                    else if (item.efsType == EFSType.LINK)
                    {
                        efsItemsList.Add(item.name);
                        efsItemsList.Add("");
                        efsItemsList.Add("LINK");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                        efsItemsList.Add("");
                    }
                    efsItems.Add(efsItemsList);
                }
                return true;
            }
        }

        /// <summary>
        /// Copies one file in a direction it works out itself. If sFrom exists on the host the copy
        /// goes from PC to phone, otherwise it goes from phone to PC when sFrom exists on the
        /// device. The host check runs first, so a path that exists on both sides is treated as a
        /// host file. Any type other than FILE is refused with the not-supported message.
        /// </summary>
        private bool Copy(ref string errorString, string sFrom, string sTo, EFSFileSystem eFSFileSystem, EFSType eFSType, bool bOverride)
        {
            switch (eFSType)
            {
                case EFSType.FILE:
                    if (String.IsNullOrEmpty(sFrom))
                    {
                        errorString = "The From == Null or Empty.";
                        return false;
                    }
                    else if (String.IsNullOrEmpty(sTo))
                    {
                        errorString = "The To == Null or Empty.";
                        return false;
                    }
                    else
                    {
                        bool bCopyFromPCToPhone = false;

                        if (System.IO.File.Exists(sFrom))
                        {
                            bCopyFromPCToPhone = true;
                            Logger.ConsoleLog("The From - " + sFrom + " path exist on the host machine, enabled for copy file from Pc to Phone.", LogLevel.Debug, null, true);
                        }
                        else if (this.devConfigService.IsPathExists(sFrom, eFSFileSystem))
                        {
                            bCopyFromPCToPhone = false;
                            Logger.ConsoleLog("The From - " + sFrom + " path exist on the phone, enabled for copy file from Phone to Pc.", LogLevel.Debug, null, true);
                        }
                        else
                        {
                            errorString = "The From - " + sFrom + " should be valid path for the host machine or phone.";
                            return false;
                        }
                        
                        if (!bCopyFromPCToPhone)
                        {
                            // Without bOverride an existing host file at sTo stops the copy. With
                            // bOverride the check is skipped and the flag is handed on to
                            // CopyPhoneToPC.
                            if (!bOverride && System.IO.File.Exists(sTo))
                            {
                                errorString = "The To - " + sTo + " exist on the host machine.";
                                return false;
                            }

                            // The destination host path comes first in this call and the device
                            // source path second, which is the reverse of the CopyPCToPhone call
                            // below.
                            if (!this.devConfigService.CopyPhoneToPC(sTo, sFrom, eFSFileSystem, bOverride))
                            {
                                errorString = string.Format("Failed to copy file from phone to pc. Status - {0}, Response - {1}.", this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                return false;
                            }

                            errorString = "The file has been copied successfully from phone to pc on the " + eFSFileSystem.ToString() + " file system. Pc - " + sTo + ", Phone - " + sFrom;
                            return true;
                        }
                        else
                        {
                            // Without bOverride an existing device path at sTo stops the copy
                            // before anything is written.
                            if (!bOverride && this.devConfigService.IsPathExists(sTo, eFSFileSystem))
                            {
                                errorString = "The To - " + sTo + " exist on phone.";
                                return false;
                            }

                            // With bOverride the device file at sTo is deleted before writing, and
                            // a false result from DeleteFile ends the copy with its status, so
                            // nothing is written in that case.
                            if (bOverride)
                            {
                                if (!this.devConfigService.DeleteFile(sTo, eFSFileSystem))
                                {
                                    errorString = string.Format("Failed to delete file from the phone with Override = True. Status - {0}, Response - {1}.", this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                    return false;
                                }
                            }

                            if (!this.devConfigService.CopyPCToPhone(sFrom, sTo, eFSFileSystem))
                            {
                                errorString = string.Format("Failed to copy file from pc to phone. Status - {0}, Response - {1}.", this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                return false;
                            }

                            errorString = "The file has been copied successfully from pc to phone on the " + eFSFileSystem.ToString() + " file system. Pc - " + sFrom + ", Phone - " + sTo;
                            return true;
                        }
                    }
                default:
                    errorString = "The Efs type - " + eFSType.ToString() + " not supported.";
                    return false;
            }
        }

        /// <summary>
        /// Removes a directory or a file on the chosen EFS file system. The path must be non-empty
        /// and must already exist there, and any type other than DIR or FILE is refused. The
        /// message for the outcome goes into errorString.
        /// </summary>
        private bool Delete(ref string errorString, string sFileSystemPath, EFSFileSystem eFSFileSystem, EFSType eFSType, bool bOverride)
        {
            switch (eFSType)
            {
                case EFSType.DIR:
                    if (String.IsNullOrEmpty(sFileSystemPath))
                    {
                        errorString = "The directory path == Null or Empty.";
                        return false;
                    }
                    else if (!this.devConfigService.IsPathExists(sFileSystemPath, eFSFileSystem))
                    {
                        errorString = "The directory path - " + sFileSystemPath + " not exist on the file system - " + eFSFileSystem.ToString() + ".";
                        return false;
                    }
                    else
                    {
                        // bOverride chooses DeleteTree instead of DeleteDirectory. The root path
                        // "/" is refused only on the DeleteTree path, and the comparison is exact,
                        // so only the literal "/" matches.
                        if (bOverride)
                        {
                            if (String.Compare(sFileSystemPath, "/") == 0)
                            {
                                errorString = "The path - " + sFileSystemPath + " not allowed to delete directory";
                                return false;
                            }

                            if (!this.devConfigService.DeleteTree(sFileSystemPath, eFSFileSystem))
                            {
                                errorString = string.Format("Failed to delete directory - {0} with Override = True. Status - {1}, Response - {2}.", sFileSystemPath, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                return false;
                            }
                        }
                        else
                        {
                            if (!this.devConfigService.DeleteDirectory(sFileSystemPath, eFSFileSystem))
                            {
                                errorString = string.Format("Failed to delete directory - {0}. Status - {1}, Response - {2}.", sFileSystemPath, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                return false;
                            }
                        }

                        errorString = "The directory - " + sFileSystemPath + " deleted successfully on the file system - " + eFSFileSystem.ToString() + ".";
                        return true;
                    }

                // A file delete ignores bOverride and calls DeleteFile once after the existence
                // check.
                case EFSType.FILE:
                    if (String.IsNullOrEmpty(sFileSystemPath))
                    {
                        errorString = "The file path == Null or Empty.";
                        return false;
                    }
                    else if (!this.devConfigService.IsPathExists(sFileSystemPath, eFSFileSystem))
                    {
                        errorString = "The file path - " + sFileSystemPath + " not exist on the file system - " + eFSFileSystem.ToString() + ".";
                        return false;
                    }
                    else
                    {
                        if (!this.devConfigService.DeleteFile(sFileSystemPath, eFSFileSystem))
                        {
                            errorString = string.Format("Failed to delete file - {0}. Status - {1}, Response - {2}.", sFileSystemPath, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                            return false;
                        }

                        errorString = "The file - " + sFileSystemPath + " deleted successfully on the file system - " + eFSFileSystem.ToString() + ".";
                        return true;
                    }

                default:
                    errorString = "The Efs type - " + eFSType.ToString() + " not supported.";
                    return false;
            }
        }

        /// <summary>
        /// Makes a directory chain or writes a host file to the device. DIR uses sFileSystemPath
        /// only, and FILE uses sFrom on the host and sTo on the device only.
        /// </summary>
        private bool Create(ref string errorString, string sFileSystemPath , string sFrom, string sTo, EFSFileSystem eFSFileSystem, EFSType eFSType, bool bOverride)
        {
            switch (eFSType)
            {
                case EFSType.DIR:
                    if (String.IsNullOrEmpty(sFileSystemPath))
                    {
                        errorString = "The directory path == Null or Empty.";
                        return false;
                    }
                    else
                    {
                        // A path starting with "/" gives an empty first element, so the loop
                        // starts at index 1. For example "/a/b" splits to ["", "a", "b"] and
                        // creates "/a" and then "/a/b". Split never returns an empty array, so the
                        // Length check never fires. A relative path such as "a/b" starts at index
                        // 0 and is created from the root.
                        string[] arrDirPath = sFileSystemPath.Split('/');
                        if (arrDirPath.Length == 0)
                        {
                            errorString = "The directory path - " + sFileSystemPath + "  not valid for creating directory";
                            return false;
                        }
                        else if (this.devConfigService.IsPathExists(sFileSystemPath, eFSFileSystem))
                        {
                            errorString = "The directory path - " + sFileSystemPath + " already exist on the file system - " + eFSFileSystem.ToString() + ".";
                            return false;
                        }
                        else
                        {
                            StringBuilder myStrBuilder = new StringBuilder();

                            for (int i = sFileSystemPath.StartsWith("/") ? 1 : 0; i < arrDirPath.Length; i++)
                            {
                                myStrBuilder.Append("/");
                                myStrBuilder.Append(arrDirPath[i]);

                                // Each prefix is created only if missing, so for "/a/b/c" with
                                // "/a" already present only "/a/b" and "/a/b/c" are created. A
                                // failure at one level stops the loop, and levels created before
                                // it stay in place.
                                if (!this.devConfigService.IsPathExists(myStrBuilder.ToString(), eFSFileSystem))
                                {
                                    if (!this.devConfigService.CreateDirectory(myStrBuilder.ToString(), eFSFileSystem))
                                    {
                                        errorString = string.Format("Failed to create directory - {0}. Status - {1}, Response - {2}.", myStrBuilder.ToString(), this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                        return false;
                                    }
                                }
                            }

                            // The message reports the path built in the loop, which always starts
                            // with "/", so a relative input "a/b" is reported as "/a/b".
                            errorString = "The directory - " + myStrBuilder.ToString() + " created successfully on the file system - " + eFSFileSystem.ToString() + ".";
                            return true;                            
                        }
                    }

                case EFSType.FILE:
                    if (String.IsNullOrEmpty(sFrom))
                    {
                        errorString = "The From path == Null or Empty.";
                        return false;
                    }
                    else if (String.IsNullOrEmpty(sTo))
                    {
                        errorString = "The To path == Null or Empty";
                        return false;
                    }
                    else if (!System.IO.File.Exists(sFrom))
                    {
                        errorString = "The From file path - " + sFrom + " not exist on host machine.";
                        return false;
                    }
                    else if (!bOverride && this.devConfigService.IsPathExists(sTo, eFSFileSystem))
                    {
                        errorString = "The To file path - " + sTo + " not be exist on device.";
                        return false;
                    }
                    else
                    {
                        // When bOverride is set the target is deleted first, and a false result
                        // from DeleteFile ends the method before the write. The existence check
                        // above runs only without bOverride.
                        if (bOverride)
                        {
                            if (!this.devConfigService.DeleteFile(sTo, eFSFileSystem))
                            {
                                errorString = string.Format("Failed to delete file - {0} with Override = True. Status - {1}, Response - {2}", sTo, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                                return false;
                            }
                        }

                        // Called after any override delete, so the device never holds the old file
                        // and the new one at the same time.
                        if (!this.devConfigService.CreateDirectoryAndWriteFile(sFrom, sTo, eFSFileSystem))
                        {
                            errorString = string.Format("Failed to create file - {0}, Status - {1}, Response - {2}", sTo, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                            return false;
                        }

                        errorString = "The file - " + sTo + " created successfully on the file system - " + eFSFileSystem.ToString() + ".";
                        return true;
                    }

                default:
                    errorString = "The Efs type - " + eFSType.ToString() + " not supported.";
                    return false;
            }
        }

        /// <summary>
        /// Runs one create, delete or copy request given as strings on the command line. Mode and
        /// type are matched without regard to case. The device checks, service start, EFS wait, Spc
        /// check and file system check then run in order, and the normalised path and parsed values
        /// go to the matching private handler. Any exception is added to errorString as a new line
        /// and gives false.
        /// </summary>
        public bool ModeOperations(QutsDevice deviceInfo, ref string errorString, string spc, string efsMode, string efsType, string sFileSystemPath, string sFrom, string sTo, EFSFileSystem eFSFileSystem = EFSFileSystem.HOTPLUG, bool bOverride = false)
        {
            // These two checks run before the try block, so a null device or one with no protocols
            // returns without DestroyService being called.
            if (deviceInfo == null)
            {
                errorString = "Device Information == Null";
                return false;
            }

            if (deviceInfo.Protocols.Count == 0)
            {
                errorString = "Protocols found == None";
                return false;
            }

            try
            {
                EFSModes eFSMode = EFSModes.COPY;

                // An empty mode or an empty type is refused.
                if (String.IsNullOrEmpty(efsMode))
                {
                    errorString = "The Efs mode == Null or Empty";
                    return false;
                }
                else if (String.Compare(efsMode.ToUpper(), "CREATE") == 0)
                {
                    eFSMode = EFSModes.CREATE;
                }
                else if (String.Compare(efsMode.ToUpper(), "DELETE") == 0)
                {
                    eFSMode = EFSModes.DELETE;
                }
                else if (String.Compare(efsMode.ToUpper(), "COPY") == 0)
                {
                    eFSMode = EFSModes.COPY;
                }
                else
                {
                    errorString = "Invalid Efs mode - " + efsMode + " found, Please try \"PCAT -help -plugin \"EFS Explorer\"\".";
                    return false;
                }

                EFSType eFSType = EFSType.DIR;

                if (String.IsNullOrEmpty(efsType))
                {
                    errorString = "The EFS Type == Null or Empty";
                    return false;
                }
                else if (String.Compare(efsType.ToUpper(), "DIR") == 0)
                {
                    eFSType = EFSType.DIR;
                }
                else if (String.Compare(efsType.ToUpper(), "FILE") == 0)
                {
                    eFSType = EFSType.FILE;
                }
                else if (String.Compare(efsType.ToUpper(), "LINK") == 0)
                {
                    eFSType = EFSType.LINK;
                }
                else
                {
                    errorString = "Invalid Efs type - " + efsType + ", Please try \"PCAT -help -plugin \"EFS Explorer\"\".";
                    return false;
                }

                // A device type given on the command line must be known to the device before any
                // protocol wait. An empty one skips this check and is resolved later.
                if (!String.IsNullOrEmpty(this.DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(this.DeviceType))
                    {
                        errorString = "The -DeviceType = " + this.DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";
                        return false;
                    }
                }

                // The protocol wait comes before InitService, so the service is never started on a
                // protocol that is not ready. The finally block still calls DestroyService when
                // this check fails.
                if (!IsProtocolReady(deviceInfo))
                {
                    errorString = diagNotReady;
                    return false;
                }

                bool bIsInitService = this.InitService(deviceInfo);
                if (bIsInitService)
                {
                    Logger.ConsoleLog("Checking EFS State, Please wait for few moments.", LogLevel.Warn, null, true);

                    // The service must be up before EFS state can be asked for, so this check
                    // comes after InitService and before any path operation.
                    if (!this.devConfigService.IsEfsReady(30))
                    {
                        errorString = "EFS State = NOT READY, Please retry a few moments later.";
                        return false;
                    }

                    Logger.ConsoleLog("Efs file system - " + eFSFileSystem.ToString(), LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Efs path        - " + sFileSystemPath, LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Efs mode        - " + efsMode, LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Efs type        - " + efsType, LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Efs from        - " + sFrom, LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Efs to          - " + sTo, LogLevel.Debug, null, true);

                    // A null or empty Spc is printed as it is, and any other value is written as
                    // asterisks.
                    Logger.ConsoleLog("Spc             - " + (String.IsNullOrEmpty(spc) ? spc : "******"), LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Validating Spc, Please wait for few moments.", LogLevel.Debug, null, true);

                    if (!this.devConfigService.ValidateSpc(deviceInfo, spc))
                    {
                        errorString = "The Spc=" + spc + " verification has failed.";
                        return false;
                    }

                    // Only the ALTERNATE file system needs this device check. HOTPLUG and any
                    // other value go straight on.
                    if (eFSFileSystem == EFSFileSystem.ALTERNATE)
                    {
                        if (!this.devConfigService.HasAlternateFileSystem())
                        {
                            errorString = "The Efs file system - " + eFSFileSystem.ToString() + " not supported, We are aborted current transcation.";
                            return false;
                        }
                    }

                    // Normalised once here for Create and Delete. Copy gets sFrom and sTo as
                    // given, since its host-side paths keep their own separators.
                    sFileSystemPath = this.ModifyTreePath(sFileSystemPath);
                    // Each handler writes its own success or failure message to errorString and
                    // its result is returned directly.
                    switch (eFSMode)
                    {
                        case EFSModes.CREATE:
                            return Create(ref errorString, sFileSystemPath, sFrom, sTo, eFSFileSystem, eFSType, bOverride);

                        case EFSModes.DELETE:
                            return Delete(ref errorString, sFileSystemPath, eFSFileSystem, eFSType, bOverride);                        

                        case EFSModes.COPY:                        
                            return Copy(ref errorString, sFrom, sTo, eFSFileSystem, eFSType, bOverride);
                        
                        default:
                            break;
                    }

                    return true;
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception text is added on a new line after whatever message was already in
                // errorString, so the last step's message is kept.
                errorString = errorString + "\n" + ex.Message;
                return false;
            }
            finally
            {
                // Runs on every return from inside the try block, including early failures and
                // exceptions, so each service session started by InitService is released.
                this.devConfigService.DestroyService(deviceInfo);
            }
        }

        /// <summary>
        /// Lists one EFS directory and prints it as a table. It uses the same device, protocol,
        /// service, EFS, Spc and file system checks as ModeOperations, then checks that the path
        /// exists. The result message gives the number of rows printed.
        /// </summary>
        public bool GetEFSItems(QutsDevice deviceInfo , ref string errorString, string spc, string sFileSystemPath = "/", EFSFileSystem eFSFileSystem = EFSFileSystem.HOTPLUG)
        {
            if (deviceInfo == null)
            {
                errorString = "Device Information == Null";
                return false;
            }

            if (deviceInfo.Protocols.Count == 0)
            {
                errorString = "Protocols found == None";
                return false;
            }

            try
            {
                if (!String.IsNullOrEmpty(this.DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(this.DeviceType))
                    {
                        errorString = "The -DeviceType = " + this.DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";
                        return false;
                    }
                }

                if (!IsProtocolReady(deviceInfo))
                {
                    errorString = diagNotReady;
                    return false;
                }

                bool bIsInitService = this.InitService(deviceInfo);                
                if (bIsInitService)
                {
                    Logger.ConsoleLog("Checking EFS State, Please wait for few moments.", LogLevel.Warn, null, true);

                    if (!this.devConfigService.IsEfsReady(30))
                    {
                        errorString = "EFS State = NOT READY, Please retry a few moments later.";
                        return false;
                    }

                    Logger.ConsoleLog("Efs file system - " + eFSFileSystem.ToString(), LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Efs path        - " + sFileSystemPath, LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Spc             - " + (String.IsNullOrEmpty(spc) ? spc : "******"), LogLevel.Debug, null, true);

                    Logger.ConsoleLog("Validating Spc, Please wait for few moments.", LogLevel.Debug, null, true);

                    if (!this.devConfigService.ValidateSpc(deviceInfo, spc))
                    {
                        errorString = "The Spc=" + spc + " verification has failed.";
                        return false;
                    }

                    if (eFSFileSystem == EFSFileSystem.ALTERNATE)
                    {
                        if (!this.devConfigService.HasAlternateFileSystem())
                        {
                            errorString = "The Efs file system - " + eFSFileSystem.ToString() + " not supported, We are aborted current transcation.";
                            return false;
                        }
                    }

                    sFileSystemPath = this.ModifyTreePath(sFileSystemPath);
                    // The path is checked after normalisation, so "\\dir" is tested as "/dir".
                    if (!this.devConfigService.IsPathExists(sFileSystemPath, eFSFileSystem))
                    {
                        errorString = "The Efs path - " + sFileSystemPath + " not exist on the  file system - " + eFSFileSystem.ToString() + ", We are aborted current transcation.";
                        return false;
                    }
                    
                    // Reset removes the rows and the columns added by an earlier call, so
                    // AddColumns can add them again on the same instance.
                    this.dataTable.Reset();
                    this.AddColumns();
                    List<List<string>> efsItems;

                    // A listing failure returns false with the status message that
                    // PopulateEFSItems wrote.
                    if (!PopulateEFSItems(out efsItems, ref errorString, sFileSystemPath, eFSFileSystem))
                        return false;

                    // An empty directory prints no table and keeps the empty-listing message from
                    // PopulateEFSItems as the result.
                    if (efsItems.Count == 0)
                        return true;

                    foreach ( List<string> item in efsItems)
                    {
                        // Each row list becomes the cell array for one DataRow, in the column
                        // order that AddColumns set.
                        this.dataTable.Rows.Add(item.ToArray<string>());
                    }

                    // A new printer is made for each call, wrapping the table that was just
                    // filled.
                    this.dataTablePrinter = new DataTablePrinter(this.dataTable);
                    this.dataTablePrinter.Print2(PrintType.TABLE);

                    // The count comes from the table, so for example a listing of five items where
                    // one file's attributes failed reports 4.
                    errorString = string.Format("The EFS Items - {0} have been populated.", this.dataTable.Rows.Count);
                    return true;
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorString = errorString + "\n" + ex.Message;
                return false;
            }
            finally
            {
                this.devConfigService.DestroyService(deviceInfo);
            }
        }
    }
}
