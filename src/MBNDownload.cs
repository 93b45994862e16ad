/*
 * Runs modem configuration (MBN) commands for a command-line tool: it lists the MBN items on a
 * device, loads an MBN file, removes an item, and activates, deactivates, selects or validates an
 * item on a subscription. Each public entry point first checks the device object and its
 * protocols. If the device is not marked QMI-ready, it waits for the QMI protocol, then checks its
 * own arguments. It then initializes the shared device config service, does its work and destroys
 * the service in a finally block, which also runs on early returns and exceptions. Item lookups
 * refill the shared mBNItemsList from the device's HW and SW sets, and status queries mark each
 * item's active and pending state for subscription slots 0 to 2, with results and failures both
 * returned through the ref errorString.
 */
using Common;
using Talvavan.Logging;
using Talvavan.PCATApp.DeviceConfig;
using Talvavan.PCATApp.DeviceManagerInterface;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Talvavan.PCATCli
{
    /// <summary>
    /// Holds per-instance state (the item list, the table and the chosen device type) across calls,
    /// so one instance can serve a sequence of commands; each command rebuilds the list before it
    /// uses it.
    /// </summary>
    public class MBNDownload
    {
        /// <summary>
        /// Working list filled by the private GetMBNsList overload; each operation clears it first,
        /// then appends the HW set and the SW set, each set led by its default item.
        /// </summary>
        List<MBNItem> mBNItemsList;
        /// <summary>
        /// Shared service instance; every command pairs an initialization through InitService with
        /// DestroyService in a finally block.
        /// </summary>
        DevConfigService devConfigService;
        CliConsole cliConsole;
        private const string headerString = "DESCRIPTION\t\tTYPE\t\tSIZE (IN BYTES)\t\tSUB0\t\tSUB1\t\tSUB2\t\tVERSION\t\tID";
        private const string qmiNotReady = "We do not proceed the transcation because of QMI is not ready.";

        /// <summary>
        /// Rebuilt on each listing and replaced by the sorted and filtered copies that
        /// DataView.ToTable produces.
        /// </summary>
        DataTable dataTable;
        DataTablePrinter dataTablePrinter;

        /// <summary>
        /// Chosen chipset type. Null or empty means none was given, and InitService may write the
        /// resolved type back through ref, so later calls on the same instance see it.
        /// </summary>
        private string DeviceType;

        /// <summary>
        /// The console and the config service come from shared Instance properties, so state held
        /// by the service is common to all MBNDownload objects.
        /// </summary>
        public MBNDownload(string deviceType = null)
        {
            mBNItemsList = new List<MBNItem>();
            cliConsole = CliConsole.Instance;
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
            devConfigService = DevConfigService.Instance;
            dataTable = new DataTable();
            DeviceType = deviceType;
        }

        /// <summary>
        /// Looks only at the first QMI protocol in a snapshot of the protocol list and returns
        /// WaitForDevice's answer on whether that protocol reached the ready state. A device
        /// without a QMI protocol yields false, which callers report as QMI not ready.
        /// </summary>
        public bool IsProtocolReady(QutsDevice qutsDevice)
        {
            foreach (var protocol in qutsDevice.Protocols.ToList())
            {
                if (protocol.ProtocolType == ProtocolType.PT_QMI)
                {
                    return Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE, "", protocol.DeviceHandle, protocol.ProtocolHandle, ProtocolState.PSTATE_READY);
                }
            }
            return false;
        }

        /// <summary>
        /// Fusion devices need a protocol picked by device type: GetProtocolFromDeviceType receives
        /// DeviceType by ref, and when none was supplied the log shows the type it picked as the
        /// default. Both branches make the same call and differ only in the message. Other devices
        /// initialize from the device object alone.
        /// </summary>
        private bool InitService(QutsDevice deviceInfo)
        {
            bool bInitService = false;
            if (deviceInfo.IsFusion)
            {
                long protocol;
                if(string.IsNullOrEmpty(DeviceType))
                {
                    protocol = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                    Logger.ConsoleLog(string.Format("The -DeviceType == Empty, The selecting -DeviceType = " + DeviceType + " chipset as a default device"), LogLevel.Warn);
                }
                else
                {
                    protocol = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                    Logger.ConsoleLog(string.Format("The selecting -DeviceType = " + DeviceType + " chipset as a device."), LogLevel.Info);
                }
                bInitService = devConfigService.InitializeServiceByProtocol(deviceInfo, protocol);
            }
            else
            {
                bInitService = devConfigService.InitializeService(deviceInfo);
            }
            return bInitService;
        }

        /// <summary>
        /// Rows are added by position, so the column order must match the values
        /// MBNUtils.CreateItemList returns. Call this after each dataTable.Reset, which drops the
        /// columns; adding the same names to existing columns would clash.
        /// </summary>
        public void AddColumns()
        {
            DataColumn col = new DataColumn("DESCRIPTION");
            DataColumn col1 = new DataColumn("TYPE");
            DataColumn col2 = new DataColumn("SIZE (IN BYTES)");
            DataColumn col3 = new DataColumn("SUB0");
            DataColumn col4 = new DataColumn("SUB1");
            DataColumn col5 = new DataColumn("SUB2");
            DataColumn col6 = new DataColumn("VERSION");
            DataColumn col7 = new DataColumn("ID");
            DataColumn col8 = new DataColumn("PATH");
            dataTable.Columns.AddRange(new DataColumn[] { col, col1, col2, col3, col4, col5, col6, col7, col8 });
        }

        /// <summary>
        /// Only logs which QMI interface will be used. Every caller here ignores the returned flag,
        /// so a missing QMI protocol does not stop the command at this point.
        /// </summary>
        public bool PrintQMIProtocolDescription(QutsDevice deviceInfo)
        {
            ProtocolInfo protocol = (from p in deviceInfo.Protocols where p.ProtocolType == ProtocolType.PT_QMI select p).FirstOrDefault();
            if (protocol == null)
            {
                Logger.ConsoleLog("Unable to find Qmi service from the - " + deviceInfo.Description, LogLevel.Info);
                return false;
            }
            else
            {
                Logger.ConsoleLog("The Qmi interface - " + protocol.Description, LogLevel.Info);
            }
            return true;
        }

        
        /// <summary>
        /// Queries subscriptions 0, 1 and 2 in turn for the activated and pending config ids of one
        /// MBN type and marks the matching items. The first failed query ends the loop with false
        /// and a message that names the subscription. If both ids come back empty for a slot, items
        /// keep their existing flags for that slot. Otherwise each non-default item of this type is
        /// reset for the slot and then flagged active and/or pending by byte comparison of its
        /// config id.
        /// </summary>
        private bool UpdateSubscriptionIDsStatusOnMBNItems(ref List<MBNItem> mBNItems, MBNType mBNType, ref string errorString)
        {
            byte[] activatedMBN = null;
            byte[] pendedMBN = null;
            for (int i = 0; i <= 2; i++)
            {
                if (!devConfigService.GetActivatedMBN(ref activatedMBN, i, 0, mBNType))
                {
                    errorString = string.Format("Failed to get activated mbn type - {0} for subcription - {1}, Status - {2}, Response - {3}", mBNType.ToString(), i, devConfigService.ErrorCode, devConfigService.ErrorString);
                    return false;
                }
                if (!devConfigService.GetPendedMBN(ref pendedMBN, i, 0, mBNType))
                {
                    errorString = string.Format("Failed to get pended mbn type - {0} for subcription - {1}, Status - {2}, Response - {3}", mBNType.ToString(), i, devConfigService.ErrorCode, devConfigService.ErrorString);
                    return false;
                }

                // Example: for type SW, if slot 1 returns item X's id as activated and an empty
                // pending id, X ends with bActive[1] true and bPending[1] false, and the other
                // non-default SW items get both flags false for slot 1.
                if (activatedMBN.Length == 0 && pendedMBN.Length == 0)
                {
                    continue;
                }

                foreach (MBNItem item in mBNItems)
                {
                    // Items of the other type and the default item are left untouched, so covering
                    // the whole list takes one call per type.
                    if (item.mbnType != mBNType || item.bDefault)
                    {
                        continue;
                    }
                    item.bActive[i] = false;
                    item.bPending[i] = false;
                    item.bInActive[i] = true;

                    if (MBNUtils.ByteEquality(item.byteConfigId, activatedMBN))
                    {
                        item.bActive[i] = true;
                    }
                    if (MBNUtils.ByteEquality(item.byteConfigId, pendedMBN))
                    {
                        item.bPending[i] = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shared body of the four mode commands once the arguments are checked. It initializes the
        /// service, rebuilds the full HW plus SW item list, finds the target by config id or
        /// description, then issues the device call for the requested operation. Unlike RemoveMBN,
        /// it does not read activation state first. The finally block destroys the service on every
        /// return path and after exceptions.
        /// </summary>
        private bool ModeOperations(QutsDevice deviceInfo, ref string errorString, Operations operations, int mbnSub, string mbnId)
        {
            try
            {
                PrintQMIProtocolDescription(deviceInfo);

                // A device type that the device does not list is rejected before any service
                // initialization.
                if (!string.IsNullOrEmpty(DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(DeviceType))
                    {
                        errorString = "The -DeviceType = " + DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";
                        return false;
                    }
                }

                if (InitService(deviceInfo))
                {
                    // Clearing is needed because the list lives on the instance and GetMBNsList
                    // only appends to it.
                    mBNItemsList.Clear();
                    if (GetMBNsList(deviceInfo, ref errorString, MBNType.HW) == false)
                    {
                        return false;
                    }
                    if(GetMBNsList(deviceInfo, ref errorString, MBNType.SW) == false)
                    {
                        return false;
                    }
                    // Sorted first by the items' own comparison and then with a fresh MBNItem as
                    // the comparer; the lookup below sees the order left by the second sort.
                    mBNItemsList.Sort();
                    mBNItemsList.Sort(new MBNItem());

                    // Matches without regard to case on either the config id string or the
                    // description, and takes the first hit in sorted order; for example, an mbnId
                    // of "abc" matches an item whose description is "ABC".
                    MBNItem matchingMbnItem = (from mbnItem in mBNItemsList where (string.Compare(mbnItem.sConfigId, mbnId, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(mbnItem.sDescription, mbnId, StringComparison.OrdinalIgnoreCase) == 0) select mbnItem).FirstOrDefault();
                    if (matchingMbnItem.sConfigId == null)
                    {
                        errorString = "The Mbn - " + mbnId + "  not exits on the device.";
                        return false;
                    }
                    if (operations == Operations.ACT)
                    {
                        // The matched item supplies only its type here; SEL and VAL below also
                        // pass its config id bytes.
                        if (!devConfigService.ActivateMBNItem(mbnSub, 0, MBNMode.NORMAL, matchingMbnItem.mbnType))
                        {
                            errorString = string.Format("Failed to activate Mbn - {0} of subscription - {1}. Status - {2}, Response - {3}", matchingMbnItem.sDescription, mbnSub, devConfigService.ErrorCode, devConfigService.ErrorString);
                            return false;
                        }
                        // On success, errorString doubles as the confirmation message.
                        errorString = string.Format("The Mbn - {0} activated successfully of subscription - {1}.",matchingMbnItem.sDescription, mbnSub);
                        return true;
                    }
                    else if (operations == Operations.DEACT)
                    {
                        if (!devConfigService.DeactivateMBNItem(mbnSub, matchingMbnItem.mbnType))
                        {
                            errorString = string.Format("Failed to deactivate Mbn - {0} of subscription - {1}. Status - {2}, Response - {3}", matchingMbnItem.sDescription, mbnSub, devConfigService.ErrorCode, devConfigService.ErrorString);
                            return false;
                        }
                        errorString = string.Format("The Mbn - {0} deactivated successfully of subscription - {1}.",matchingMbnItem.sDescription, mbnSub);
                        return true;
                    }
                    else if (operations == Operations.SEL)
                    {
                        if (!devConfigService.SelectMBNItem(matchingMbnItem.byteConfigId, mbnSub, 0, matchingMbnItem.mbnType))
                        {
                            errorString = string.Format("Failed to select  Mbn - {0} of subscription - {1}. Status - {2}, Response - {3}", matchingMbnItem.sDescription, mbnSub, devConfigService.ErrorCode, devConfigService.ErrorString);
                            return false;
                        }
                        errorString = string.Format("The Mbn - {0} selected successfully of subscription - {1}.",matchingMbnItem.sDescription, mbnSub);
                        return true;
                    }
                    else if (operations == Operations.VAL)
                    {
                        string result = string.Empty;
                        if (!devConfigService.ValidateMBNItem(matchingMbnItem.byteConfigId, mbnSub, out result, "", matchingMbnItem.mbnType))
                        {
                            errorString = string.Format("Failed to validate  Mbn - {0} of subscription - {1}, Status - {2}, Response - {3}", matchingMbnItem.sDescription, mbnSub, devConfigService.ErrorCode, devConfigService.ErrorString);
                            return false;
                        }
                        errorString = string.Format("The Mbn - {0} validated successfully of subscription - {1}.",matchingMbnItem.sDescription, mbnSub);
                        return true;
                    }
                    else
                    {
                        // Any other Operations value succeeds without a device call.
                        return true;
                    }
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, devConfigService.ErrorCode, devConfigService.ErrorString);
                    return false;
                }
            }
            catch (Exception e)
            {
                // The exception text is appended to any message already set, so a partly written
                // error keeps its text in front.
                errorString += "\n" + e.Message;
                return false;
            }
            finally
            {
                // Runs after every return in the try, including a failed initialization, so
                // DestroyService is called even when InitService returned false.
                devConfigService.DestroyService(deviceInfo);
            }
        }

        /// <summary>
        /// Entry point for the ACT, DEACT, SEL and VAL commands. It rejects a null device or one
        /// with no protocols, waits for QMI if needed, and checks that mbnSub is 0 to 2 and that an
        /// operation and an id are given. It then maps the operation text to an Operations value
        /// without regard to case and hands off to the private overload, which owns service setup
        /// and teardown.
        /// </summary>
        public bool ModeOperations(QutsDevice deviceInfo, ref string errorString, string mbnOperations, int mbnSub, string mbnId)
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
                // Devices already flagged QMI-ready skip the wait; all others must pass
                // IsProtocolReady.
                if (!deviceInfo.IsQmiReady)
                {
                    if (!IsProtocolReady(deviceInfo))
                    {
                        errorString = qmiNotReady;
                        return false;
                    }
                }
                // Subscriptions index the three-slot status arrays; for example, 3 or -1 is
                // refused here before any device work.
                if(mbnSub < 0 || mbnSub > 2)
                {
                    errorString = string.Format("The subcription - {0} out of range for  Mbn - {1} .", mbnSub, mbnId);
                    return false;
                }
                if (string.IsNullOrEmpty(mbnOperations))
                {
                    errorString = "The Mbn mode operation found == None.";
                    return false;
                }
                if (string.IsNullOrEmpty(mbnId))
                {
                    errorString = "The Mbn Id found == None.";
                    return false;
                }
                Logger.ConsoleLog("Mbn Id or Desc    - " + mbnId, LogLevel.Info);
                Logger.ConsoleLog("Mbn operation     - " + mbnOperations, LogLevel.Info);
                Logger.ConsoleLog(string.Format("Mbn subcription   - {0}", mbnSub), LogLevel.Info);
                // Compares against the enum names, so "act", "Act" and "ACT" all select
                // activation; any other text ends in the invalid-operation message.
                if (string.Compare(Operations.ACT.ToString(), mbnOperations, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Logger.ConsoleLog("Please wait, we are performing the activate mbn.", LogLevel.Info);
                    return ModeOperations(deviceInfo, ref errorString, Operations.ACT, mbnSub, mbnId);
                }
                else if(string.Compare(Operations.DEACT.ToString(), mbnOperations, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Logger.ConsoleLog(string.Format("Please wait, we are performing the deactivate mbn on subcription - {0}.", mbnSub), LogLevel.Info);
                    return ModeOperations(deviceInfo, ref errorString, Operations.DEACT, mbnSub, mbnId);
                }
                else if(string.Compare(Operations.SEL.ToString(), mbnOperations, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Logger.ConsoleLog(string.Format("Please wait, we are performing the select mbn on subcription - {0}.", mbnSub), LogLevel.Info);
                    return ModeOperations(deviceInfo, ref errorString, Operations.SEL, mbnSub, mbnId);
                }
                else if(string.Compare(Operations.VAL.ToString(), mbnOperations, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Logger.ConsoleLog(string.Format("Please wait, we are performing the validate mbn on subcription - {0}.", mbnSub), LogLevel.Info);
                    return ModeOperations(deviceInfo, ref errorString, Operations.VAL, mbnSub, mbnId);
                }
                else
                {
                    errorString = "Invalid mode operation - " + mbnOperations + " found.";
                    return false;
                }
            }
            catch (Exception e)
            {
                errorString += "\n" + e.Message;
                return false;
            }
        }
        /// <summary>
        /// Removal is refused while the item is active or pending on any subscription, so this path
        /// refreshes both HW and SW status before deleting. Checks run in the same order as the
        /// mode commands: device, protocols, QMI readiness, id, device type, then service
        /// initialization.
        /// </summary>
        public bool RemoveMBN(QutsDevice deviceInfo, ref string errorString, string mbnId)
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
                if (!deviceInfo.IsQmiReady)
                {
                    if (!IsProtocolReady(deviceInfo))
                    {
                        errorString = qmiNotReady;
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(mbnId))
                {
                    errorString = "The Mbn Id found == None.";
                    return false;
                }
                PrintQMIProtocolDescription(deviceInfo);

                if (!string.IsNullOrEmpty(DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(DeviceType))
                    {
                        errorString = "The -DeviceType = " + DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";
                        return false;
                    }
                }

                // The result is kept so the id can be logged before the branch on success.
                bool bInitService = InitService( deviceInfo);
                Logger.ConsoleLog("Mbn Id or Desc    - " + mbnId, LogLevel.Info);
                if (bInitService)
                {
                    mBNItemsList.Clear();
                    if (GetMBNsList(deviceInfo, ref errorString, MBNType.HW) == false)
                    {
                        return false;
                    }
                    if (GetMBNsList(deviceInfo, ref errorString, MBNType.SW) == false)
                    {
                        return false;
                    }
                    mBNItemsList.Sort();
                    mBNItemsList.Sort(new MBNItem());
                    // Both types must be refreshed because the matched item may be of either type;
                    // the update for one type leaves items of the other type untouched.
                    if (UpdateSubscriptionIDsStatusOnMBNItems(ref mBNItemsList, MBNType.HW, ref errorString) == false)
                    {
                        return false;
                    }
                    if (UpdateSubscriptionIDsStatusOnMBNItems(ref mBNItemsList, MBNType.SW, ref errorString) == false)
                    {
                        return false;
                    }
                    MBNItem matchingMbnItem = (from mbnItem in mBNItemsList where (string.Compare(mbnItem.sConfigId, mbnId, StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(mbnItem.sDescription, mbnId, StringComparison.OrdinalIgnoreCase) == 0) select mbnItem).FirstOrDefault();
                    if (matchingMbnItem.sConfigId == null)
                    {
                        errorString = "The Mbn - " + mbnId + " not exits on the device.";
                        return false;
                    }
                    // Slots are checked from 0 to 2, active before pending, and the first hit is
                    // reported; for example, an item pending on slot 0 and active on slot 2 is
                    // reported as pending on subscription 0.
                    for (int i = 0; i <= 2; i++)
                    {
                        if (matchingMbnItem.bActive[i])
                        {
                            errorString = string.Format("The Mbn - {0} of subcription - {1} in active state.", matchingMbnItem.sDescription, i);
                            return false;
                        }
                        if (matchingMbnItem.bPending[i])
                        {
                            errorString = string.Format("The Mbn - {0} of subcription - {1} in pending state.", matchingMbnItem.sDescription, i);
                            return false;
                        }
                    }
                    // Deletion is done by config id bytes and type; when it succeeds, errorString
                    // becomes the success message.
                    if (!devConfigService.RemoveMBN(matchingMbnItem.byteConfigId, matchingMbnItem.mbnType))
                    {
                        errorString = string.Format("Failed to remove Mbn - {0}. Status - {1}, Response - {2}", matchingMbnItem.sDescription, devConfigService.ErrorCode, devConfigService.ErrorString);
                        return false;
                    }
                    errorString = "The Mbn - " + matchingMbnItem.sDescription + " removed successfully.";
                    return true;
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, devConfigService.ErrorCode, devConfigService.ErrorString);
                    return false;
                }
            }
            catch (Exception e)
            {
                errorString += "\n" + e.Message;
                return false;
            }
            finally
            {
                devConfigService.DestroyService(deviceInfo);
            }
        }
        /// <summary>
        /// Loads a whole MBN file from disk into memory and writes it to the device. The type comes
        /// from the path text: a path containing "mcfg_sw" is SW, otherwise one containing
        /// "mcfg_hw" is HW, and any other path is refused. For example, "/images/mcfg_sw/a.mbn" is
        /// SW, and a path containing both markers is also SW because that test runs first.
        /// </summary>
        public bool LoadMBN(QutsDevice deviceInfo, ref string errorString, string mbnPath)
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
            // Declared outside the try so the finally block can close it after an exception.
            FileStream fileStream = null;
            try
            {
                if (!deviceInfo.IsQmiReady)
                {
                    if (!IsProtocolReady(deviceInfo))
                    {
                        errorString = qmiNotReady;
                        return false;
                    }
                }

                if (string.IsNullOrEmpty(mbnPath))
                {
                    errorString = "The Mbn file path == Null or Empty.";
                    return false;
                }

                // File.Exists returns false both for a missing file and for one the process is not
                // permitted to see, hence the combined message.
                if (!File.Exists(mbnPath))
                {
                    errorString = "The Mbn file path - " + mbnPath + " not be exist on system or permission issue.";
                    return false;
                }

                MBNType mBNType;
                if (mbnPath.Contains("mcfg_sw"))
                {
                    mBNType = MBNType.SW;
                }
                else if (mbnPath.Contains("mcfg_hw"))
                {
                    mBNType = MBNType.HW;
                }
                else
                {
                    errorString = "The Mbn file path - " + mbnPath + " does not contains either mcfg_sw or mcfg_hw.";
                    return false;
                }

                fileStream = new FileStream(mbnPath, FileMode.Open, FileAccess.Read);
                if (fileStream == null)
                {
                    errorString = "The Mbn file path - " + mbnPath + " unable to open.";
                    return false;
                }
                // A zero-length file is refused before the device is touched.
                if (!(fileStream.Length > 0))
                {
                    errorString = "The Mbn file path - " + mbnPath + " contents == Null or Empty.";
                    return false;
                }
                // The whole file is read in one call, and the stream is closed before the service
                // is initialized, so the file is not held open during the device write.
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, Convert.ToInt32(fileStream.Length));
                fileStream.Close();

                PrintQMIProtocolDescription(deviceInfo);

                if (!string.IsNullOrEmpty(DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(DeviceType))
                    {
                        errorString = "The -DeviceType = " + DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";
                        return false;
                    }
                }

                bool bInitService = InitService(deviceInfo);
               
                Logger.ConsoleLog("Mbn file path    - " + mbnPath, LogLevel.Info);
                if (bInitService)
                {
                    // The bytes go to the device as read, tagged with the type taken from the
                    // path.
                    if (!devConfigService.WriteMBN(bytes, mBNType))
                    {
                        errorString = string.Format("Failed to load Mbn from - {0} to device. Status - {1}, Response - {2}", mbnPath, devConfigService.ErrorCode, devConfigService.ErrorString);
                        return false;
                    }
                    errorString = "The Mbn file - " + mbnPath + " loaded successfully to device.";
                    return true;
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, devConfigService.ErrorCode, devConfigService.ErrorString);
                    return false;
                }
                
            }
            catch (Exception e)
            {
                errorString += "\n" + e.Message;
                return false;
            }
            finally
            {
                // Close is repeated here to cover returns and exceptions after the stream was
                // opened; closing an already closed FileStream has no further effect.
                fileStream?.Close();
                devConfigService.DestroyService(deviceInfo);
            }
        }

        /// <summary>
        /// Lists MBN items as a table or a list. An mbnTypeFilter of "hw" or "sw" (any case) loads
        /// one type, and any other value loads both. An mbnDataFilter keeps only rows whose
        /// description contains it, and an mbnViewType of "list" (any case) prints a list, with any
        /// other value printing a table. Calls in this class that pass an MBNType argument go to
        /// the private overload below, which only appends items.
        /// </summary>
        public bool GetMBNsList(QutsDevice deviceInfo, ref string errorString, string mbnViewType = "", string mbnTypeFilter = "", string mbnDataFilter = "")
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
                
                if (!deviceInfo.IsQmiReady)
                {
                    if (!IsProtocolReady(deviceInfo))
                    {
                        errorString = qmiNotReady;
                        return false;
                    }
                }
                PrintQMIProtocolDescription(deviceInfo);

                if (!string.IsNullOrEmpty(DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(DeviceType))
                    {
                        errorString = "The -DeviceType = " + DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";
                        return false;
                    }
                }

                bool bInitService = InitService(deviceInfo);
               
                if (bInitService)
                {
                    // Cleared so that repeated listings on one instance don't pile up items.
                    mBNItemsList.Clear();
                    Logger.ConsoleLog("Mbn view         - " + mbnViewType, LogLevel.Info);
                    Logger.ConsoleLog("Mbn data filter  - " + mbnDataFilter, LogLevel.Info);
                    Logger.ConsoleLog("Mbn type filter  - " + mbnTypeFilter, LogLevel.Info);
                    if (string.Compare(mbnTypeFilter, MBNType.HW.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (GetMBNsList(deviceInfo, ref errorString, MBNType.HW) == false)
                        {
                            return false;
                        }
                    }
                    else if (string.Compare(mbnTypeFilter, MBNType.SW.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (GetMBNsList(deviceInfo, ref errorString, MBNType.SW) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (GetMBNsList(deviceInfo, ref errorString, MBNType.HW) == false)
                        {
                            return false;
                        }
                        if (GetMBNsList(deviceInfo, ref errorString, MBNType.SW) == false)
                        {
                            return false;
                        }
                    }
                    // Runs for both types even when only one type was loaded; the update skips
                    // items of the other type but still queries the device for that type's status.
                    if (UpdateSubscriptionIDsStatusOnMBNItems(ref mBNItemsList, MBNType.HW, ref errorString) == false)
                    {
                        return false;
                    }
                    if (UpdateSubscriptionIDsStatusOnMBNItems(ref mBNItemsList, MBNType.SW, ref errorString) == false)
                    {
                        return false;
                    }
                    // Reset drops both rows and columns, which is why AddColumns follows it.
                    dataTable.Reset();
                    AddColumns();
                    foreach (MBNItem item in mBNItemsList)
                    {
                        // Each item becomes one row whose values must line up with the nine
                        // columns.
                        dataTable.Rows.Add(MBNUtils.CreateItemList(item).ToArray());

                    }

                    // Each ToTable copies the rows in the view's sort order; the key applied last
                    // is TYPE, which sets the order the printer sees.
                    DataView view = dataTable.DefaultView;
                    view.Sort = "SUB0";
                    dataTable = view.ToTable();

                    DataView view1 = dataTable.DefaultView;
                    view1.Sort = "SUB1";
                    dataTable = view1.ToTable();

                    DataView view2 = dataTable.DefaultView;
                    view2.Sort = "SUB2";
                    dataTable = view2.ToTable();

                    DataView view3 = dataTable.DefaultView;
                    view3.Sort = "TYPE";
                    dataTable = view3.ToTable();

                    if (!string.IsNullOrEmpty(mbnDataFilter))
                    {
                        DataView view4 = dataTable.DefaultView;
                        // Single quotes are doubled so the text stays inside the filter's string
                        // literal; for example, a'b becomes DESCRIPTION Like '%a''b%'.
                        view4.RowFilter = "DESCRIPTION Like '%" + mbnDataFilter.Replace("'", "''") + "%'";
                        dataTable = view4.ToTable();
                    }

                    dataTablePrinter = new DataTablePrinter(dataTable);
                    if (string.Compare(mbnViewType, PrintType.LIST.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        dataTablePrinter.Print(PrintType.LIST);
                    }
                    else
                    {
                        dataTablePrinter.Print(PrintType.TABLE);
                    }
                    // The count is taken after filtering, so it reports the printed rows, not all
                    // items.
                    errorString = string.Format("The Mbn Items - {0} have been populated.", dataTable.Rows.Count);
                    return true;
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, devConfigService.ErrorCode, devConfigService.ErrorString);
                    return false;
                }
            }
            catch (Exception e)
            {
                errorString += "\n" + e.Message;
                return false;
            }
            finally
            {
                // The service is destroyed here and not in the private GetMBNsList calls, so one
                // initialization covers both type queries.
                devConfigService.DestroyService(deviceInfo);
            }
        }
        /// <summary>
        /// Appends and never clears: first the default item for the type, then the device's other
        /// items of that type. If the second query fails, the default item has already been added;
        /// callers return false in that case and clear the list before their next use.
        /// </summary>
        private bool GetMBNsList(QutsDevice deviceInfo, ref string errorString, MBNType mBNType = MBNType.HW)
        {
            MBNItem defaultItem = new MBNItem();
            List<MBNItem> outList = null;
            if (!devConfigService.GetDefaultMbnItem(ref defaultItem, mBNType))
            {
                errorString = string.Format("Failed to get default Mbns. Status - {0}, Response - {1}", devConfigService.ErrorCode, devConfigService.ErrorString);
                return false;
            }
            mBNItemsList.Add(defaultItem);

            if (!devConfigService.GetMbnItems(ref outList, mBNType))
            {
                errorString = string.Format("Failed to get Mbns. Status - {0}, Response - {1}", devConfigService.ErrorCode, devConfigService.ErrorString);
                return false;
            }
            mBNItemsList.AddRange(outList);
            return true;
        }
    }
}
