/*
 * Wraps the device manager singleton to find connected devices, pick one by description,
 * parenthesised ID, serial or ADB serial, and change its mode. Lookups either wait for the device
 * list to fill or trigger a refresh of the list directly, then read the shared static
 * DeviceManagerInterface.Devices list. The WaitForDevice poller backs both device selection and
 * DIAG protocol readiness before a chip name is queried. Reset, Crash and Edl first read the
 * device mode, then drive the matching service: a plain reboot, the image management service, or
 * the diag service. Each mode change initialises its service, acts, and then destroys it.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading;
using Talvavan.Logging;
using Talvavan.PCATApp.DeviceManagerInterface;
using Talvavan.PCATApp.ImageManagement;
using Talvavan.PCATApp.DeviceDiagService;
using Common;
using Talvavan.CommonUtils;
using System.Linq;
using System.Linq.Expressions;

namespace Talvavan.PCATCli
{
    /// <summary>
    /// Constructing an instance throws when the device manager singleton reports an error, so
    /// callers must be ready for that before using any lookup.
    /// </summary>
    public class Devices
    {
        private DeviceManagerInterface deviceManagerInterface;
        /// <summary>
        /// Filled by GetClients on each lookup, and kept only so it can be passed by reference.
        /// </summary>
        private List<string> clientNames;
        private CliConsole cliConsole;

        public Devices()
        {
            clientNames = new List<string>();
            cliConsole = CliConsole.Instance;
            // Hands the console's current colours to the CLI console, presumably so later coloured
            // output can restore them.
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
            deviceManagerInterface = DeviceManagerInterface.Instance;
            // A null singleton skips the error check, but later calls still dereference the field.
            if (deviceManagerInterface != null)
            {
                if (deviceManagerInterface.Response.ErrorCode != (short)ErrorCodes.SUCCESS)
                {
                    throw new Exception(deviceManagerInterface.Response.ErrorString);
                }
            }
            // The event is static, so every new instance adds its own handler, and each EFS-ready
            // message is logged once per live instance.
            DeviceCallbackServices.OnEfsReadyEvent += OnEfsReadyEvent;
        }

        private void OnEfsReadyEvent(string message)
        {
            // Null messages are logged as an empty string rather than passed through.
            string msg = message == null ? String.Empty : message;
            Logger.ConsoleLog(msg, LogLevel.Warn, null, true);
        }

        private bool IsTalvavanDevice(QutsDevice qutsDevice)
        {
            // Returns true when at least one protocol has a known type. A device with no
            // protocols, or only Unknown ones, returns false.
            if (qutsDevice != null && qutsDevice.Protocols != null && qutsDevice.Protocols.Any(
                    x => x.ProtocolType != ProtocolType.Unknown))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// With the default of 5, the loop runs for i = 1..4 and sleeps 3 s each time, so the
        /// caller is blocked for about 12 seconds.
        /// </summary>
        private void DeviceScanning(int secondsToWait = 5)
        {
            Logger.ConsoleLog("Searching devices in Device Manager, please wait for a moment...");

            for (int i = 1; i < secondsToWait; i++)
            {
                Thread.Sleep(3 * 1000);
            }
        }

        public List<QutsDevice> GetDevices(ref string errorString)
        {
            // When GetClients returns 1, the method waits for the background scan to fill the
            // list. For any other return, it runs the refresh-timer callback at once with a null
            // state.
            if (deviceManagerInterface.GetClients(ref clientNames) == 1)
            {
                DeviceScanning();
            }
            else
            {
                deviceManagerInterface.OnQutsDeviceListRefreshTimer(null);
            }

            // Reads the shared static list that the scan or the refresh fills, not a copy made by
            // this method.
            List<QutsDevice> Devices = DeviceManagerInterface.Devices;

            if (Devices.Count == 0)
            {
                // On no devices, errorString is set and an empty list is returned, never null, so
                // callers can iterate without a null check.
                errorString = string.Format("Device found in Device Manager == None");
                return new List<QutsDevice> { };
            }

            // Cleared on success so that a caller reusing the same string does not see an older
            // error.
            errorString = string.Empty;
            return Devices;
        }

        /// <summary>
        /// Polls the shared device list about once a second until the condition holds or the
        /// elapsed-seconds component passes 30. Only IS_DEVICE_READY and
        /// IS_PROTOCOL_STATE_AVAILABLE are checked.
        /// </summary>
        public static bool WaitForDevice(DeviceOperation deviceOperation,
            string deviceIdOrDescription = "", long deviceHandle = 0L, long protocolHandle = 0L, ProtocolState protocolState = default(ProtocolState))
        {
            Talvavan.Logging.Logger.LogInfo("Performing the " + deviceOperation.ToString());
            var timePoint = DateTime.Now;
            // TimeSpan.Seconds is the seconds component of the elapsed time, so the loop ends once
            // it reaches 31.
            while (DateTime.Now.Subtract(timePoint).Seconds <= 30)
            {
                List<QutsDevice> devices = DeviceManagerInterface.Devices;
                // An empty list counts as "not yet", not as failure, so startup delays of the
                // device manager are waited out.
                if (devices.Count <= 0)
                {
                    Talvavan.Logging.Logger.LogInfo("Device List is Empty.");
                    Thread.Sleep(1000);
                    continue;
                }
                if (deviceOperation == DeviceOperation.IS_DEVICE_READY)
                {
                    // ToList takes a snapshot so that the shared list can change while it is being
                    // iterated.
                    foreach (var tDev in devices.ToList())
                    {
                        // Matches in four ways, all ignoring case: the whole description, the
                        // first word-character token inside parentheses (for "Phone (A1B2)" that
                        // is "A1B2"), the serial number, or the ADB serial.
                        if (string.Compare(tDev.Description, deviceIdOrDescription, StringComparison.OrdinalIgnoreCase) == 0 || 
                            string.Compare(deviceIdOrDescription, Regex.Match(tDev.Description, @"(?<=\()\w+(?=\))", RegexOptions.IgnorePatternWhitespace).Value,
                                StringComparison.OrdinalIgnoreCase) == 0 ||
                            string.Compare(tDev.SerialNumber, deviceIdOrDescription, StringComparison.OrdinalIgnoreCase) == 0 ||
                            string.Compare(tDev.AdbSerialNumber, deviceIdOrDescription, StringComparison.OrdinalIgnoreCase) == 0)
                            return true;
                    }
                    Thread.Sleep(1000);
                    continue;
                }
                // Succeeds only when both handles match and the protocol has reached exactly the
                // requested state. If no state is passed, the default ProtocolState value is the
                // target.
                if (deviceOperation == DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE)
                {
                    var dev = devices.ToList().Where(device =>
                        device.DeviceHandle == deviceHandle).FirstOrDefault();
                    if (dev != null)
                    {
                        var protocol = dev.Protocols.ToList().Where(p =>
                            p.ProtocolHandle == protocolHandle).FirstOrDefault();
                        if (protocol != null &&
                            protocol.ProtocolState == protocolState)
                        {
                            return true;
                        }
                    }
                    Thread.Sleep(1000);
                    continue;
                }
            }
            return false;
        }

        /// <summary>
        /// Same selection rules as WaitForDevice, plus a default pick: an empty or blank ID selects
        /// the only device, and fails when there are several. Returns null with errorString set on
        /// any failure.
        /// </summary>
        public QutsDevice GetDevice(ref string errorString, string deviceIdOrDescription)
        {
            if (deviceManagerInterface.GetClients(ref clientNames) == 1)
            {
                if (!string.IsNullOrWhiteSpace(deviceIdOrDescription))
                    Logger.ConsoleLog("Searching device - " + deviceIdOrDescription + " in Device Manager");
                else
                    Logger.ConsoleLog("Searching device in Device Manager");
                // The wait's result is ignored. The list is read again below, and the match
                // decides the outcome.
                WaitForDevice(DeviceOperation.IS_DEVICE_READY, deviceIdOrDescription);
            }
            else
            {
                deviceManagerInterface.OnQutsDeviceListRefreshTimer(null);
            }

            List<QutsDevice> Devices = DeviceManagerInterface.Devices;

            if (Devices.Count == 0)
            {
                // The message names the requested device only when one was given.
                if (string.IsNullOrWhiteSpace(deviceIdOrDescription))
                    errorString = string.Format("No Device found in Device Manager");
                else
                    errorString = string.Format("Device - " + deviceIdOrDescription + " not found in Device Manager");
                return null;
            }

            if (string.IsNullOrWhiteSpace(deviceIdOrDescription))
            {
                // A blank ID with several devices is refused rather than guessing. For example,
                // two devices attached and no ID gives null and the "More than one device"
                // message.
                if (Devices.Count > 1)
                {
                    errorString = string.Format("More than one device found in Device Manager, Please specify device.");
                    return null;
                }

                Logger.ConsoleLog("Selected the default Device - " + Devices[0].Description);
                return Devices[0];
            }

            // The first device that matches in list order wins. Later devices with the same
            // description or serial are never returned.
            foreach (QutsDevice queryDevice in Devices)
            {
                // Unlike WaitForDevice, a serial or ADB serial is compared only when it is
                // non-empty, so an empty serial cannot match an empty query.
                if (string.Compare(queryDevice.Description, deviceIdOrDescription, StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(deviceIdOrDescription, Regex.Match(queryDevice.Description, @"(?<=\()\w+(?=\))", RegexOptions.IgnorePatternWhitespace).Value,
                                StringComparison.OrdinalIgnoreCase) == 0 ||
                    ((string.IsNullOrEmpty(queryDevice.SerialNumber) == false && string.Compare(deviceIdOrDescription, queryDevice.SerialNumber, StringComparison.OrdinalIgnoreCase) == 0)) ||
                    ((string.IsNullOrEmpty(queryDevice.AdbSerialNumber) == false && string.Compare(deviceIdOrDescription, queryDevice.AdbSerialNumber, StringComparison.OrdinalIgnoreCase) == 0)))
                {
                    errorString = "";
                    return queryDevice;
                }
            }

            errorString = string.Format("Device - " + deviceIdOrDescription + " not found in Device Manager");
            return null;
        }

        /// <summary>
        /// Relies on GetDevice for selection and its error text. A null result means errorString
        /// already explains why.
        /// </summary>
        public List<ProtocolInfo> GetProtocols(ref string errorString, string
            deviceIdOrDescription)
        {
            QutsDevice queryDevice = GetDevice(ref errorString, deviceIdOrDescription);

            if (queryDevice == null)
            {
                return null;
            }

            // A device with an empty protocol list is a failure here, reported with the caller's
            // ID in the message.
            if (queryDevice.Protocols.Count == 0)
            {
                errorString = "Unable to find the protocols for the " + deviceIdOrDescription + ".";
                return null;
            }

            errorString = "";
            // Returns the device's own protocol list object, so changes made by the caller affect
            // that device.
            return queryDevice.Protocols;
        }

        /// <summary>
        /// Returns "" for a missing device or description, and also "" when the description has no
        /// parenthesised token, since a failed Regex.Match has an empty Value.
        /// </summary>
        public string GetDeviceId(QutsDevice qutsDevice)
        {
            if (qutsDevice == null || String.IsNullOrEmpty(qutsDevice.Description))
            {
                return "";
            }

            return Regex.Match(qutsDevice.Description, @"(?<=\()\w+(?=\))", RegexOptions.IgnorePatternWhitespace).Value;
        }

        /// <summary>
        /// Any exception from releasing the client is logged and swallowed, so shutdown code can
        /// call this without a try block.
        /// </summary>
        public void DisposeQutsClient()
        {
            try
            {
                if (deviceManagerInterface != null)
                {
                    deviceManagerInterface.DisposeQutsClient();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Turns the manager's mode into display text. Every mode that is not listed, including
        /// NORMAL itself, is shown as "NORMAL".
        /// </summary>
        public string GetDeviceMode(QutsDevice qutsDevice)
        {
            switch (deviceManagerInterface.GetDeviceMode(qutsDevice))
            {
                case DeviceMode.CRASHED:
                    return "CRASHED";

                case DeviceMode.EDL:
                    return "EDL";

                case DeviceMode.EFS_SYNC:
                    return "EFS SYNC";
            }
            return "NORMAL";
        }

        /// <summary>
        /// Fills the device's ProtocolMap from chip name to DIAG protocol handle, and changes and
        /// returns the same object that was passed in.
        /// </summary>
        public QutsDevice UpdateDeviceType(QutsDevice qutsDevice)
        {
            string chipName;
            // Iterates a copy of the protocol list, because each DIAG protocol can block for up to
            // about 30 seconds in WaitForDevice.
            foreach (ProtocolInfo deviceProtocol in qutsDevice.Protocols.ToList())
            {
                // No protocolState is given, so the wait succeeds only when the protocol reaches
                // the default ProtocolState value. Protocols that never do are skipped after the
                // timeout.
                if (deviceProtocol.ProtocolType == ProtocolType.DIAG &&
                    WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE,
                    deviceHandle: deviceProtocol.DeviceHandle,
                    protocolHandle: deviceProtocol.ProtocolHandle))
                {
                    chipName = CommonUtils.Utils.ExecuteQutsRpc(() =>
                        deviceManagerInterface.DeviceManagerService.getChipName(
                            deviceProtocol.DeviceHandle,
                            deviceProtocol.ProtocolHandle), true);
                    // Empty chip names are not recorded. If two protocols report the same chip,
                    // the later one's handle replaces the earlier one.
                    if (string.IsNullOrEmpty(chipName) == false)
                    {
                        qutsDevice.ProtocolMap[chipName] = deviceProtocol.ProtocolHandle;
                    }
                }
            }
            return qutsDevice;
        }

        /// <summary>
        /// Returns true only when the chosen reset path reports success. errorString holds either
        /// the success text or the failure prefix followed by the reason.
        /// </summary>
        public bool Reset(QutsDevice qutsDevice, ref string errorString)
        {
            bool bRetValue = false;
            // Starts as a failure prefix so that every failure branch below only has to append its
            // reason.
            errorString = "Failed to reset the device - " + qutsDevice.Description + ", Error - ";

            try
            {
                DeviceMode mode = deviceManagerInterface.GetDeviceMode(qutsDevice);

                // if mode is normal
                if (mode == DeviceMode.NORMAL)
                {
                    // In normal mode a plain reboot through the device manager is enough. Any
                    // other mode (crashed, EDL, EFS sync, ...) goes through the image management
                    // service.
                    bRetValue = deviceManagerInterface.RebootDevice(qutsDevice, 0);
                    if (!bRetValue)
                    {
                        errorString += deviceManagerInterface.Response.ErrorString;
                    }
                }
                else
                {
                    ImgManagementService imageService = ImgManagementService.Instance;
                    // The service is destroyed only after a successful initialise, and whether or
                    // not the reset worked. A failed initialise leaves nothing to destroy.
                    if (imageService.InitializeService(qutsDevice))
                    {
                        bRetValue = imageService.ResetDevice(qutsDevice, 0);
                        if (!bRetValue)
                        {
                            errorString += imageService.Response.ErrorString;
                        }
                        imageService.DestroyService(qutsDevice);
                    }
                    else
                    {
                        errorString += imageService.Response.ErrorString;
                    }
                }

                // On success the whole message is replaced, dropping the failure prefix.
                if (bRetValue)
                    errorString = "Successfully reset the device - " + qutsDevice.Description + ".";
            }
            catch (Exception exp)
            {
                // Exception text is appended to the failure prefix rather than replacing it.
                errorString += exp.Message;
                Logger.LogException(exp, "Exception in Reset()");
                bRetValue = false;
            }
            return bRetValue;
        }

        /// <summary>
        /// Refuses devices already crashed or in EDL, reporting that in errorString and returning
        /// false. Otherwise it uses the diag service to force a crash.
        /// </summary>
        public bool Crash(QutsDevice qutsDevice, ref string errorString)
        {
            bool bRetValue = false;
            errorString = "Failed to crash the device - " + qutsDevice.Description + ", Error - ";

            try
            {
                DeviceMode mode = deviceManagerInterface.GetDeviceMode(qutsDevice);

                if (mode == DeviceMode.CRASHED)
                {
                    errorString = "The Device - " + qutsDevice.Description + "  is already in Crash state";
                }
                else if (mode == DeviceMode.EDL)
                {
                    errorString = "The Device - " + qutsDevice.Description + "  is already in EDL state. Please reset the device and perform -MODE CRASH.";
                }
                else
                {
                    DeviceDiagService deviceDiagService = DeviceDiagService.Instance;

                    // When the diag service is already initialised, it is used as it is.
                    bRetValue = deviceDiagService.isDiagServiceInitialized;
                    // When the service is not initialised, it first waits up to 30 (passed to
                    // WaitForServiceAvailable) for the diag service. On timeout it returns false
                    // with its own message, not the prefixed one.
                    if (!deviceDiagService.isDiagServiceInitialized)
                    {
                        if (!deviceManagerInterface.WaitForServiceAvailable(qutsDevice, "Diag Service", 30))
                        {
                            errorString = "Diag service not available for device - " + qutsDevice.Description;
                            return bRetValue;
                        }

                        // Fusion devices need a specific DIAG protocol: the first one whose
                        // description, in upper case, contains MDM, SDX or SURF. Other devices let
                        // the service choose.
                        if(qutsDevice.IsFusion)
                        {
                            ProtocolInfo diagProtocol = null;
                            foreach (ProtocolInfo protocol in qutsDevice.Protocols)
                            {
                                if (protocol.ProtocolType == ProtocolType.DIAG)
                                {
                                    if (!string.IsNullOrWhiteSpace(protocol.Description) &&
                                        (protocol.Description.ToUpper().Contains("MDM") ||
                                        protocol.Description.ToUpper().Contains("SDX")||
                                        protocol.Description.ToUpper().Contains("SURF")))
                                    {
                                        diagProtocol = protocol;
                                        break;
                                    }
                                }
                            }
                      
                            // With no such protocol, bRetValue stays false, so the failure branch
                            // below appends the service's error text after this message.
                            if (diagProtocol == null)
                            {
                                errorString += "No Diag protocol found on the device";
                            }
                            else
                            {
                                bRetValue = deviceDiagService.InitializeServiceByProtocol(qutsDevice, diagProtocol.ProtocolHandle);
                            }
                            
                        }
                        else
                        {
                            bRetValue = deviceDiagService.InitializeService(qutsDevice);
                        }
                        
                    }

                    // get the dev type whether it is  remote or local fusion 
                    if (!bRetValue)
                    {
                        errorString += deviceDiagService.ErrorString;
                    }
                    else
                    {
                        // The second argument sent to ForceCrash depends on the device type.
                        // Fusion LA and WP devices get 0x10, and all other cases get 0x00.
                        if (qutsDevice.IsFusion)
                        {
                            DeviceTypes dType = qutsDevice.GetDeviceType();
                            if ( dType == DeviceTypes.LA || dType == DeviceTypes.WP)
                                bRetValue = deviceDiagService.ForceCrash(qutsDevice, 0x10, 0x00);
                            else //for others LE and WM
                                bRetValue = deviceDiagService.ForceCrash(qutsDevice, 0x00, 0x00);

                        }
                        else
                            bRetValue = deviceDiagService.ForceCrash(qutsDevice, 0x00, 0x00);

                        if (!bRetValue)
                        {
                            errorString += deviceDiagService.ErrorString;
                        }
                        // The diag service is destroyed after any crash attempt, including one
                        // that reused a service that was already initialised. A later call must
                        // then initialise it again.
                        deviceDiagService.DestroyService(qutsDevice);
                        if (bRetValue)
                            errorString = "Successfully crashed the device - " + qutsDevice.Description + ".";
                    }
                }

            }
            catch (Exception exp)
            {
                errorString += exp.Message;
                Logger.LogException(exp, "Exception in Crash()");
                bRetValue = false;
            }
            return bRetValue;
        }

        /// <summary>
        /// Refuses devices that are crashed, already in EDL, or in EFS sync, reporting that in
        /// errorString and returning false. Otherwise it asks the image management service to force
        /// EDL.
        /// </summary>
        public bool Edl(QutsDevice qutsDevice, ref string errorString)
        {
            bool bRetValue = false;
            errorString = "Failed device - " + qutsDevice.Description + " to EDL mode, Error - ";

            try
            {
                DeviceMode mode = deviceManagerInterface.GetDeviceMode(qutsDevice);

                if (mode == DeviceMode.CRASHED)
                {
                    errorString = "The Device - " + qutsDevice.Description + " is already in Crash state. Please reset the device and perform -MODE EDL";

                }
                else if (mode == DeviceMode.EDL)
                {
                    errorString = "The Device - " + qutsDevice.Description + "  is already in EDL state.";

                }
                else if (mode == DeviceMode.EFS_SYNC)
                {
                    errorString = "The Device - " + qutsDevice.Description + "  is already in Efs Sync state. Please reset the device and perform -MODE EDL.";
                }
                else
                {
                    ImgManagementService imageService = ImgManagementService.Instance;

                    // Same initialise, act, destroy sequence as the non-normal path in Reset:
                    // destroy runs only when initialise succeeded.
                    if (imageService.InitializeService(qutsDevice))
                    {
                        bRetValue = imageService.ForceToEdl(qutsDevice);
                        if (!bRetValue)
                        {
                            errorString += imageService.Response.ErrorString;
                        }
                        imageService.DestroyService(qutsDevice);
                    }
                    else
                    {
                        errorString += imageService.Response.ErrorString;
                    }
                    if (bRetValue)
                        errorString = "Successfully forced the device - " + qutsDevice.Description + " to EDL mode.";
                }
            }
            catch (Exception exp)
            {
                // Unlike Reset and Crash, the exception message replaces errorString, so the
                // "Failed device" prefix is lost here.
                errorString = exp.Message;
                Logger.LogException(exp, "Exception in Edl()");
                bRetValue = false;
            }
            return bRetValue;
        }
    }
}
