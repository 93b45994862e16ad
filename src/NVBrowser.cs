/*
 * Runs one NV item read or write against a connected device for the command line. NVOperations
 * checks the device and its protocols, confirms any requested device type exists, waits for the
 * matching protocol to become ready through IsProtocolReady, parses the mode, sets up the config
 * service through InitService, then reads or writes and reports the outcome in errorString. The
 * DeviceType field is shared state: for fusion devices GetProtocolFromDeviceType receives it by
 * ref, so that call can set it and later calls see the result. Once the try block is entered, the
 * finally block destroys the config service on every path, early returns included.
 */
using System;
using System.Linq;
using Common;

using Talvavan.Logging;
using Talvavan.PCATApp.DeviceConfig;
using static Device.Manager.DeviceManager;
using Talvavan.PCATApp.DeviceManagerInterface;
using static Talvavan.PCATApp.DeviceConfig.DevConfigService;

namespace Talvavan.PCATCli
{
    public class NVBrowser
    {
        /// <summary>
        /// Null or empty means no device type was given on the command line.
        /// </summary>
        private string DeviceType;
        DevConfigService devConfigService;
        DeviceManagerInterface deviceManagerInterface;
        CliConsole cliConsole;
        /// <summary>
        /// Message placed in errorString when IsProtocolReady returns false.
        /// </summary>
        const string diagNotReady = "We do not proceed the transcation because of DIAG is not ready.";

        /// <summary>
        /// Takes the shared singleton instances and sets the console colours to the ones the
        /// console already uses.
        /// </summary>
        public NVBrowser(string sDeviceType = null)
        {
            DeviceType = sDeviceType;

            cliConsole = CliConsole.Instance;
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
            devConfigService = DevConfigService.Instance;
            deviceManagerInterface = DeviceManagerInterface.Instance;
        }
        /// <summary>
        /// Picks one protocol and waits for it to reach PSTATE_READY. For a fusion device the
        /// handle comes from the device type; otherwise it stays 0. With handle 0 the first DIAG
        /// protocol is checked, so protocols [X, DIAG] lead to a wait on DIAG. With a non-zero
        /// handle only the protocol with that exact handle is checked. Returns false when nothing
        /// matches.
        /// </summary>
        public bool IsProtocolReady(QutsDevice deviceInfo)
        {
            long ProtocolHandle = 0;

            if (deviceInfo.IsFusion == true)
            {
                if (string.IsNullOrEmpty(DeviceType))
                {
                    ProtocolHandle = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                }
                else
                {
                    ProtocolHandle = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                }
            }

            // ToList iterates over a new list built from Protocols, not over the collection
            // itself.
            foreach (var currentProtocol in deviceInfo.Protocols.ToList())
            {
                if (ProtocolHandle == 0)
                {
                    if (currentProtocol.ProtocolType == ProtocolType.DIAG)
                    {
                        bool isReady = Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE,
                                                            "",
                                                            currentProtocol.DeviceHandle,
                                                            currentProtocol.ProtocolHandle,
                                                            ProtocolState.PSTATE_READY);
                        // Returns the result for the first match, so later protocols are never
                        // checked.
                        return isReady;
                    }
                }
                else
                {
                    if (ProtocolHandle == currentProtocol.ProtocolHandle)
                    {
                        bool isReady = Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE,
                                                            "",
                                                            currentProtocol.DeviceHandle,
                                                            currentProtocol.ProtocolHandle,
                                                            ProtocolState.PSTATE_READY);
                        return isReady;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fusion devices resolve a protocol handle from DeviceType and initialize the service for
        /// that protocol alone. Other devices use the general initialization. Returns whatever the
        /// service call reports.
        /// </summary>
        private bool InitService(QutsDevice deviceInfo)
        {
            bool isInitService = false;

            if (deviceInfo.IsFusion == true)
            {
                long ProtocolHandle = 0;

                if (string.IsNullOrEmpty(DeviceType))
                {
                    ProtocolHandle = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                    // The log line runs after the ref call, so it shows the device type the call
                    // chose.
                    Logger.ConsoleLog("The -DeviceType == Empty, The selecting -DeviceType = " + DeviceType + " chipset as a default device", LogLevel.Warn);
                }
                else
                {
                    ProtocolHandle = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                    Logger.ConsoleLog("The selecting -DeviceType = " + DeviceType + " chipset as a device.", LogLevel.Info);
                }


                isInitService = devConfigService.InitializeServiceByProtocol(deviceInfo, ProtocolHandle);
            }
            else
            {
                isInitService = devConfigService.InitializeService(deviceInfo);
            }

            return isInitService;
        }

        /// <summary>
        /// Returns true only when the read or write succeeds. errorString also carries a status
        /// message on success, built from the service's ErrorCode and ErrorString.
        /// </summary>
        public bool NVOperations(QutsDevice deviceInfo,
                                 ref string errorString,
                                 string sNVMode,
                                 string sNVItemOrId,
                                 int iSub,
                                 string sValuesList)
        {
            // These checks run before the try block, so the finally cleanup does not run for a
            // null device or an empty protocol list.
            if (deviceInfo == null)
            {
                errorString = "Device Information == Null";

                return false;
            }
            else if (deviceInfo.Protocols.Count == 0)
            {
                errorString = "Protocols found == None";

                return false;
            }

            try
            {

                // The existence check only applies when a device type was supplied. An empty one
                // is resolved later by the fusion path.
                if (string.IsNullOrEmpty(DeviceType) == false)
                {
                    if (deviceInfo.IsDeviceTypeExist(DeviceType) == false)
                    {
                        errorString = "The -DeviceType = " + DeviceType + " not exist, Please try \"PCAT -Devices < Id / Description >\"";

                        return false;
                    }
                }

                if (!IsProtocolReady(deviceInfo))
                {
                    errorString = diagNotReady;

                    return false;
                }

                // READ is the default, so an empty mode carries on as a read.
                NVModes mode = NVModes.READ;

                // No return here. This message stays only if a later step fails to overwrite it,
                // for example when an exception is appended to it in the catch block.
                if (string.IsNullOrEmpty(sNVMode))
                {
                    errorString = "The NV Mode found == None";
                }
                else if (string.Compare(sNVMode.ToUpperInvariant(), "READ") == 0)
                {
                    mode = NVModes.READ;
                }
                else if (string.Compare(sNVMode.ToUpperInvariant(), "WRITE") == 0)
                {
                    mode = NVModes.WRITE;
                }
                else
                {
                    errorString = "Invalid NV mode - " + sNVMode + " found, Please try \"PCAT -help -plugin \"NV Browser\"\".";

                    return false;
                }

                bool isInitService = InitService(deviceInfo);

                if (isInitService)
                {
                    Logger.ConsoleLog("NV mode             - " + mode.ToString());
                    Logger.ConsoleLog("NV item id or name  - " + sNVItemOrId);
                    Logger.ConsoleLog(String.Format("NV subscription id  - {0}", iSub));

                    if (mode == NVModes.READ)
                    {
                        // Asks for decoded output over the DIAG_QSC port type, cast to sbyte as
                        // the call expects. An empty or null result counts as a failed read.
                        string nvData = devConfigService.GetNvItemData(sNVItemOrId, iSub, (sbyte)PORT_TYPE.DIAG_QSC, DeviceConfigService.NvReturnFlags.OutDecoded);

                        if (string.IsNullOrEmpty(nvData))
                        {
                            errorString = string.Format("Failed to read NV - {0}. Status - {1}, Response - {2}",
                                                         sNVItemOrId,
                                                         devConfigService.ErrorCode,
                                                         devConfigService.ErrorString);
                            return false;
                        }

                        Logger.ConsoleLog("NV value - " + nvData);
                        errorString = string.Format("The NV item - {0} read successfully. Status - {1}, Response - {2}",
                                                    sNVItemOrId,
                                                    devConfigService.ErrorCode,
                                                    devConfigService.ErrorString);

                        return true;
                    }
                    else
                    {
                        // A write needs a value list. It is passed on as one string to SetNvItem.
                        if (string.IsNullOrEmpty(sValuesList))
                        {
                            errorString = "The value list found == None or Empty.";

                            return false;
                        }

                        Logger.ConsoleLog("NV value  - " + sValuesList);

                        if (devConfigService.SetNvItem(sNVItemOrId, iSub, sValuesList) == false)
                        {
                            errorString = string.Format("Failed to write NV - {0}. Status - {1}, Response - {2}",
                                                         sNVItemOrId,
                                                         devConfigService.ErrorCode,
                                                         devConfigService.ErrorString);

                            return false;
                        }

                        errorString = string.Format("The NV item - {0} write successfully. Status - {1}, Response - {2}",
                                                    sNVItemOrId,
                                                    devConfigService.ErrorCode,
                                                    devConfigService.ErrorString);

                        return true;
                    }
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}",
                                                deviceInfo?.Description,
                                                devConfigService.ErrorCode,
                                                devConfigService.ErrorString);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Appends the exception text to whatever errorString already holds, which may be
                // null or the empty-mode message.
                errorString = errorString + "\n" + ex.Message;

                return false;
            }
            finally
            {
                // Runs after every return inside the try as well as after exceptions, so the
                // service is torn down even on successful reads and writes.
                devConfigService.DestroyService(deviceInfo);
            }
        }
    }
}
