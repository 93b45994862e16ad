using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Common;

using Talvavan.Logging;
using Talvavan.CommonUtils;
using Talvavan.PCATApp.ADBService;
using Talvavan.PCATApp.ImageManagement;
using Talvavan.PCATApp.DeviceManagerInterface;

#pragma warning disable 1591
namespace Talvavan.PCATCli
{

    /// <summary>
    /// Collects crash memory dumps from a device in one of two modes. In single mode it checks the
    /// state and collects once. In monitor mode it reacts to QUTS events. For devices where
    /// IsFusion is set, it can also reset the device and pull the 9K dumps through ADB.
    /// </summary>
    internal class CrashCollection
    {
        public delegate void CrashDumpProgress(string progressMsg, int progressPercentage);
        
        /// <summary>
        /// Constructor - 1
        /// </summary>
        public CrashCollection()
        {
            // With this constructor, reset is true, monitor and both skip flags are false,
            // uniqueTs is false, and QUTS events are not subscribed.
            dumpDir = "";
            reset = true;

            // Create the initial thread state
            consoleThread       = new ConsoleThread();

            // Get the Image Management Service, Adb Manager and Device Management Interface instance.
            imgManagementService        = ImgManagementService.Instance;
            DeviceManagerService        = Talvavan.PCATApp.DeviceManagerInterface.DeviceManagerInterface.Instance;
            AdbService                  = AdbManager.Instance;

            // Subscribe for Device Management Events
            DeviceCallbackServices.OnDeviceServiceEvent += OnDeviceCrashed;

            // Console write
            cliConsole = CliConsole.Instance;
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
        }

        /// <summary>
        /// Monitor mode crash collection callback
        /// </summary>
        private void OnDeviceCrashed (string serviceName, long eventId, string eventDescription)
        {
            try
            {
                // RFS dump progress
                if (eventId == ImgManagementService.DumpProgressEventId)
                {  
                    // Takes the first run of digits in the description, e.g. "progress 42%" gives
                    // "42". With no digits the string is empty, and with a value too large for an
                    // int TryParse fails. In both cases nothing is reported.
                    string percentStr = Regex.Match(eventDescription, @"\d+").Value;

                    int percentValue = 0 ;
                    if (Int32.TryParse(percentStr, out percentValue))
                    {
                        if (!string.IsNullOrEmpty(percentStr))
                        {
                            string msg = "The memory dump is in progress " + percentStr + "%";
                            // If SetCrashDumpProgressCallback was never called, this throws
                            // NullReferenceException. The exception is caught below and written
                            // only to debug output.
                            crashDumpProgressDelegate.Invoke(msg, percentValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// A null argument is ignored, and any previously set callback stays in place.
        /// </summary>
        public void SetCrashDumpProgressCallback (CrashDumpProgress crashDumpProgress)
        {
            if (crashDumpProgress != null)
            {
                crashDumpProgressDelegate = crashDumpProgress;
            }
        }

        /// <summary>
        /// Constructor - 2
        /// </summary>
        /// <param name="stringDumpDir"></param>
        /// <param name="boolReset"></param>
        /// <param name="boolSkip8k"></param>
        /// <param name="boolSkip9K"></param>
        /// <param name="boolMonitor"></param>
        public CrashCollection(string stringDumpDir, bool boolReset, bool boolSkip8k, bool boolSkip9K, bool boolUniqueTs,                       
                               bool boolMonitor = false)
        {
            // In monitor mode this constructor also subscribes to QUTS events so that crashes
            // trigger collection automatically.
            dumpDir = stringDumpDir;
            reset   = boolReset;
            monitor = boolMonitor;
            skip8k  = boolSkip8k;
            skip9k  = boolSkip9K;
            uniqueTs = boolUniqueTs;

            // Create the initial thread state
            consoleThread = new ConsoleThread();

            // Get the Image Management Service, Adb Manager and Device Management Interface instance.
            imgManagementService        = ImgManagementService.Instance;
            DeviceManagerService        = Talvavan.PCATApp.DeviceManagerInterface.DeviceManagerInterface.Instance;
            AdbService                  = AdbManager.Instance;

            // Subscribe for Device Management Events
            DeviceCallbackServices.OnDeviceServiceEvent += OnDeviceCrashed;

            // In command line onwards we are not relaying on PCAT to handle Device Management events. This will cause multiple
            // calls from OnQutsEvent and conflicting results (say - reset device and wait for device). So the CLI client in this
            // case handles the Device Management
            if (monitor)
                Talvavan.PCATApp.DeviceManagerInterface.DeviceManagerInterface.QUTSEvent += new EventHandler<QutsEventArgs>(OnQutsEvent);

            // Console write
            cliConsole = CliConsole.Instance;
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
        }

        /// <summary>
        /// Monitor mode device management callback
        /// </summary>
        private void OnQutsEvent(Object sender, QutsEventArgs e)
        {
            // Auto mode is set and the device is crash state.
            try
            {
                // Fires on any Connected event, or on a refresh from the Image Management Service
                // with the device in CRASHED mode. In either case collection starts only once that
                // service is initialized for the device.
                if (e.QutsRefreshStatus == QutsRefreshStatus.Connected ||
                    (e.QutsRefreshStatus == QutsRefreshStatus.Refreshed && e.Service.Equals("Image Management Service") && e.Device.DeviceMode == DeviceMode.CRASHED))
                {
                    if (e.Device.IsServiceInitialized("Image Management Service"))
                    {
                        Logger.ConsoleLog("Detected crash state of the device - " + e.Device.Description + ".");

                        // Event is trigger when the crash state is detected. So call the StartMemoryDumpCollection ()
                        DoMemoryDumpCollection(e.Device);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in OnQutsEvent");
            }
        }

        /// <summary>
        /// Monitor mode memory dump collection (sample implementation for auto memory dump collection)
        /// </summary>
        /// <param name="errorString"></param>
        /// <returns></returns>
        public bool InvokeMonitorMemoryDumpCollection(ref string errorString)
        {
            // Blocks on the console thread event until Release is called, and then always returns
            // true.
            Logger.ConsoleLog("Started monitor auto memory dump collection");

            // Wait for event to happen
            consoleThread.Wait();

            return true;
        }  

        /// <summary>
        /// Async method to collect memory dump
        /// </summary>
        /// <param name="qutsDevice"></param>
        private async void DoMemoryDumpCollection(QutsDevice qutsDevice)
        {
            // Runs collection off the event thread because the method is async void. Each call
            // has its own errorMessage.
            string errorMessage = string.Empty;
            var result = await Utils.ExecuteAsTaskAsync<bool>(() => StartMemoryDumpCollection(qutsDevice, ref errorMessage));

            // Log the results.
            Logger.ConsoleLog("Status    - " + result.ToString().ToUpper(), result? LogLevel.Info : LogLevel.Error);
            Logger.ConsoleLog("Response  - " + errorMessage, result ? LogLevel.Info : LogLevel.Error);
        }

        /// <summary>
        /// Sets the Console Thread progress delegate for displaying progress
        /// </summary>
        public void SetProgressCallback (ConsoleThread.ProgressData progressData)
        {
            consoleThread.SetProgressDataCallback(progressData);
        }

        /// <summary>
        /// To cross check - device is crash or not
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="errorString"></param>
        /// <returns></returns>
        public bool CollectMemoryDump(QutsDevice deviceInfo, ref string errorString)
        {
            // Validate parameters.
            if (deviceInfo == null)
            {
                errorString = "Device Information == Null";
                return false;
            }

            // Validate parameters.
            if (deviceInfo.Protocols.Count == 0)
            {
                // The checks run in order: null device, no protocols, no Sahara protocol (single
                // mode only). Each failure sets errorString and returns false.
                errorString = "Protocols found == None";
                return false;
            }

            // Check whether the device is crash state or is ready for auto memory dump collection.
            if (!monitor && deviceInfo.Protocols.All(p => p.ProtocolType != ProtocolType.Sahara))
            {
                errorString = "Sahara protocol not found in the device, please check device crashed or not";
                return false;
            }

            // Check the mode
            if (monitor)
            {
                // AUTO
                if (deviceInfo.Protocols.All(p => p.ProtocolType != ProtocolType.Sahara))
                {
                    consoleThread.Start("Waiting for crash state of the device.");
                    consoleThread.Wait();
                }
                else
                {
                    Logger.ConsoleLog("Device - " + deviceInfo.Description + " already in crash state, collecting memory dump", LogLevel.Warn);
                }
                // Returns true without collecting. Collection in monitor mode comes from
                // OnQutsEvent.
                return true;
            }
            else // SINGLE
            {
                // In single mode the service is initialized for each call and destroyed on every
                // path that follows a successful initialization.
                if (imgManagementService.InitializeService(deviceInfo) == true)
                {
                    // Get the device mode.
                    var deviceMode = imgManagementService.GetDeviceMode(deviceInfo);

                    // Only VPCrash counts as crash state; any other mode aborts the collection.
                    if (deviceMode != ImageManagementService.DeviceImageMode.VPCrash)
                    {
                        errorString = string.Format("Device not found in crash state, Device Mode - {0}", deviceMode);

                        // release client
                        imgManagementService.DestroyService(deviceInfo);
                        return false;
                    }

                    bool result = false;
                    // Start memory dump collection
                    result = StartMemoryDumpCollection(deviceInfo, ref errorString);
                    // The service is destroyed whether or not the collection succeeded.
                    imgManagementService.DestroyService(deviceInfo);

                    return result;
                }
                else
                {
                    errorString = string.Format("Failed to initialize image management service the device - {0}. " +
                                                  "Status - {1}, Response - {2}", deviceInfo?.Description,
                                                  imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                }
            }
            return false;
        }

        /// <summary>
        /// The folder under which each collection makes its device folder.
        /// </summary>
        public void SetDumpDir(string stringDumpDir)
        {
            dumpDir = stringDumpDir;
        }

        public void SetReset(bool boolReset)
        {
            reset = boolReset;
        }

        public void SetMonitor(bool boolMonitor)
        {
            monitor = boolMonitor;
        }

        /// <summary>
        /// Start memory dump collection
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="errorString"></param>
        /// <returns></returns>
        private bool StartMemoryDumpCollection(QutsDevice deviceInfo, ref string errorString)
        {
            bool result = false;
            // Each collection builds its own path from the configured folder.
            string dumpDir = this.dumpDir;
            // The folder name is SerialNumber, or else AdbSerialNumber, uppercased; if both are
            // blank it is "UNKNOWN".
            string deviceSpecificDir = !string.IsNullOrWhiteSpace(deviceInfo.SerialNumber) ? deviceInfo.SerialNumber.ToUpper() :
                                       !string.IsNullOrWhiteSpace(deviceInfo.AdbSerialNumber) ? deviceInfo.AdbSerialNumber.ToUpper() : "UNKNOWN";

            // Construct the file path based on the device serial number requirements - 3681_8K and 3681_9K
            string dump9K = string.Empty;

            // For example D:\dumps becomes D:\dumps\ABC on every call.
            if (string.IsNullOrWhiteSpace(dumpDir))
            {
                dumpDir = Constants.DefaultMemDumpPath(deviceSpecificDir);
            }
            else
            {
                // Append serial number at the end.
                dumpDir = Path.Combine(dumpDir , deviceSpecificDir);
            }

            // Create subfolder to store memory dumps based on the timestamp.
            if (uniqueTs)
            {
                // Uses local time at one-second resolution, so two collections within the same
                // second share a folder.
                dumpDir = Path.Combine(dumpDir, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            }

            // Flush white spaces
            dumpDir = dumpDir.Trim();

            // In case of Fusion, the 9K memory dump is saved in the sub directory <devicename>_9K.
            if (deviceInfo.IsFusion)
            {
                // The 8K and 9K subfolders are siblings under the device folder. Only the 8K
                // directory is created below.
                dump9K = Path.Combine(dumpDir, "9K");
                dumpDir = Path.Combine(dumpDir, "8K");
            }

            // Create directory to store the memory dumps
            if (Utils.CreateDirectory(dumpDir) == false)
            {
                errorString = "Failed to create memory dump directory - " + dumpDir;
                return false;
            }

            // Log the configuration
            Logger.ConsoleLog("Memory dump Path               - " + dumpDir);
            Logger.ConsoleLog("Reset device                   - " + reset.ToString().ToUpper());
            Logger.ConsoleLog("Skip 8K memory dump collection - " + skip8k.ToString().ToUpper());
            Logger.ConsoleLog("Skip 9K memory dump collection - " + skip9k.ToString().ToUpper());
            Logger.ConsoleLog("Unique timestamped folder      - " + uniqueTs.ToString().ToUpper());
            Logger.ConsoleLog("Is Fusion Device               - " + deviceInfo.IsFusion.ToString().ToUpper());

            // When skip8k is true, result stays false and errorString keeps whatever value the
            // caller passed in, and the reset message below then prints that value.
            if (skip8k == false)
            {
                Logger.ConsoleLog("Downloading 8K memory dump from the device - " + deviceInfo.Description + " is in progress..., " +
                                "Please wait for completion");
                
                // Start memory dump collection.
                result = imgManagementService.StartDumpCollection(deviceInfo, dumpDir);
                if (result == false)
                {
                    errorString = string.Format("Failed to download 8K memory dump from the device - {0}. " +
                                                 "Status - {1}, Response - {2}", deviceInfo?.Description,
                                                 imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                    return result;
                }
                else
                {
                    errorString = "Downloaded 8K memory dump from the device - " + deviceInfo.Description;
                }
            }

            // Reset device
            if (reset)
            {
                // In single mode a newline is written first so that this message starts on a fresh
                // line.
                if (!monitor) 
                    Logger.ConsoleLog("", LogLevel.Info, null, false);

                Logger.ConsoleLog(errorString +", resetting device now");

                result = imgManagementService.ResetDevice(deviceInfo, 0);
                if (result == false)
                {
                    errorString = string.Format("Failed to reset the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description,
                                                 imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                    return result;
                }
                else
                {
                    errorString = "Successfully reset the device - " + deviceInfo?.Description;

                    // 9K dumps are collected only on a Fusion device after a successful reset with
                    // skip9k false. With reset false, no 9K dumps are collected.
                    if (deviceInfo.IsFusion)
                    {
                        if (!skip9k)
                        {
                            Logger.ConsoleLog(errorString + ", Waiting for Adb Service for 9K memory dump.");

                            // Wait for Adb Service
                            DeviceManagerService.WaitForServiceAvailable(deviceInfo, "ADB Service", 60);

                            // QGDP downloads the 9K memory dumps in the background using ADB (usually under C:\Users\<user name>\Talvavan\QGDP\memorydump folder)
                            // and calls the ADB service - RetrieveMemoryDump() to pull memory dumps from QGDP folder to the specified folder.
                            result = AdbService.AwaitForAdbDevice(deviceInfo, 60);
                            // The return value of WaitForServiceAvailable is not checked; only the
                            // result of AwaitForAdbDevice, with its 60 argument, decides whether
                            // to continue.
                            if (result == false)
                            {
                                errorString = "Adb Service is not available.";
                                return result;
                            }

                            Logger.ConsoleLog("Downloading 9K memory dumps from device - " + deviceInfo.Description + " is in progress..., " +
                                "Directory - " + dump9K);

                            result = AdbService.RetrieveTombstones(deviceInfo, dump9K);

                            if (result == false)
                            {
                                errorString = string.Format("Failed to download 9K memory dumps from the device - {0}. " +
                                                            "Status - {1}, Response - {2}", deviceInfo.Description,
                                                            AdbService.Response.ErrorCode, AdbService.Response.ErrorString);
                                return result;
                            }
                            else
                            {
                                errorString = "Downloaded 9K memory dump from the device - " + deviceInfo.Description;

                            }
                        }
                    }
                }
            }
            // Returns false when neither the 8K download nor the reset ran.
            return result;
        }

        /// <summary>
        /// Dump path
        /// </summary>
        private string dumpDir;

        /// <summary>
        /// Reset after memory dump collection
        /// </summary>
        private bool reset;

        /// <summary>
        /// Use monitor mode for collecting memory dumps
        /// If this option is specified device will wait for crash state to start collecting memory dumps. Runs as a 
        /// daemon process. Goto -> Image management service -> Wait for read state -> Wait for crash state -> Available memory dump in the device.
        /// Initiate the memory dump collection.
        /// </summary>
        private bool monitor;

        /// <summary>
        /// To skip 8K memory dump collection
        /// </summary>
        private bool skip8k;

        /// <summary>
        /// To skip 9K memory dump collection
        /// </summary>
        private bool skip9k;

        /// <summary>
        /// Store memory dumps in unique timestamped folder
        /// </summary>
        private bool uniqueTs;

        /// <summary>
        /// Image management service
        /// </summary>
        private ImgManagementService imgManagementService;

        /// <summary>
        /// Adb manager service.
        /// </summary>
        private AdbManager AdbService;

        /// <summary>
        /// Device manager service - We required only WaitForServiceAvailable ()
        /// </summary>
        private Talvavan.PCATApp.DeviceManagerInterface.DeviceManagerInterface DeviceManagerService;

        /// <summary>
        /// Console thread
        /// </summary>
        private ConsoleThread consoleThread;

        CrashDumpProgress crashDumpProgressDelegate;

        private CliConsole cliConsole;
    }
}
#pragma warning restore 1591
