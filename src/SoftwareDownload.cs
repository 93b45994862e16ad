/*
 * Runs command-line device software jobs: sending a Firehose XML, creating a digest build for VIP
 * download, flattening a meta build to disk, and writing a build to a device either over Firehose
 * or by a Sahara flashless load. The constructor stores the command-line options in fields and
 * resolves the memory type enum once. Each public operation checks those fields, fills a
 * DownloadBuildOptions object or drives a MetaBuild, and calls the image management or device
 * manager service. Every operation returns a bool and puts its success or failure text in a ref
 * errorString. Long calls run between StartThread and StopThread, which repeat a wait message on a
 * worker thread; percentage events from the device service go to the build progress callback,
 * labeled with downloadOption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;

using Common;
using Talvavan;
using Talvavan.CommonUtils.MetaBuild;
using Talvavan.EmergencyDownload;
using Talvavan.Logging;
using Talvavan.CommonUtils;
using Talvavan.EmergencyDownload.Tools;
using ImageManagementService = Talvavan.PCATApp.ImageManagement.ImgManagementService;
using Talvavan.PCATApp.DeviceManagerInterface;
using Talvavan.PCATApp.ImageManagement;

namespace Talvavan.PCATCli
{
    /// <summary>
    /// One instance holds the options for one command-line run. Some operations fill in defaults on
    /// the fields themselves: imagePath in SendFirehoseXml and DownloadBuild, and outBuildPath in
    /// DigestBuild. A later call on the same instance therefore sees the value an earlier call
    /// chose.
    /// </summary>
    public class SoftwareDownload
    {
        #region Constructors

        /// <summary>
        /// Static, so it is shared by every instance. Progress events from the device service are
        /// then handled one at a time, even when several SoftwareDownload objects are subscribed to
        /// the same static event.
        /// </summary>
        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// Copies each option into its field as given, with two exceptions. The memory type text is
        /// also resolved to an enum value. bOffline is not stored: when it is true, the service
        /// singletons are not fetched and the device event is not subscribed. imgManagementService
        /// and deviceManagerService then stay null; FlattenBuild is the operation that uses neither
        /// of them.
        /// </summary>
        public SoftwareDownload(string stringBuildPath,
            string stringMemoryType,
            string stringProgrammerPath = "",
            string stringProductFlavor = "",
            string stringImagePath = "",
            string stringRemoteEFSSync = "",
            bool boolSkipSahara = false,
            bool boolReset = true,
            bool boolErasePartitions = true,
            int valMode = 0,
            string stringChainedDigest = "",
            string stringSignedDigest = "",
            bool boolUfsProv = false,
            string stringUfsProcXml = "",
            string sendXml = "",
            bool boolReadImages = false,
            string stringRawProgXml = "",
            string stringPatchProgXml = "",
            string stringOutBuildPath = "",
            bool bOffline = false,
            int slot = 0)
        {
            buildPath = stringBuildPath;
            programmerPath = stringProgrammerPath;
            strMemoryType = stringMemoryType;
            productFlavor = stringProductFlavor;
            imagePath = stringImagePath;
            remoteEFSSync = stringRemoteEFSSync;
            skipSahara = boolSkipSahara;
            reset = boolReset;
            erasePartitions = boolErasePartitions;
            validationMode = valMode;
            chainedDigest = stringChainedDigest;
            signedDigest = stringSignedDigest;
            ufsProv = boolUfsProv;
            ufsProvXml = stringUfsProcXml;
            sendFirehoseXml = sendXml;
            readImages = boolReadImages;
            rawProgXml = stringRawProgXml;
            patchProgXml = stringPatchProgXml;
            outBuildPath = stringOutBuildPath;
            Slot = slot;

            // Takes the first enum name that contains the given text, ignoring case, so the order
            // of the enum's members decides when several names match. With no match the field
            // keeps its default enum value. An empty string matches the first name, because every
            // string contains the empty string.
            foreach (string memoryType in Enum.GetNames(typeof(ImageManagementService.MemoryType)))
            {
                if (memoryType.ToUpper().Contains(stringMemoryType.ToUpper()))
                {
                    this.memoryType = (ImageManagementService.MemoryType)Enum.Parse(typeof(ImageManagementService.MemoryType), memoryType);
                    break;
                }
            }

            cliConsole = CliConsole.Instance;
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);

            if (bOffline == false)
            {
                imgManagementService = ImageManagementService.Instance;
                deviceManagerService = DeviceManagerInterface.Instance;
                // The handler is attached to a static event, so it receives whatever progress the
                // device service reports. It forwards that progress through
                // buildDownloadProgressDelegate, which has to be set with
                // SetBuildDownloadProgressCallback first. Otherwise the forwarding call throws,
                // and the handler's catch block logs the exception.
                DeviceCallbackServices.OnDeviceServiceEvent += new DeviceCallbackServices.OnDeviceServiceEventDelegate(OnDeviceServiceEventDiscovery);
            }

            // Starts empty. DownloadBuild sets it to "Flash Download" or "Flashless Download" just
            // before the transfer, so progress messages name the operation that is running.
            downloadOption = string.Empty;
        }
        #endregion

        #region Private Members
        private string buildPath;
        private string programmerPath;
        private string strMemoryType;
        /// <summary>
        /// Enum value resolved from strMemoryType in the constructor. strMemoryType is kept as
        /// well, because the operations test that text for blank input and echo it in logs.
        /// </summary>
        private ImageManagementService.MemoryType memoryType;
        private bool skipSahara;
        private bool reset;
        private bool erasePartitions;
        private string productFlavor;
        private string imagePath;
        private bool readImages;
        private string remoteEFSSync = string.Empty;
        /// <summary>
        /// Raw integer from the command line. It is compared with
        /// ImageManagementService.ValidationMode values and cast to that enum when the download
        /// options are built.
        /// </summary>
        private int validationMode;
        private string chainedDigest = string.Empty;
        private string signedDigest = string.Empty;
        private const string chainedDigestFileName = "ChainedTableOfDigests.bin";
        private const string signedDigestFileName = "DigestsToSign.bin.mbn";
        private string ufsProvXml = string.Empty;
        private bool ufsProv;
        private string sendFirehoseXml = string.Empty;
        private string rawProgXml = string.Empty;
        private string patchProgXml = string.Empty;
        private string outBuildPath = string.Empty;
        /// <summary>
        /// Memory slot copied into every DownloadBuildOptions object this class builds.
        /// </summary>
        private int Slot;


        private CliConsole cliConsole;
        private ImageManagementService imgManagementService;
        private DeviceManagerInterface deviceManagerService;
        /// <summary>
        /// Optional callbacks set through the two Set...Callback methods. downloadProgressDelegate
        /// receives the repeating wait message from the worker thread;
        /// buildDownloadProgressDelegate receives the percentage messages.
        /// </summary>
        private DownloadProgress downloadProgressDelegate = null;
        private BuildDownloadProgress buildDownloadProgressDelegate = null;
        /// <summary>
        /// thread runs DoProgressCallback, and bIsRunning is its stop flag. The flag is volatile so
        /// the worker's loop sees the false written by StopThread on the calling thread.
        /// </summary>
        Thread thread = null;
        volatile bool bIsRunning = false;
        private string downloadOption = string.Empty;

        #endregion

        #region Public Members

        public delegate void DownloadProgress(string progressMsg);

        public delegate void BuildDownloadProgress(string progressMsg, int progressPercentage);

        /// <summary>
        /// True only when both digest paths are non-blank. If just one is given, DownloadBuild runs
        /// a normal download: it neither checks the digest files nor passes them on.
        /// </summary>
        public bool IsVipDownload
        {
            get
            {
                return !(string.IsNullOrWhiteSpace(chainedDigest) || string.IsNullOrWhiteSpace(signedDigest));
            }
        }
        #endregion

        #region Callback Methods

        /// <summary>
        /// Only descriptions that end in a percent sign are treated as progress. The sign is
        /// removed, the rest is trimmed, converted to float and truncated to int, so " 42.7%" gives
        /// 42. A zero result is dropped, so "0.5%" is never forwarded. Any exception in the handler
        /// is logged and not passed back to the raiser of the event.
        /// </summary>
        private void OnDeviceServiceEventDiscovery(string serviceName, long eventId, string eventDescription)
        {
            try
            {
                lock (SyncRoot)
                {
                    // The pattern is anchored to the end of the string, so "50% done" is ignored
                    // while "50%" passes.
                    if (StringUtils.IsMatch(eventDescription, @"(%$)", RegexOptions.IgnoreCase))
                    {
                        eventDescription = eventDescription.Replace("%", "");
                        int percentage = (int)eventDescription.Trim().NumericConversion<string, float>();

                        if (percentage != 0)
                        {
                            Logger.LogDebug(string.Format("Software Download Option - {0}, Percentage - {1}", downloadOption, percentage));
                            // For downloadOption "Flash Download" and a value of 42, the text is
                            // "The Flash Download is in progress 42%".
                            string progressMsg = "The " + downloadOption + " is in progress " + percentage + "%";
                            buildDownloadProgressDelegate(progressMsg, percentage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SoftwareDownload.OnDeviceServiceEventDiscovery()");
            }
        }

        /// <summary>
        /// Does the same forwarding as the event handler, but for a label and percentage passed in
        /// directly. It accepts only the two labels that DownloadBuild assigns to downloadOption,
        /// and it skips a percentage of zero.
        /// </summary>
        private void OnSoftwareDownloadProgress(string option, int percentage)
        {
            if (!string.IsNullOrWhiteSpace(option) &&
                (option.Equals("Flash Download") || option.Equals("Flashless Download")) &&
                percentage != 0)
            {
                Logger.LogDebug(string.Format("Software Download Option - {0}, Percentage - {1}", option, percentage));
                string progressMsg = "The " + option + " is in progress " + percentage + "%";
                buildDownloadProgressDelegate(progressMsg, percentage);
            }
        }

        /// <summary>
        /// Sets the download progress callback event.
        /// </summary>
        /// <PPArchive>False</PPArchive>
        /// <param name="downloadProgress">The download progress.</param>
        public void SetDownloadProgressCallback(DownloadProgress downloadProgress)
        {
            // A null argument is ignored, so any callback set earlier stays in place.
            if (downloadProgress != null)
            {
                downloadProgressDelegate = downloadProgress;
            }
        }

        /// <summary>
        /// Sets the build download progress callback.
        /// </summary>
        /// <PPArchive>False</PPArchive>
        /// <param name="buildDownloadProgress">The build download progress.</param>
        public void SetBuildDownloadProgressCallback(BuildDownloadProgress buildDownloadProgress)
        {
            // A null argument is ignored, so any callback set earlier stays in place.
            if (buildDownloadProgress != null)
            {
                buildDownloadProgressDelegate = buildDownloadProgress;
            }
        }

        /// <summary>
        /// Does the progress callback.
        /// </summary>
        /// <PPArchive>False</PPArchive>
        /// <param name="stringMsg">The string MSG.</param>
        private void DoProgressCallback(string stringMsg)
        {
            // Runs on the worker thread and sends the same message every 100 ms until StopThread
            // clears bIsRunning. StartThread prefixes the message with a carriage return, so a
            // console callback redraws one line instead of adding new ones. With no callback set,
            // the method returns at once and the thread ends.
            if (downloadProgressDelegate != null)
            {
                while (bIsRunning)
                {
                    downloadProgressDelegate(stringMsg);
                    Thread.Sleep(100);
                }
            }
        }

        private void StartThread(string stringMsg)
        {

            // A new Thread is made on each call. Every call site in this class pairs it with a
            // StopThread call before the next StartThread.
            thread = new Thread(() => DoProgressCallback("\r" + CliConsole.ConstSpace + stringMsg));

            if (thread != null)
            {
                // The flag is set before Start so the new thread's loop runs at least once. If it
                // were set after Start, the loop could still read the false left by the previous
                // StopThread and exit at once.
                bIsRunning = true;
                thread.Start();
            }
        }

        private void StopThread()
        {
            // Does nothing unless the worker is alive, which lets each public operation call it
            // again in its finally block after a normal-path call. Join waits out the worker's
            // current 100 ms sleep. The empty console line then moves later output below the
            // redrawn progress line.
            if (thread != null && thread.IsAlive)
            {
                bIsRunning = false;
                thread.Join();
                thread.Abort();
                Logger.ConsoleLog("", LogLevel.Info, null, false);
            }
        }

        #endregion

        #region Public Methods
        /// <param name="deviceInfo"></param>
        /// <param name="errorString"></param>
        /// <returns></returns>
        public bool SendFirehoseXml(QutsDevice deviceInfo, ref string errorString)
        {
            // Checks, in order, the device, its protocol list, the -SendXml file, the programmer
            // file and the memory type text. The first failure returns false with errorString
            // naming it. Past the checks, errorString is set on success as well as on failure.
            bool bResult = false;
            try
            {
                if (deviceInfo == null)
                {
                    errorString = "Device information not found in PCAT/QUTS";
                    return bResult;
                }

                if (deviceInfo.Protocols.Count == 0)
                {
                    errorString = "Protocols found in the device = None";
                    return bResult;
                }

                if (string.IsNullOrWhiteSpace(sendFirehoseXml) || !Utils.IsFileExists(sendFirehoseXml))
                {
                    errorString = string.Format("PCATCli parameter, -SendXml = Empty/Not Exists");
                    return bResult;
                }

                if (string.IsNullOrWhiteSpace(programmerPath) || !Utils.IsFileExists(programmerPath))
                {
                    errorString = string.Format("PCATCli parameter, -DeviceProg = Empty/Not Exists");
                    return bResult;
                }

                if (string.IsNullOrWhiteSpace(strMemoryType))
                {
                    errorString = string.Format("PCATCli parameter, -MemoryType = Empty/Null");
                    return bResult;
                }

                // With no image path given, the method uses a folder under the PCAT temp folder.
                // The folder name is the serial number (or the ADB serial when that is null), then
                // an underscore, then a yyyyddMM-HHmmss timestamp, which puts the day before the
                // month. The path is stored in the imagePath field, so a later call on this
                // instance reuses it.
                if (string.IsNullOrWhiteSpace(imagePath))
                {
                    imagePath = System.IO.Path.Combine(Talvavan.CommonUtils.Constants.PcatTempFolder(), (deviceInfo.SerialNumber?.ToUpper() ?? deviceInfo.AdbSerialNumber?.ToUpper()) + "_" + DateTime.Now.ToString(@"yyyyddMM-HHmmss"));
                }

                // A missing folder is created. If creation fails, the call ends before any device
                // work starts.
                if (!Utils.IsDirectoryExists(imagePath))
                {
                    Logger.ConsoleLog("Read image path - " + imagePath + " not an exist, creating it now", LogLevel.Warn);
                    if (!Utils.CreateDirectory(imagePath))
                    {
                        errorString = string.Format("Failed  to create read image path - " + imagePath);
                        return bResult;
                    }
                }

                //create EDMA options
                ImageManagementService.DownloadBuildOptions downloadOptions = new ImageManagementService.DownloadBuildOptions();

                downloadOptions.FirehoseProgPath = programmerPath;
                downloadOptions.ReadImagesPath = imagePath;
                downloadOptions.MemoryType = memoryType;
                // The XML travels as EdmaPath. The software path passed to FlashBuildDownload
                // below is only the root of the system drive ("/" on Linux), not a build folder.
                downloadOptions.EdmaPath = sendFirehoseXml;
                downloadOptions.ResetAfterDownload = reset;
                downloadOptions.Slot = Slot;

                // DestroyService is reached only after InitializeService succeeds. The worker is
                // stopped right after FlashBuildDownload returns, so the result lines that follow
                // are not mixed with the repeating wait message.
                if (imgManagementService.InitializeService(deviceInfo))
                {
                    Logger.ConsoleLog("=====: Sending Firehose XML with below parameters :=====");
                    Logger.ConsoleLog("Device Description      - " + deviceInfo.Description);
                    Logger.ConsoleLog("Device Programmer       - " + downloadOptions.FirehoseProgPath);
                    Logger.ConsoleLog("Memory Type             - " + string.Format("{0}", downloadOptions.MemoryType));
                    Logger.ConsoleLog("Firehose XML            - " + downloadOptions.EdmaPath);
                    Logger.ConsoleLog("Reset Device            - " + reset.ToString().ToUpper());
                    Logger.ConsoleLog("Memory Slot             - " + string.Format("{0}", downloadOptions.Slot));
                    
                    if (!string.IsNullOrWhiteSpace(imagePath))
                        Logger.ConsoleLog("Read Image Path         - " + downloadOptions.ReadImagesPath);

                    StartThread("Sending Firehose XML, please wait for a moment...");


                    bResult = imgManagementService.FlashBuildDownload(deviceInfo, Path.GetPathRoot(Utils.IsLinuxOS ? "/" : Environment.SystemDirectory), downloadOptions);

                    StopThread();

                    if (bResult)
                    {
                        errorString = string.Format("Firehose XML sent successfully to the device - " + deviceInfo.Description);
                    }
                    else
                    {
                        // On failure, the service's Response gives the status code and text.
                        // GetSuggestion maps that text to advice, which is printed as a warning
                        // when it is not blank.
                        errorString = string.Format("Failed to send Firehose XML to the device - {0}. Status - {1}, Response - {2}", deviceInfo.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                        string suggestion = imgManagementService.GetSuggestion(imgManagementService.Response.ErrorString);
                        if (!string.IsNullOrWhiteSpace(suggestion))
                            Logger.ConsoleLog("[Suggestion]: " + suggestion, LogLevel.Warn);
                    }

                    imgManagementService.DestroyService(deviceInfo);
                }
                 else
                    errorString = string.Format("Failed to initialize image management service on the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
            }
            catch (Exception ex)
            {
                // The exception message goes on a new line after whatever errorString already
                // held. bResult stays as it was, so it is true only if FlashBuildDownload had
                // already returned true before the exception.
                errorString += "\n" + ex.Message;
            }
            finally
            {
                StopThread();
            }

            return bResult;
        }

        /// <param name="errorString"></param>
        /// <returns></returns>
        public bool DigestBuild (ref string errorString)
        {
            // Builds a digest build for VIP download from a flat build folder. The folder's
            // rawprogram and patch XML files, the programmer and the option fields go to
            // CreateDigestForVipDownload, which writes its output to outBuildPath. A meta build is
            // refused with an error.
            try
            {
                BuildDownloadInfo buildObj = null;
                FileInfo fileInfo = null;

                // File.GetAttributes throws when the path does not exist; the catch block then
                // returns false with the exception message appended. A path to a file, not a
                // folder, is refused here.
                FileAttributes fileAttr = File.GetAttributes(buildPath);

                if ((fileAttr & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    errorString = "BuildDownload Path/Directory - " + buildPath + " not exists";
                    return false;
                }

                // A given outBuildPath is created. Otherwise the field is set to buildPath, so the
                // digest output lands in the build folder itself, and the field keeps that value
                // for later calls.
                if (!string.IsNullOrWhiteSpace(outBuildPath))
                {
                    if (!Utils.CreateDirectory(outBuildPath))
                    {
                        errorString = "Failed to create output build directory - " + outBuildPath;
                        return false;
                    }
                }
                else
                {
                    outBuildPath = buildPath;
                }

                fileInfo = new FileInfo(buildPath);
                // BuildDownloadInfo classifies the path. Its BuildDownloadType, BuildType and
                // BuildParameter drive the logging and the branches below.
                buildObj = new BuildDownloadInfo(fileInfo);

                Logger.ConsoleLog("=====:  Build Infomation  :=====");
                Logger.ConsoleLog("BuildDownload Type               - " + buildObj.BuildDownloadType.ToString());
                Logger.ConsoleLog("Build Type                       - " + buildObj.BuildType.ToString());
                Logger.ConsoleLog("BuildDownload Path/File          - " + buildObj.BuildParameter.Path);
                Logger.ConsoleLog(string.Format("BuildDownload Path/File exists   - {0}", buildObj.BuildParameter.Exists));

                if (!buildObj.BuildParameter.Exists)
                {
                    errorString = "BuildDownload Path/File - " + buildObj.BuildParameter.Path + " not exists";
                    return false;
                }

                #region Meta Build
                // Only BuildType picks the branch here: MetaBuild is refused, FlatBuild goes on,
                // and any other type goes to the final else.
                if (buildObj.BuildType == BuildType.MetaBuild)
                {
                    errorString = "Invalid build type - " + buildObj.BuildType.ToString() + " for flatbuild - " + buildObj.BuildParameter.Path;
                    return false;
                }
                #endregion Meta Build
                else if (buildObj.BuildType == BuildType.FlatBuild)
                {
                    Logger.ConsoleLog("FlatBuild Path - " + buildObj.BuildParameter.Path);
                    Logger.ConsoleLog("Getting device programmer file from flatbuild location");

                    FileInfo deviceProgrammerFileInfo = null;
                    string strDeviceProgrammerPath = string.Empty;

                    // An explicit -DeviceProg path takes priority. Otherwise the image management
                    // service is asked for a programmer inside the flat build folder.
                    if (!string.IsNullOrEmpty(programmerPath))
                    {
                        deviceProgrammerFileInfo = new System.IO.FileInfo(programmerPath);
                    }
                    else
                    {
                        strDeviceProgrammerPath = imgManagementService.GetDeviceProgrammerFromFlatBuild(buildObj.BuildParameter.Path);
                        deviceProgrammerFileInfo = new FileInfo(strDeviceProgrammerPath);
                    }

                    // A programmer path, given or found, that is not on disk ends the call here,
                    // before any digest work begins.
                    if (deviceProgrammerFileInfo == null)
                    {
                        errorString = "Failed to get device programmer file from " + buildPath;
                        return false;
                    }
                    else if (!deviceProgrammerFileInfo.Exists)
                    {
                        errorString = "Device programmer file - " + deviceProgrammerFileInfo.FullName + " not exist";
                        return false;
                    }

                    Logger.ConsoleLog("Device Programmer file - " + deviceProgrammerFileInfo.FullName);

                    ImageManagementService.DownloadBuildOptions downloadOptions = new ImageManagementService.DownloadBuildOptions();

                    List<FileInfo> rawProgramFiles = new List<FileInfo>();
                    List<FileInfo> patchFiles = new List<FileInfo>();

                    downloadOptions.PatchXmlList = new List<string>();
                    downloadOptions.RawXmlList = new List<string>();

                    // Only top-level files whose names start with rawprogram or patch and end in
                    // .xml are collected; subfolders are not searched. Each path is rebuilt from
                    // the folder and file name and checked again, and a missing file stops the
                    // method. If nothing matches, the lists stay empty and the digest call still
                    // runs with them.
                    rawProgramFiles = Directory.GetFiles(buildObj.BuildParameter.Path, "rawprogram*.xml", System.IO.SearchOption.TopDirectoryOnly).Select(x => new FileInfo(x)).ToList();
                    patchFiles = Directory.GetFiles(buildObj.BuildParameter.Path, "patch*.xml", System.IO.SearchOption.TopDirectoryOnly).Select(x => new FileInfo(x)).ToList();

                    downloadOptions.RawXmlList.Clear();

                    foreach (FileInfo item in rawProgramFiles)
                    {
                        string xmlFilePath = Path.Combine(buildObj.BuildParameter.Path, Path.GetFileName(item.ToString()));

                        if (!Utils.IsFileExists(xmlFilePath))
                        {
                            errorString = "Raw Program file - " + item.ToString() + " not exists";
                            return false;
                        }

                        Logger.LogDebug("Adding raw program file - " + xmlFilePath + " to RawXmlList");
                        downloadOptions.RawXmlList.Add(xmlFilePath);
                    }

                    downloadOptions.PatchXmlList.Clear();

                    foreach (FileInfo item in patchFiles)
                    {
                        string xmlFilePath = Path.Combine(buildObj.BuildParameter.Path, Path.GetFileName(item.ToString()));


                        if (!Utils.IsFileExists(xmlFilePath))
                        {
                            errorString = "Patch Program file - " + item.ToString() + " not exists";
                            return false;
                        }

                        Logger.LogDebug("Adding patch program file - " + xmlFilePath + " to PatchXmlList");
                        downloadOptions.PatchXmlList.Add(xmlFilePath);
                    }

                    // Erase, reset, memory type and slot come straight from the fields.
                    // SkipSahara, ValidationMode and ReadImages are not set for the digest build.
                    downloadOptions.Erase = erasePartitions;
                    downloadOptions.FirehoseProgPath = deviceProgrammerFileInfo.FullName;
                    downloadOptions.MemoryType = memoryType;
                    downloadOptions.ResetAfterDownload = reset;
                    downloadOptions.Slot = Slot;

                    Logger.ConsoleLog("=====: Creating digest build with below parameters :=====");
                    Logger.ConsoleLog("Build Path              - " + buildPath);
                    Logger.ConsoleLog("Device Programmer       - " + downloadOptions.FirehoseProgPath);
                    Logger.ConsoleLog("Memory Type             - " + downloadOptions.MemoryType.ToString().ToUpper());
                    Logger.ConsoleLog("Reset                   - " + downloadOptions.ResetAfterDownload.ToString().ToUpper());
                    Logger.ConsoleLog("Erase                   - " + downloadOptions.Erase.ToString().ToUpper());
                    Logger.ConsoleLog("Memory Slot             - " + string.Format("{0}", downloadOptions.Slot));
                    Logger.ConsoleLog("Digest Build Location   - " + outBuildPath);
                    Logger.ConsoleLog("Raw Program             - " + string.Join(";", downloadOptions.RawXmlList));
                    Logger.ConsoleLog("Patch Program           - " + string.Join(";", downloadOptions.PatchXmlList));

                    // The worker repeats the wait message while CreateDigestForVipDownload runs
                    // and is stopped before the result is checked. A failure reports the device
                    // manager service's Response code and text.
                    StartThread("Please wait, creating digest build for Vip Download ...");
                    bool bResult = deviceManagerService.CreateDigestForVipDownload(buildObj.BuildParameter.Path, downloadOptions, outBuildPath);
                    StopThread();


                    if (!bResult)
                    {
                        errorString = string.Format("Failed to create digest build. Status - {0}, Response - {1}", deviceManagerService.Response.ErrorCode, deviceManagerService.Response.ErrorString);
                        return false;
                    }

                    errorString = "Successfully created digest build for Vip Download - " + outBuildPath;
                    return true;
                }
                else
                {
                    // Reached for a BuildType that is neither MetaBuild nor FlatBuild.
                    errorString = "Invalid download build type - " + buildObj.BuildDownloadType.ToString() + " for flatbuild - " + buildObj.BuildParameter.Path;
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorString += "\n" + ex.Message;
                return false;
            }
            finally
            {
                StopThread();
            }
        }

        /// <param name="errorString"></param>
        /// <returns></returns>
        public bool FlattenBuild(ref string errorString)
        {
            // Turns a meta build into a flat build on disk without using a device. It checks the
            // inputs, reads the meta build through MetaBuild.ReadMeta and finds a device
            // programmer. It then calls FlattenMetaBuild with outBuildPath, or with a default
            // folder when outBuildPath is blank.
            try
            {
                BuildDownloadInfo buildObj = null;
                FileInfo fileInfo = null;

                // This attribute test is the reverse of DigestBuild's: a folder path is refused
                // and only a file path goes on. A path that does not exist makes GetAttributes
                // throw, and the catch block reports it.
                FileAttributes fileAttr = File.GetAttributes(buildPath);

                if ((fileAttr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    errorString = "BuildDownload Path/File - " + buildPath + " not exists";
                    return false;
                }

                fileInfo = new FileInfo(buildPath);
                buildObj = new BuildDownloadInfo(fileInfo);

                Logger.ConsoleLog("=====:  Build Infomation  :=====");
                Logger.ConsoleLog("BuildDownload Type             - " + buildObj.BuildDownloadType.ToString());
                Logger.ConsoleLog("Build Type                     - " + buildObj.BuildType.ToString());
                Logger.ConsoleLog("BuildDownload Path/File        - " + buildObj.BuildParameter.Path);
                Logger.ConsoleLog(string.Format("BuildDownload Path/File exists - {0}", buildObj.BuildParameter.Exists));

                if (!buildObj.BuildParameter.Exists)
                {
                    errorString = "BuildDownload Path/File - " + buildObj.BuildParameter.Path + " not exists";
                    return false;
                }

                // Two checks must both pass: BuildDownloadType must be FlatBuild and BuildType
                // must be MetaBuild. Any other combination ends in one of the two else branches
                // below with an error.
                if (buildObj.BuildDownloadType == BuildDownloadType.FlatBuild)
                {
                    // Only blank memory type text is refused here. The enum value used later is
                    // the one the constructor resolved from that text.
                    if (string.IsNullOrEmpty(strMemoryType))
                    {
                        errorString = "Memory Type = None, it required for FLATBUILD and METABUILD";
                        return false;
                    }

                    FileInfo deviceProgrammerFileInfo = null;
                    string localFlatBuildFolder = outBuildPath;

                    #region Meta Build
                    if (buildObj.BuildType == BuildType.MetaBuild)
                    {
                        if (string.IsNullOrEmpty(productFlavor))
                        {
                            errorString = "Flavor = None, it required for METABUILD. Please check Product Flavor from contents.xml";
                            return false;
                        }

                        Logger.ConsoleLog("=====:  MetaBuild Infomation  :=====");
                        Logger.ConsoleLog("BuildDownload Path - " + buildObj.BuildParameter.Path);
                        Logger.ConsoleLog("Memory Type        - " + strMemoryType);
                        Logger.ConsoleLog("Product Flavor     - " + productFlavor);

                        Logger.ConsoleLog("Getting Metabuild information from contents.xml");

                        // The worker shows a wait message while ReadMeta runs. It is stopped as
                        // soon as the meta build has been read, before any further console output.
                        StartThread("Please wait, we are getting info from Metabuild...");

                        MetaBuild metaBuild = new MetaBuild(buildObj.BuildParameter.Path);

                        metaBuild.ReadMeta();

                        string flavor = productFlavor.ToLower();
                        // The memory type text is taken from the enum name: the part after the
                        // last underscore, lower-cased, so a name "X_Y" gives "y". A name without
                        // an underscore is lower-cased whole. The text is empty when the meta
                        // build lists no storage types. The flavor is the given flavor,
                        // lower-cased.
                        string memoryType = (metaBuild.StorageTypes.Count > 0) ? this.memoryType.ToString().Split('_').LastOrDefault().ToLower() : string.Empty;

                        if (metaBuild != null)
                        {
                            StopThread();

                            Logger.ConsoleLog("MetaBuild - " + metaBuild.MetaBuildPath);

                            string strDeviceProgrammerPath = string.Empty;

                            // A given programmer must exist. Otherwise GetDeviceProgrammerFile
                            // looks one up by the derived memory type and flavor. If it returns
                            // nothing, the error names the storage types and flavors the meta
                            // build does offer.
                            if (!string.IsNullOrEmpty(programmerPath))
                            {
                                deviceProgrammerFileInfo = new System.IO.FileInfo(programmerPath);
                                if (!deviceProgrammerFileInfo.Exists)
                                {
                                    errorString = "Device Programmer Path/ File - " + programmerPath + " not exist";
                                    return false;
                                }
                            }
                            else
                            {
                                StartThread("Please wait, we are getting device programmer file from meta build location...");
                                strDeviceProgrammerPath = metaBuild.GetDeviceProgrammerFile(memoryType, flavor);

                                StopThread();

                                if (String.IsNullOrWhiteSpace(strDeviceProgrammerPath))
                                {
                                    errorString = "Unable to locate device programmer using Memory Type - " + (memoryType) + " & Flavor - " + (flavor) + " from MetaBuild. MetaBuild supported Memory Types - " + string.Join(",", metaBuild.StorageTypes.ToArray()) + " &  Flavors - " + string.Join(",", metaBuild.ProductFlavors.ToArray()) + ".";
                                    return false;
                                }

                                deviceProgrammerFileInfo = new System.IO.FileInfo(strDeviceProgrammerPath);


                                if (!deviceProgrammerFileInfo.Exists)
                                {
                                    errorString = "Unable to get device programmer path from " + buildObj.BuildParameter.Path;
                                    return false;
                                }
                            }

                            Logger.ConsoleLog("=====:  Creating flat build with following parameters  :=====");
                            Logger.ConsoleLog("MetaBuild Path    - " + metaBuild.MetaBuildPath);
                            Logger.ConsoleLog("MemoryType        - " + ((string.IsNullOrWhiteSpace(memoryType) ? "NULL" : memoryType.ToUpper())));
                            Logger.ConsoleLog("Product Flavor    - " + ((string.IsNullOrWhiteSpace(flavor) ? "NULL" : flavor.ToUpper())));
                            Logger.ConsoleLog("Device Programmer - " + deviceProgrammerFileInfo.FullName);

                            // With no -OutBuildPath, the flat build goes under the platform's
                            // local flat builds folder, then a subfolder for the meta build id and
                            // one for the memory type enum name. For example, id M and type name T
                            // give that folder/M/T.
                            if (string.IsNullOrWhiteSpace(localFlatBuildFolder))
                            {
                                if (Utils.IsLinuxOS)
                                {
                                    localFlatBuildFolder = Path.Combine(Talvavan.CommonUtils.Constants.localFlatBuildsFolderLinux, metaBuild.MetaBuildId, this.memoryType.ToString());
                                }
                                else
                                {
                                    localFlatBuildFolder = Path.Combine(Talvavan.CommonUtils.Constants.localFlatBuildsFolder, metaBuild.MetaBuildId, this.memoryType.ToString());
                                }
                            }

                            if (!Utils.CreateDirectory(localFlatBuildFolder))
                            {
                                errorString = "Failed to create local flatbuild folder - " + localFlatBuildFolder;
                                return false;
                            }

                            Logger.ConsoleLog("FlatBuild Location - " + localFlatBuildFolder);

                            // When the meta build lists no flavors, an empty string is passed in
                            // place of the flavor. The same applies to the memory type when it
                            // lists no storage types.
                            string targetFlavor = (metaBuild.ProductFlavors.Count > 0) ? flavor : string.Empty;
                            string targetMemoryType = (metaBuild.StorageTypes.Count > 0) ? memoryType : string.Empty;

                            StartThread("Please wait, we are creating flat build...");

                            // StopThread is called on both outcomes before the method returns, and
                            // errorString carries the result either way.
                            if (!metaBuild.FlattenMetaBuild(localFlatBuildFolder, targetMemoryType, targetFlavor, deviceProgrammerFileInfo.FullName))
                            {
                                errorString = "=====:  Failed to create local flatbuild for metabuild - " + metaBuild.MetaBuildPath + "  :=====";
                                StopThread();
                                return false;
                            }
                            StopThread();
                            errorString = "FlatBuild created successfully at " + localFlatBuildFolder;
                            return true;
                        }
                        else
                        {
                            errorString = "Unable to create object for metabuild - " + buildObj.BuildParameter.Path;
                            return false;
                        }
                    }
                    #endregion Meta Build
                    else
                    {
                        // Reached when the download type is FlatBuild but the build type is not
                        // MetaBuild.
                        errorString = "Invalid build type - " + buildObj.BuildType.ToString() + " for metabuild - " + buildObj.BuildParameter.Path;
                        return false;
                    }
                }
                else
                {
                    errorString = "Invalid download build type - " + buildObj.BuildDownloadType.ToString() + " for metabuild - " + buildObj.BuildParameter.Path;
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorString += "\n" + ex.Message;
                return false;
            }
            finally
            {
                StopThread();
            }
        }

        /// <param name="deviceInfo"></param>
        /// <param name="errorString"></param>
        /// <returns></returns>
        public bool DownloadBuild(QutsDevice deviceInfo, ref string errorString)
        {
            // Writes a build to the device in three stages. First it prepares
            // DownloadBuildOptions, flattening a meta build into a local folder when needed. It
            // then initializes the image management service. Finally it runs a Firehose download
            // for flat and meta builds, or a Sahara flashless load for other builds.
            try
            {
                if (deviceInfo == null)
                {
                    errorString = "Device information not found";
                    return false;
                }

                if (deviceInfo.Protocols.Count == 0)
                {
                    errorString = string.Format("No protocols found in the device");
                    return false;
                }

                BuildDownloadInfo buildObj = null;
                FileInfo fileInfo = null;

                // GetAttributes throws for a missing path, and the catch block handles it. A
                // folder and a file are wrapped in the same way; BuildDownloadInfo's
                // BuildDownloadType and BuildType then choose the branch.
                FileAttributes fileAttr = File.GetAttributes(buildPath);

                if ((fileAttr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    fileInfo = new FileInfo(buildPath);
                    buildObj = new BuildDownloadInfo(fileInfo);
                }
                else
                {
                    fileInfo = new FileInfo(buildPath);
                    buildObj = new BuildDownloadInfo(fileInfo);
                }

                Logger.ConsoleLog("=====:  Build Infomation  :=====");
                Logger.ConsoleLog("BuildDownload Type               - " + buildObj.BuildDownloadType.ToString());
                Logger.ConsoleLog("Build Type                       - " + buildObj.BuildType.ToString());
                Logger.ConsoleLog("BuildDownload Path/File          - " + buildObj.BuildParameter.Path);
                Logger.ConsoleLog(string.Format("BuildDownload Path/File exists   - {0}", buildObj.BuildParameter.Exists));

                if (!buildObj.BuildParameter.Exists)
                {
                    errorString = "BuildDownload Path/File - " + buildObj.BuildParameter.Path + " not exists";
                    return false;
                }

                // softwarePath is set only on the FlatBuild download-type branch, where it names
                // the folder holding the rawprogram and patch files that FlashBuildDownload uses.
                string softwarePath = string.Empty;
                ImageManagementService.DownloadBuildOptions downloadOptions = new ImageManagementService.DownloadBuildOptions();
                downloadOptions.Slot = Slot;

                #region Flat Build / Meta Build
                // On this branch, BuildType separates a meta build from a flat folder, and
                // Firehose options are gathered. Any other download type takes the SaharaConfig
                // branch, where only a non-blank path is required.
                if (buildObj.BuildDownloadType == BuildDownloadType.FlatBuild)
                {
                    if (string.IsNullOrEmpty(strMemoryType))
                    {
                        errorString = "Memory Type = None, it required for FLATBUILD and METABUILD";
                        return false;
                    }

                    FileInfo deviceProgrammerFileInfo = null;
                    string localFlatBuildFolder = string.Empty;

                    #region Meta Build
                    if (buildObj.BuildType == BuildType.MetaBuild)
                    {
                        if (string.IsNullOrEmpty(productFlavor))
                        {
                            errorString = "Flavor = None, it required for METABUILD. Please check Product Flavor from contents.xml";
                            return false;
                        }
                        // Refused before any flattening starts, so no local folder is written for
                        // a run that cannot go on.
                        if (validationMode == (int)ImageManagementService.ValidationMode.SHA256BuildDigestValidation)
                        {
                            errorString = "The validation mode = SHA256_BUILD_DIGEST_VALIDATION not supported for METABUILD  - " + buildObj.BuildParameter.Path;
                            return false;
                        }

                        Logger.ConsoleLog("=====:  MetaBuild Infomation  :=====");
                        Logger.ConsoleLog("BuildDownload Path               - " + buildObj.BuildParameter.Path);
                        Logger.ConsoleLog("Memory Type                      - " + strMemoryType);
                        Logger.ConsoleLog("Product Flavor                   - " + productFlavor);

                        Logger.ConsoleLog("Getting Metabuild information from contents.xml");

                        StartThread("Please wait, we are getting info from Metabuild...");

                        MetaBuild metaBuild = new MetaBuild(buildObj.BuildParameter.Path);

                        metaBuild.ReadMeta();

                        string flavor = productFlavor.ToLower();
                        // Derived as in FlattenBuild: the text after the last underscore of the
                        // enum name, lower-cased, or empty when the meta build lists no storage
                        // types.
                        string memoryType = (metaBuild.StorageTypes.Count > 0) ? this.memoryType.ToString().Split('_').LastOrDefault().ToLower() : string.Empty;

                        if (metaBuild != null)
                        {
                            StopThread();

                            Logger.ConsoleLog("MetaBuild - " + metaBuild.MetaBuildPath);

                            string pathToDevProg = string.Empty;

                            // A given programmer must exist. Otherwise one is looked up in the
                            // meta build by memory type and flavor, and a failed lookup lists the
                            // storage types and flavors the meta build offers.
                            if (!string.IsNullOrEmpty(programmerPath))
                            {
                                deviceProgrammerFileInfo = new System.IO.FileInfo(programmerPath);
                                if (!deviceProgrammerFileInfo.Exists)
                                {
                                    errorString = "Device Programmer Path/ File - " + programmerPath + " not exist";
                                    return false;
                                }
                            }
                            else
                            {
                                StartThread("Please wait, we are getting device programmer file from meta build location...");
                                pathToDevProg = metaBuild.GetDeviceProgrammerFile(memoryType, flavor);

                                StopThread();

                                if (string.IsNullOrWhiteSpace(pathToDevProg))
                                {
                                    errorString = "Unable to locate device programmer using Memory Type - " + (memoryType) + " & Flavor - " + (flavor) + " from MetaBuild. MetaBuild supported Memory Types - " + string.Join(",", metaBuild.StorageTypes.ToArray()) + " &  Flavors - " + string.Join(",", metaBuild.ProductFlavors.ToArray()) + ".";
                                    return false;
                                }

                                deviceProgrammerFileInfo = new System.IO.FileInfo(pathToDevProg);


                                if (!deviceProgrammerFileInfo.Exists)
                                {
                                    errorString = "Unable to get device programmer path from " + buildObj.BuildParameter.Path;
                                    return false;
                                }
                            }

                            Logger.ConsoleLog("=====:  Creating flat build with following parameters  :=====");
                            Logger.ConsoleLog("MetaBuild         - " + metaBuild.MetaBuildPath);
                            Logger.ConsoleLog("MemoryType        - " + ((string.IsNullOrWhiteSpace(memoryType) ? "NULL" : memoryType.ToUpper())));
                            Logger.ConsoleLog("Product Flavor    - " + ((string.IsNullOrWhiteSpace(flavor) ? "NULL" : flavor.ToUpper())));
                            Logger.ConsoleLog("Device Programmer - " + deviceProgrammerFileInfo.FullName);

                            // Unlike FlattenBuild, this path does not use -OutBuildPath. The flat
                            // build always goes under the local flat builds folder, then the meta
                            // build id, then the memory type enum name, so repeated runs for the
                            // same meta build and memory type use the same folder.
                            if (Utils.IsLinuxOS)
                            {
                                localFlatBuildFolder = Path.Combine(Talvavan.CommonUtils.Constants.localFlatBuildsFolderLinux, metaBuild.MetaBuildId, this.memoryType.ToString());
                            }
                            else
                            {
                                localFlatBuildFolder = Path.Combine(Talvavan.CommonUtils.Constants.localFlatBuildsFolder, metaBuild.MetaBuildId, this.memoryType.ToString());
                            }

                            if (!Utils.CreateDirectory(localFlatBuildFolder))
                            {
                                errorString = "Failed to create local flatbuild folder - " + localFlatBuildFolder;
                                return false;
                            }

                            Logger.ConsoleLog("FlatBuild Location - " + localFlatBuildFolder);

                            string targetFlavor = (metaBuild.ProductFlavors.Count > 0) ? flavor : string.Empty;
                            string targetMemoryType = (metaBuild.StorageTypes.Count > 0) ? memoryType : string.Empty;

                            StartThread("Please wait, we are creating flat build...");

                            // Both outcomes stop the worker. A failure returns at once, before the
                            // programmer or options are touched.
                            if (!metaBuild.FlattenMetaBuild(localFlatBuildFolder, targetMemoryType, targetFlavor, deviceProgrammerFileInfo.FullName))
                            {
                                errorString = "=====:  Failed to create local flatbuild for metabuild - " + metaBuild.MetaBuildPath + "  :=====";
                                StopThread();
                                return false;
                            }
                            StopThread();

                            Logger.ConsoleLog("=====:  FlatBuild created successfully for the metabuild - " + metaBuild.MetaBuildPath + "  :=====");

                            //Outout flat built folder and file path
                            if (string.IsNullOrEmpty(programmerPath))
                            {
                                // When the programmer came from the meta build, the file with the
                                // same name in the new flat folder replaces it. The switch is made
                                // without checking the file; the Exists test below catches a
                                // missing copy.
                                FileInfo flatBuildProgrammerFileInfo = new FileInfo(Path.Combine(localFlatBuildFolder, deviceProgrammerFileInfo.Name));
                                if (flatBuildProgrammerFileInfo != null)
                                {
                                    Logger.ConsoleLog("=====:  Used Device Programmmer from the FlatBuild - " + flatBuildProgrammerFileInfo.FullName + "  :=====", LogLevel.Warn);
                                    deviceProgrammerFileInfo = flatBuildProgrammerFileInfo;
                                }
                                else
                                {
                                    Logger.ConsoleLog("=====:  Unable to access local device programmer path from - " + Path.Combine(localFlatBuildFolder, deviceProgrammerFileInfo.Name) + "  :=====", LogLevel.Warn);
                                }
                            }
                        }
                        else
                        {
                            errorString = "Unable to create of meta build";
                            StopThread();
                            return false;
                        }
                    }
                    #endregion Meta Build
                    else if (buildObj.BuildType == BuildType.FlatBuild) //Flat build
                    {
                        Logger.ConsoleLog("FlatBuild Path - " + buildObj.BuildParameter.Path);
                        Logger.ConsoleLog("Getting device programmer file from flatbuild location");

                        string pathToFile = string.Empty;
                        if (!string.IsNullOrEmpty(programmerPath))
                        {
                            deviceProgrammerFileInfo = new System.IO.FileInfo(programmerPath);
                        }
                        else
                        {
                            // Without -DeviceProg, the flat folder and all its subfolders are
                            // searched for paths that contain ".elf" or end in ".mbn". The first
                            // one whose full path contains "firehose", case-sensitive, is taken.
                            // With no match the programmer stays null and the check below fails.
                            // When several paths match, the order Directory.GetFiles returns
                            // decides.
                            pathToFile = Directory.GetFiles(buildObj.BuildParameter.Path, "*.*", System.IO.SearchOption.AllDirectories).Where(s => s.Contains(".elf") || s.EndsWith(".mbn")).FirstOrDefault(file => file.Contains("firehose"));
                            deviceProgrammerFileInfo = pathToFile == null ? null : new FileInfo(pathToFile);
                        }
                    }

                    // Shared checks for both build kinds: a programmer that is unset or not on
                    // disk stops the download.
                    if (deviceProgrammerFileInfo == null)
                    {
                        errorString = "Failed to get device programmer file from " + buildPath;
                        return false;
                    }
                    else if (!deviceProgrammerFileInfo.Exists)
                    {
                        errorString = "Device programmer file - " + deviceProgrammerFileInfo.FullName + " not exist";
                        return false;
                    }

                    Logger.ConsoleLog("Device Programmer file - " + deviceProgrammerFileInfo.FullName);
                    
                    // A meta build is downloaded from the local flat folder just created; a flat
                    // build is downloaded from its own folder.
                    softwarePath = string.IsNullOrEmpty(localFlatBuildFolder) ? buildObj.BuildParameter.Path : localFlatBuildFolder;

                    if (!Utils.IsDirectoryExists(softwarePath))
                    {
                        errorString = "Firehose flatbuild path - " + softwarePath + " not exist";
                        return false;
                    }

                    List<FileInfo> rawProgramFiles = new List<FileInfo>();
                    List<FileInfo> patchFiles = new List<FileInfo>();

                    downloadOptions.PatchXmlList = new List<string>();
                    downloadOptions.RawXmlList = new List<string>();

                    // The folder is scanned only when neither -RawProgXml nor -PatchProgXml is
                    // given. If either is given, the explicit lists are used: rawProgXml is then
                    // required, while patchProgXml may be empty.
                    if (string.IsNullOrEmpty(rawProgXml) && string.IsNullOrEmpty(patchProgXml))
                    {
                        rawProgramFiles = Directory.GetFiles(softwarePath, "rawprogram*.xml", System.IO.SearchOption.TopDirectoryOnly).Select(x => new FileInfo(x)).ToList();
                        patchFiles = Directory.GetFiles(softwarePath, "patch*.xml", System.IO.SearchOption.TopDirectoryOnly).Select(x => new FileInfo(x)).ToList();

                        downloadOptions.RawXmlList.Clear();
                        
                        foreach (FileInfo item in rawProgramFiles)
                        {
                            string xmlFilePath = Path.Combine(softwarePath, Path.GetFileName(item.ToString()));

                            if (!Utils.IsFileExists(xmlFilePath))
                            {
                                errorString = "Raw Program file - " + item.ToString() + " not exists";
                                return false;
                            }

                            Logger.LogDebug("Adding raw program file - " + xmlFilePath + " to RawXmlList");
                            downloadOptions.RawXmlList.Add(xmlFilePath);
                        }

                        downloadOptions.PatchXmlList.Clear();

                        foreach (FileInfo item in patchFiles)
                        {
                            string xmlFilePath = Path.Combine(softwarePath, Path.GetFileName(item.ToString()));


                            if (!Utils.IsFileExists(xmlFilePath))
                            {
                                errorString = "Patch Program file - " + item.ToString() + " not exists";
                                return false;
                            }

                            Logger.LogDebug("Adding patch program file - " + xmlFilePath + " to PatchXmlList");
                            downloadOptions.PatchXmlList.Add(xmlFilePath);
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(rawProgXml))
                        {
                            errorString = "Raw Program Xml == Null or Empty";
                            return false;
                        }

                        downloadOptions.RawXmlList.Clear();
                        // Entries are split on semicolons and empty entries are skipped, so
                        // "a.xml;;b.xml;" gives two files. Each file must exist.
                        foreach (string item in rawProgXml.Split(';'))
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                continue;
                            }

                            if (!Talvavan.CommonUtils.Utils.IsFileExists(item))
                            {
                                errorString = "Raw Program file - " + item + " not exists";
                                return false;
                            }

                            Logger.LogDebug("Adding raw program file - " + item + " to RawXmlList");
                            downloadOptions.RawXmlList.Add(item);
                        }

                        downloadOptions.PatchXmlList.Clear();
                        // An empty patchProgXml splits into one empty entry, which is skipped, so
                        // PatchXmlList stays empty.
                        foreach (string item in patchProgXml.Split(';'))
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                continue;
                            }

                            if (!Talvavan.CommonUtils.Utils.IsFileExists(item))
                            {
                                errorString = "Patch Program file - " + item + " not exists";
                                return false;
                            }

                            Logger.LogDebug("Adding patch program file - " + item + " to PatchXmlList");
                            downloadOptions.PatchXmlList.Add(item);
                        }
                    }

                    // Both digest files must exist before their paths go into the options.
                    if (IsVipDownload)
                    {
                        if (!Talvavan.CommonUtils.Utils.IsFileExists(chainedDigest))
                        {
                            errorString = "Chained digest file - " + chainedDigest + " doesn't exist";
                            return false;
                        }

                        if (!Talvavan.CommonUtils.Utils.IsFileExists(signedDigest))
                        {
                            errorString = "Signed digest file - " + signedDigest + " doesn't exist";
                            return false;
                        }

                        downloadOptions.ChainedDigestsPath = chainedDigest;
                        downloadOptions.SignedDigestsPath = signedDigest;
                    }

                    // UFS provisioning needs the resolved memory type to be UFS and an existing
                    // provisioning XML. The XML path then goes in UfsProvisioningPath through the
                    // same FlashBuildDownload call used for downloads.
                    if (ufsProv)
                    {
                        if (memoryType != ImageManagementService.MemoryType.MemoryTypeUfs)
                        {
                            errorString = "The Ufs provision has supported for UFS Memory Type";
                            return false;
                        }

                        if (string.IsNullOrEmpty(ufsProvXml))
                        {
                            errorString = "The Ufs provision Xml file path == Null or Empty";
                            return false;
                        }
                        else if(!Talvavan.CommonUtils.Utils.IsFileExists(ufsProvXml))
                        {
                            errorString = "The Ufs provision xml file path - " + ufsProvXml + " not exist";
                            return false;
                        }

                        downloadOptions.UfsProvisioningPath = ufsProvXml;
                    }
                    // The remaining options are copied from the fields. SkipSahara is set only
                    // here, on the download path.
                    downloadOptions.Erase = erasePartitions;
                    downloadOptions.FirehoseProgPath = deviceProgrammerFileInfo.FullName;
                    downloadOptions.SkipSahara = skipSahara;
                    downloadOptions.MemoryType = memoryType;
                    downloadOptions.ResetAfterDownload = reset;
                    // In read-back validation mode, the ReadImages option is forced off. In every
                    // other mode it follows -ReadImages. Either way, a read images path is
                    // prepared below when readImages is true or read-back validation is chosen.
                    downloadOptions.ReadImages = (validationMode != (int)ImageManagementService.ValidationMode.ReadBackValidation) ? readImages : false;
                    downloadOptions.ValidationMode = (ImageManagementService.ValidationMode)validationMode;

                    if (readImages || (validationMode == (int)ImageManagementService.ValidationMode.ReadBackValidation))
                    {
                        // Uses the same default folder as SendFirehoseXml, except that the
                        // timestamp joins date and time with an underscore. The chosen path is
                        // stored in imagePath for later calls.
                        if (string.IsNullOrWhiteSpace(imagePath))
                        {
                            Logger.ConsoleLog("User not provided read images path, creating it now", LogLevel.Warn);
                            string deviceName = deviceInfo.SerialNumber?.ToUpper() ?? deviceInfo.AdbSerialNumber?.ToUpper();
                            string timeStamp = deviceName + "_" + DateTime.Now.ToString("yyyyddMM_HHmmss");
                            imagePath = Path.Combine(Talvavan.CommonUtils.Constants.PcatTempFolder(), timeStamp);
                        }
                        if (!Utils.IsDirectoryExists(imagePath))
                        {
                            if (!Utils.CreateDirectory(imagePath))
                            {
                                errorString = string.Format("Failed to create read images directory - " + imagePath);
                                return false;
                            }
                        }
                        downloadOptions.ReadImagesPath = imagePath;
                    }
                }
                #endregion Software Folder/Meta Build
                #region SaharaConfig
                else
                {
                    // On this branch the path is later passed unchanged to FlashlessBuildDownload.
                    // Only blank text is refused here, since BuildParameter.Exists was already
                    // checked above.
                    if (string.IsNullOrEmpty(buildObj.BuildParameter.Path))
                    {
                        errorString = "SaharaConfig xml file path == Null or Empty";
                        return false;
                    }
                }
                #endregion SaharaConfig
               
                // Initialization is attempted only after every option check has passed, so failed
                // validation never touches the device service. If initialization fails, the
                // message is set and control reaches the final return false.
                if (imgManagementService.InitializeService(deviceInfo))
                {
                    // This dispatch uses BuildType, while the preparation above used
                    // BuildDownloadType. Flat and meta builds go through FlashBuildDownload with
                    // the prepared options; anything else takes the Sahara flashless path.
                    if (buildObj.BuildType == BuildType.FlatBuild || buildObj.BuildType == BuildType.MetaBuild)
                    {
                        bool bResult = false;

                        // The console summary depends on the operation: UFS provisioning, reading
                        // images or downloading. The same three cases pick the result message
                        // after the call.
                        if (ufsProv)
                        {
                            Logger.ConsoleLog("=====: Starting Device UFS provisioning with below parameters :=====");
                            Logger.ConsoleLog("Device Description      - " + deviceInfo.Description);
                            Logger.ConsoleLog("Build Path              - " + buildPath);
                            Logger.ConsoleLog("Device Programmer       - " + downloadOptions.FirehoseProgPath);
                            Logger.ConsoleLog("Memory Type             - " + string.Format("{0}", downloadOptions.MemoryType));
                            Logger.ConsoleLog("Memory Slot             - " + string.Format("{0}", downloadOptions.Slot));
                            Logger.ConsoleLog("Reset                   - " + reset.ToString().ToUpper());
                            Logger.ConsoleLog("Ufs Provision XML       - " + downloadOptions.UfsProvisioningPath);
                            Logger.ConsoleLog("Please wait, UFS provisioning in progress......");
                        }
                        else
                        {
                            Logger.ConsoleLog("=====: Software build with below parameters :=====");
                            Logger.ConsoleLog("Device Description                               - " + deviceInfo.Description);
                            Logger.ConsoleLog("MemoryType                                       - " + string.Format("{0}", downloadOptions.MemoryType));
                            Logger.ConsoleLog("Memory Slot                                      - " + string.Format("{0}", downloadOptions.Slot));
                            Logger.ConsoleLog("Erase the entire flash memory before programming - " + downloadOptions.Erase.ToString().ToUpper());
                            Logger.ConsoleLog("Reset                                            - " + reset.ToString().ToUpper());
                            Logger.ConsoleLog("Skip device programming using sahara             - " + skipSahara.ToString().ToUpper());
                            // Enum.GetName returns null for a value with no matching member, so
                            // the brackets are then empty.
                            Logger.ConsoleLog(string.Format("Validation mode                                  - {0} [{1}]", validationMode, Enum.GetName(typeof(ImageManagementService.ValidationMode), validationMode)));

                            if (!string.IsNullOrWhiteSpace(downloadOptions.ReadImagesPath))
                                Logger.ConsoleLog("Path to read software images from the device     - " + downloadOptions.ReadImagesPath);

                            if (readImages)
                            {
                                Logger.ConsoleLog("Read Images                                      - " + readImages.ToString().ToUpper());
                                Logger.ConsoleLog("Reading software images from the device, please wait...");
                            }
                            else
                            {
                                Logger.ConsoleLog("Rawprogram files - \n" + string.Join(Environment.NewLine, downloadOptions.RawXmlList.Select(x => "\t"+ x)));
                                Logger.ConsoleLog("", LogLevel.Info, null, false);
                                Logger.ConsoleLog("Patch files - \n" + string.Join(Environment.NewLine, downloadOptions.PatchXmlList.Select(x => "\t" + x)));
                                Logger.ConsoleLog("", LogLevel.Info, null, false);
                                if (IsVipDownload)
                                {
                                    Logger.ConsoleLog("Chained Digest     - " + downloadOptions.ChainedDigestsPath);
                                    Logger.ConsoleLog("Signed Digest      - " + downloadOptions.SignedDigestsPath);
                                }
                                Logger.ConsoleLog("Downloading software images on the device, please wait...");
                            }
                        }

                        // Set before the call so progress events raised during the transfer carry
                        // this label. No worker thread is started here; the percentage events
                        // alone report progress.
                        downloadOption = "Flash Download";

                        bResult = imgManagementService.FlashBuildDownload(deviceInfo, softwarePath, downloadOptions);

                        Logger.ConsoleLog("", LogLevel.Info, null, false);

                        if (bResult)
                        {
                            if (ufsProv)
                            {
                                errorString = "UFS provisioning completed on the device - " + deviceInfo.Description;
                            }
                            else
                            {
                                if (readImages)
                                {
                                    errorString = "Reading software images completed from the device - " + deviceInfo.Description;
                                }
                                else
                                {
                                    errorString = "Downloading software images completed on the device - " + deviceInfo.Description;
                                }
                            }
                        }
                        else
                        {
                            if (ufsProv)
                            {
                                errorString = string.Format("UFS provisioning failed on the device - {0}. Status - {1}, Response - {2}", deviceInfo.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                            }
                            else
                            {
                                if (readImages)
                                {
                                    errorString = string.Format("Failed read software images from the device - {0}. Status - {1}, Response - {2}", deviceInfo.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                                }
                                else
                                {
                                    errorString = string.Format("Failed download software images on the device - {0}. Status - {1}, Response - {2}", deviceInfo.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                                }
                            }

                            string suggestion = imgManagementService.GetSuggestion(imgManagementService.Response.ErrorString);
                            if (!string.IsNullOrWhiteSpace(suggestion))
                                Logger.ConsoleLog("[SUGGESTION]: " + suggestion, LogLevel.Info);
                        }

                        // The service is destroyed on both outcomes before the result is returned.
                        imgManagementService.DestroyService(deviceInfo);

                        return bResult;
                    }
                    else
                    {
                        // A device in unknown or normal mode is rebooted with argument 0, then
                        // waited on for EDL mode with a limit of 60. The image mode query below
                        // decides whether the load goes on.
                        if (deviceInfo.DeviceMode == DeviceMode.Unknown ||
                            deviceInfo.DeviceMode == DeviceMode.NORMAL)
                        {
                            Logger.ConsoleLog("Device found in normal state, resetting now");

                            deviceManagerService.RebootDevice(deviceInfo, 0);
                            deviceManagerService.WaitForDeviceMode(deviceInfo, DeviceMode.EDL, 60);
                        }

                        ImageManagementService.DeviceImageMode deviceImageMode = imgManagementService.GetDeviceMode(deviceInfo);

                        Logger.ConsoleLog(string.Format("Device - {0}, Device image mode - {1}", deviceInfo.Description, deviceImageMode));

                        // Only Sahara flasher mode goes on; any other mode fails with the device
                        // description. The remote EFS sync option is passed only on this flashless
                        // path.
                        if (deviceImageMode == ImageManagementService.DeviceImageMode.SaharaFlasherMode)
                        {
                            Logger.ConsoleLog("Initiating Sahara (Flashless) download on the device - " + deviceInfo.Description);

                            downloadOption = "Flashless Download";

                            Logger.ConsoleLog("Please wait, we are flashing the build...");

                            ImageManagementService.TransferImageResult result = imgManagementService.FlashlessBuildDownload(deviceInfo, buildObj.BuildParameter.Path, remoteEFSSync);

                            // Success is judged from the returned TransferImageResult. The service
                            // is destroyed on both outcomes before the method returns.
                            if (result.ErrorCode == ErrorCode.NoError)
                            {
                                errorString = "Build loaded successfully on the device - " + deviceInfo.Description + " using Sahara protocol";
                                imgManagementService.DestroyService(deviceInfo);
                                return true;
                            }
                            else
                            {
                                errorString = string.Format("Failed to load the software build on the device - {0} using Sahara protocol. Status - {1}, Response - {2}", deviceInfo.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);
                                imgManagementService.DestroyService(deviceInfo);
                                return false;
                            }
                        }
                        else
                        {
                            errorString = "Device - " + deviceInfo.Description + " not found in sahara download mode";
                            imgManagementService.DestroyService(deviceInfo);
                            return false;
                        }
                    }
                }
                else
                    errorString = string.Format("Failed to initialize image management service the device - {0}. Status - {1}, Response - {2}", deviceInfo?.Description, imgManagementService.Response.ErrorCode, imgManagementService.Response.ErrorString);

                // Reached only when InitializeService failed; every branch after a successful
                // initialization returns on its own.
                return false;
            }
            catch (Exception ex)
            {
                // The exception message goes after any text already in errorString. The finally
                // block's StopThread ends a worker left running when an exception is thrown
                // between StartThread and StopThread.
                errorString += "\n" + ex.Message;
                return false;
            }
            finally
            {
                StopThread();
            }

        }
        #endregion
    }
}
