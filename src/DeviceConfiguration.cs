/*
 * Runs one device configuration job against a QutsDevice through the shared DevConfigService: an
 * xQCN backup or restore, or a CEFS backup. The constructor only captures the job's options.
 * DeviceConfigModeOperations then checks the device and path, waits for the chosen protocol with
 * IsProtocolReady, starts the service with InitService and checks EFS. It runs the operation while
 * a ConsoleThread shows a progress message. DeviceType is shared state: the fusion protocol lookup
 * can fill it in through ref, and later steps see that value.
 */
using System;
using System.Linq;
using Talvavan.CommonUtils;
using Talvavan.Logging;
using System.IO;
using Talvavan.PCATApp.DeviceManagerInterface;
using Talvavan.PCATApp.DeviceConfig;
namespace Talvavan.PCATCli
{
    public class DeviceConfiguration
    {
        private bool reset;
        private bool esnMismatch;
        private bool restoreMultiplexQCNS;

        /// <summary>
        /// Timeout in milliseconds, default 120000. It is cast to int for the restore and backup
        /// calls, so values above int.MaxValue wrap in that cast.
        /// </summary>
        private long timeout;
        private string spc;
        private string filePath;
        /// <summary>
        /// May be null or empty on entry; the fusion lookups take it by ref and can replace it with
        /// the device type they picked.
        /// </summary>
        private string DeviceType;
        /// <summary>
        /// Compared case-insensitively with "Default" and "RF", so the default value "default"
        /// selects the Default filter file.
        /// </summary>
        private string filter;
        /// <summary>
        /// Filter file path passed to every xQCN call; it stays null until an xQCN operation sets
        /// it.
        /// </summary>
        private string QCNFilterFilePath = null;
        private DevConfigService devConfigService = null;
        private DeviceManagerInterface deviceManagerInterface = null;
        private CliConsole cliConsole;
        private const string diagNotReady = "We do not proceed the transcation because of DIAG is not ready.";
        /// <summary>
        /// Progress display: Start is called with a message before each long service call and Stop
        /// after it.
        /// </summary>
        private ConsoleThread consoleThread;

        private string QCNDefaultFilterFileName = "QCN_filter_Default.xml";
        private string QCNRFFilterFileName = "QCN_filter_RF.xml";

        public delegate void XQCNProgress(string stringProgress);

        /// <summary>
        /// Only stores options and fetches the shared console, service and device manager; no
        /// device work happens until DeviceConfigModeOperations. sFilePath may hold several files
        /// separated by ';' for a multi-file restore.
        /// </summary>
        public DeviceConfiguration(string sFilePath, bool bReset = false, bool bESMismatch = false, long lTimeout = 120000, string sSPC = "000000", string sFilter = "default", string sDeviceType = null, bool bRestoreMultiplexQCNS = false)
        {
            this.reset = bReset;
            this.esnMismatch = bESMismatch;
            this.timeout = lTimeout;
            this.spc = sSPC;
            this.filePath = sFilePath;
            this.DeviceType = sDeviceType;
            this.filter = sFilter;
            this.restoreMultiplexQCNS = bRestoreMultiplexQCNS;

            cliConsole = CliConsole.Instance;
            consoleThread = new ConsoleThread();
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
            devConfigService = DevConfigService.Instance;
            deviceManagerInterface = DeviceManagerInterface.Instance;
        }

        /// <summary>
        /// Forwards the callback to the console thread that every operation in this class uses for
        /// progress.
        /// </summary>
        public void SetXQCNProgressCallback(ConsoleThread.ProgressData progressData)
        { 
                consoleThread.SetProgressDataCallback(progressData);
        }
        
        /// <summary>
        /// Returns true when the protocol picked for this device becomes ready. For fusion
        /// devices the protocol handle comes from DeviceType, and DeviceType may be filled in by
        /// that call through ref. Otherwise, or when the returned handle is 0, the first DIAG
        /// protocol is used. Returns false if no protocol matches.
        /// </summary>
        public bool IsProtocolReady(QutsDevice deviceInfo)
        {
            long nProtId = 0;
            if (deviceInfo.IsFusion)
            {
                if (string.IsNullOrEmpty(DeviceType))
                {
                    nProtId = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                }
                else
                {
                    nProtId = deviceInfo.GetProtocolFromDeviceType(ref DeviceType);
                }
            }

            // Only the first matching protocol in list order is waited on. Its result is returned
            // directly, and later protocols are not tried even if that wait returns false.
            foreach (Common.ProtocolInfo protInfo in deviceInfo.Protocols.ToList())
            {
                if (nProtId == 0)
                {
                    if (protInfo.ProtocolType == Common.ProtocolType.DIAG)
                    {
                        return Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE, "",
                                  protInfo.DeviceHandle, protInfo.ProtocolHandle, Common.ProtocolState.PSTATE_READY);
                    }
                }
                else
                {
                    if (nProtId == protInfo.ProtocolHandle)
                    {
                        return Devices.WaitForDevice(DeviceOperation.IS_PROTOCOL_STATE_AVAILABLE, "",
                                   protInfo.DeviceHandle, protInfo.ProtocolHandle, Common.ProtocolState.PSTATE_READY);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For fusion devices the service starts on the protocol picked from DeviceType; otherwise
        /// it starts on the device as a whole. IsProtocolReady runs first and its lookup may
        /// already have filled DeviceType through ref. So the warning branch here only runs if
        /// DeviceType is still empty at this point.
        /// </summary>
        private bool InitService(QutsDevice deviceInfo)
        {
            bool status = false;
            if (deviceInfo.IsFusion)
            {
                long protId = 0;
                if (string.IsNullOrEmpty(this.DeviceType))
                {
                    protId = deviceInfo.GetProtocolFromDeviceType(ref this.DeviceType);
                    Logger.ConsoleLog("Warning: -DeviceType == Empty, The selecting -DeviceType = " + this.DeviceType + " chipset as a default device", LogLevel.Warn);
                }
                else
                {
                    protId = deviceInfo.GetProtocolFromDeviceType(ref this.DeviceType);
                    Logger.ConsoleLog("The selecting -DeviceType = " + this.DeviceType + " chipset as a device.", LogLevel.Info);
                }
                status = this.devConfigService.InitializeServiceByProtocol(deviceInfo, protId);
            }
            else
            {
                status = this.devConfigService.InitializeService(deviceInfo);
            }
            return status;
        }

        /// <summary>
        /// Returns true only when the selected operation succeeded, and sets errorString on every
        /// return, to a completion message or the reason for failure. The checks run in a fixed
        /// order and stop at the first failure: device present, protocols present, file path set,
        /// DeviceType known to the device, protocol ready, service started, EFS ready.
        /// </summary>
        public bool DeviceConfigModeOperations(QutsDevice deviceInfo, ref string errorString, DeviceConfigModes deviceConfigModes = DeviceConfigModes.BACKUP, DeviceConfigTypes deviceConfigTypes = DeviceConfigTypes.XQCN, EFSFileSystem eFSFileSystem = EFSFileSystem.MOBILE)
        {
            // These two checks return before the try, so the finally block's Stop and
            // DestroyService do not run for a missing device or an empty protocol list.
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
                // From here on every return, this one included, passes through the finally block,
                // so DestroyService is called even when the service was never initialized.
                if (string.IsNullOrEmpty(filePath))
                {
                    errorString = "The file path == Null or Empty.";
                    return false;
                }

                if (!string.IsNullOrEmpty(DeviceType))
                {
                    if (!deviceInfo.IsDeviceTypeExist(DeviceType))
                    {
                        errorString = "The -DeviceType = " + DeviceType + " not exist, Please try  \"PCAT -Devices <Device Id or Description>\"";
                        return false;
                    }
                }

                if (!IsProtocolReady(deviceInfo))
                {
                    errorString = diagNotReady;
                    return false;
                }

                bool initServiceStatus = InitService(deviceInfo);
                if (initServiceStatus)
                {
                    bool operationStatus = false;

                    Logger.ConsoleLog("Checking EFS State, Please wait for few moments.", LogLevel.Warn);
                    // A false result ends the job before any file is read or written.
                    if (!this.devConfigService.IsEfsReady(30))
                    {
                        errorString = "EFS State = NOT READY, Please retry a few moments later.";
                        return false;
                    }

                    if (deviceConfigTypes == DeviceConfigTypes.XQCN)
                    {
                        // An unknown filter value does not stop the job: the filter path becomes
                        // an empty string and the operation goes on.
                        if(string.Compare(filter, "Default", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            QCNFilterFilePath = Utils.CheckFile(Path.Combine(Constants.PcatConfigFolder(), QCNDefaultFilterFileName), false);
                        }
                        else if(string.Compare(filter, "RF", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            QCNFilterFilePath = Utils.CheckFile(Path.Combine(Constants.PcatConfigFolder(), QCNRFFilterFileName), false);
                        }
                        else
                        {
                            QCNFilterFilePath = "";
                            Logger.ConsoleLog("Unexpected filter found, set filter = Default", LogLevel.Warn);
                        }
                        Logger.ConsoleLog("xQcn Operation  - " + deviceConfigModes.ToString(), LogLevel.Info);
                        // The SPC is logged as asterisks of the same length, so "000000" logs as
                        // "******" and a null SPC logs nothing after the dash.
                        Logger.ConsoleLog("Spc             - " + new string('*', spc?.Length ?? 0), LogLevel.Info);
                        Logger.ConsoleLog("File Path       - " + filePath, LogLevel.Info);
                        Logger.ConsoleLog("Timeout         - " + timeout.ToString() + "ms", LogLevel.Info);
                        Logger.ConsoleLog("Filter          - " + filter, LogLevel.Info);
                        Logger.ConsoleLog("Reset           - " + reset.ToString(), LogLevel.Info);

                        // Splitting on ';' and dropping empty parts turns "a.xqcn;;b.xqcn;" into
                        // two paths. A path made only of separators leaves the array empty. In the
                        // single-file branches, indexing element 0 then throws, and the catch
                        // turns that into a false result.
                        string[] filePathArray = filePath.Split(';');
                        filePathArray = filePathArray.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                        if (deviceConfigModes == DeviceConfigModes.RESTORE)
                        {
                            Logger.ConsoleLog("Esn mismatch    - " + esnMismatch.ToString(), LogLevel.Info);
                            Logger.ConsoleLog("Multiple xQcns  - " + restoreMultiplexQCNS.ToString(), LogLevel.Info);

                            // Without the multi-file option a restore refuses more than one path.
                            // The backup branch below instead warns and uses the first path.
                            if (!restoreMultiplexQCNS)
                            {
                                if (filePathArray.Length > 1)
                                {
                                    errorString = "The xQcn Operation - " + deviceConfigModes.ToString() + " supported for multiple xQcn files if \"-MULXQCNS\"  true.";
                                    return false;
                                }
                            }

                            if (restoreMultiplexQCNS)
                            {
                                // Files are restored one at a time in list order, and the progress
                                // display restarts for each. The loop stops at the first failure,
                                // so later files are skipped and operationStatus holds the last
                                // file's result. Parts that are only whitespace trim to empty and
                                // are skipped; if every part is skipped, operationStatus stays
                                // false and the job reports failure.
                                for (int i = 0; i < filePathArray.Length; i++)
                                {
                                    filePathArray[i] = filePathArray[i].Trim();
                                    if (string.IsNullOrEmpty(filePathArray[i]))
                                        continue;
                                    Logger.ConsoleLog("Uploading xQcn File - " + filePathArray[i] + "  ", LogLevel.Info);
                                    consoleThread.Start("Please wait, xQcn Operation - " + deviceConfigModes.ToString() + " is in progress.");
                                    operationStatus = this.devConfigService.RestoreQcn(filePathArray[i], spc, esnMismatch, false, (int)timeout, QCNFilterFilePath);
                                    consoleThread.Stop();
                                    Logger.ConsoleLog("Uploaded xQcn File - " + filePathArray[i] + ",  Status - " + operationStatus.ToString().ToUpper(), LogLevel.Info);
                                    if (!operationStatus)
                                        break;
                                }
                            }
                            else
                            {
                                consoleThread.Start("Please wait, xQcn Operation - " + deviceConfigModes.ToString() + " is in progress.");
                                // The single-file path is used untrimmed, unlike the paths in the
                                // multi-file loop.
                                operationStatus = this.devConfigService.RestoreQcn(filePathArray[0], spc, esnMismatch, false, (int)timeout, QCNFilterFilePath);
                                consoleThread.Stop();
                            }
                        }
                        else // if backup
                        {
                            if(filePathArray.Length > 1)
                            {
                                Logger.ConsoleLog("xQcn Operation - " + deviceConfigModes.ToString() + " not supported for multiple xQcn files.", LogLevel.Warn);
                                Logger.ConsoleLog("xQcn Operation - " + deviceConfigModes.ToString() + " selected the path - " + filePathArray[0], LogLevel.Info);
                            }
                            consoleThread.Start("Please wait, xQcn Operation - " + deviceConfigModes.ToString() + " is in progress.");
                            operationStatus = this.devConfigService.BackupQcn(filePathArray[0], spc, false, (int)timeout, QCNFilterFilePath);
                            consoleThread.Stop();
                        }

                        // A reboot failure is only logged; the job still returns true because the
                        // xQCN operation itself succeeded.
                        if (operationStatus)
                        {
                            if (reset)
                            {
                                Logger.ConsoleLog(string.Format("Resetting the device - {0}, DeviceMode - {1}" , deviceInfo.Description, deviceInfo.DeviceMode), LogLevel.Info);
                                if (!deviceManagerInterface.RebootDevice(deviceInfo))
                                {
                                    Logger.ConsoleLog("Failed to reset the device - " + deviceInfo?.Description, LogLevel.Error);
                                }
                                else
                                {
                                    Logger.ConsoleLog("Succeeded to reset the device - " + deviceInfo?.Description + ".", LogLevel.Info);
                                }
                            }
                            errorString = "The xQcn Operation - " + deviceConfigModes.ToString() + " completed on the device";
                            return true;
                        }
                        else
                        {
                            // The message carries the service's ErrorCode and ErrorString, so in a
                            // multi-file restore they come from the file that failed.
                            errorString = "Failed xQcn Operation - " + deviceConfigModes.ToString() + ". ErrorCode - " + devConfigService.ErrorCode.ToString() + ", ErrorString - " + this.devConfigService.ErrorString;
                        }
                        return false;
                    }
                    else if (deviceConfigTypes == DeviceConfigTypes.CEFS)
                    {
                        Logger.ConsoleLog("CEFS Operation   - " + deviceConfigModes.ToString(), LogLevel.Info);
                        Logger.ConsoleLog("File System Type - " + eFSFileSystem.ToString(), LogLevel.Info);
                        Logger.ConsoleLog("File Path        - " + filePath, LogLevel.Info);
                        if (deviceConfigModes == DeviceConfigModes.RESTORE)
                        {
                            errorString = "The CEFS Operation - " + deviceConfigModes.ToString() + " not supported.";
                            return false;
                        }
                        consoleThread.Start("Please wait, CEFS Operation - " + deviceConfigModes.ToString() + " is in progress.");
                        // CEFS backup receives filePath as given, without the ';' splitting or
                        // trimming used for xQCN.
                        operationStatus = this.devConfigService.CefsBackup(filePath, eFSFileSystem);
                        consoleThread.Stop();
                        if (operationStatus)
                            errorString = "The CEFS Operation - " + deviceConfigModes.ToString() + " completed on the device";
                        else
                            errorString = "Failed CEFS Operation - " + deviceConfigModes.ToString() + ". ErrorCode - " + devConfigService.ErrorCode.ToString() + ", ErrorString - " + this.devConfigService.ErrorString;
                        return operationStatus;
                    }
                    else
                    {
                        errorString = "Invalid Device Config Type found, Please try \"PCAT -help -plugin DC\".";
                        return false;
                    }
                }
                else
                {
                    errorString = string.Format("Failed to initialize device config service the device - {0}. Status - {1}, Response - {2}",
                         deviceInfo?.Description, this.devConfigService.ErrorCode, this.devConfigService.ErrorString);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // The exception message is appended to errorString as it stood, which is the
                // caller's incoming value unless an earlier line in this call already set it.
                errorString = errorString + "\n" + ex.Message;
                return false;
            }
            finally
            {
                // Stopping again here covers an exception thrown while the progress display was
                // running. DestroyService runs whether the job succeeded, failed or threw.
                consoleThread.Stop();
                this.devConfigService.DestroyService(deviceInfo);
            }
        }
    }
}
