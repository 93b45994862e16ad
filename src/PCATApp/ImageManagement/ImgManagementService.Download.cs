/*
 * Carries out the download side of the image management client. Each entry point first calls Open,
 * which starts the service on a device that has no session yet. It then makes one image client
 * call whose outcome is reported through the shared Response, with progress sent as device service
 * events by RaiseProgress. GetSuggestion turns a failure's message into a hint by matching it
 * against the Suggestions table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talvavan.EmergencyDownload;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ImageManagement
{
    public partial class ImgManagementService
    {
        /// <summary>
        /// FlashBuildDownload sends a member's name, such as MemoryTypeUfs, as the memory type
        /// string, so renaming a member changes what the image client receives.
        /// </summary>
        public enum MemoryType
        {
            MemoryTypeUfs,
            MemoryTypeEmmc,
            MemoryTypeNand,
            MemoryTypeSpinor
        }

        /// <summary>
        /// These numbers are cast to int into FlashOptions.Validation, so each member must keep its
        /// value.
        /// </summary>
        public enum ValidationMode
        {
            NoValidation = 0,
            SHA256DiskImageValidation = 1,
            SHA256BuildDigestValidation = 2,
            ReadBackValidation = 3
        }

        /// <summary>
        /// FlashBuildDownload copies every option one to one into Quts.FlashOptions; null lists and
        /// paths are passed on unchanged.
        /// </summary>
        public class DownloadBuildOptions
        {
            public string FirehoseProgPath { get; set; }
            public List<string> RawXmlList { get; set; }
            public List<string> PatchXmlList { get; set; }
            public MemoryType MemoryType { get; set; }
            public bool Erase { get; set; }
            public bool ResetAfterDownload { get; set; }
            public int Slot { get; set; }
            public bool SkipSahara { get; set; }
            public bool ReadImages { get; set; }
            public string ReadImagesPath { get; set; }
            public ValidationMode ValidationMode { get; set; }
            public string ChainedDigestsPath { get; set; }
            public string SignedDigestsPath { get; set; }
            public string UfsProvisioningPath { get; set; }
            public string EdmaPath { get; set; }
        }

        public class TransferImageResult
        {
            public ErrorCode ErrorCode { get; set; }
        }

        /// <summary>
        /// The DeviceCallbackServices event id of download progress ("NN%").
        /// </summary>
        public const long DownloadProgressEventId = 1L;

        /// <summary>
        /// Known failures of a download and the hint for each.
        /// </summary>
        private static readonly string[][] Suggestions =
        {
            new[] { "needs the device in", "Put the device in emergency download mode (PCAT -Mode EDL) or reset it to normal, then try again." },
            new[] { "Device programmer", "Give the device programmer of the build with -DeviceProg." },
            new[] { "validation failed", "The device holds other data than the build: check the images and their partition sizes in the rawprogram XMLs." },
            new[] { "digest", "Create the digests for this very build again with -Digest." },
            new[] { "UFS provisioning", "Check the UFS provisioning XML and use -MemoryType UFS." },
            new[] { "not found in", "Check the build folder: every image the XMLs name must be in it." }
        };

        /// <summary>
        /// Downloads a flat build through the Firehose programmer (or reads its images back, provisions
        /// UFS, or sends the Firehose XML in EdmaPath), with the images looked up in softwarePath.
        /// </summary>
        public bool FlashBuildDownload(QutsDevice device, string softwarePath, DownloadBuildOptions options)
        {
            // A failed Open returns false before any options are built; Response then holds the
            // failed GetMode call made by InitializeService.
            if (!Open(device)) return false;
            Quts.FlashOptions flash = new Quts.FlashOptions
            {
                SearchPath = softwarePath,
                Programmer = options.FirehoseProgPath,
                SkipSahara = options.SkipSahara,
                MemoryType = options.MemoryType.ToString(),
                Slot = options.Slot,
                RawPrograms = options.RawXmlList,
                Patches = options.PatchXmlList,
                Erase = options.Erase,
                Reset = options.ResetAfterDownload,
                ReadImages = options.ReadImages,
                ReadPath = options.ReadImagesPath,
                Validation = (int)options.ValidationMode,
                ChainedDigests = options.ChainedDigestsPath,
                SignedDigests = options.SignedDigestsPath,
                UfsProvisioning = options.UfsProvisioningPath,
                FirehoseXml = options.EdmaPath
            };
            // The Flash call is wrapped so that its success becomes the return value and Response
            // keeps the error code.
            return Response.Call(() => Quts.ImageClient.Flash(device.DeviceHandle, flash, RaiseProgress));
        }

        /// <summary>
        /// Loads the images of a Sahara config into a device in emergency download and syncs its
        /// remote EFS files to remoteEfsSyncPath (when given).
        /// </summary>
        public TransferImageResult FlashlessBuildDownload(QutsDevice device, string saharaConfigPath, string remoteEfsSyncPath)
        {
            // The result stays NoError unless one of the two calls below fails.
            TransferImageResult result = new TransferImageResult { ErrorCode = ErrorCode.NoError };
            // The || short-circuits, so Flashless is only attempted once Open has succeeded.
            if (!Open(device) || !Response.Call(() => Quts.ImageClient.Flashless(device.DeviceHandle, saharaConfigPath, remoteEfsSyncPath, RaiseProgress)))
            {
                // Whichever call failed last sets Response.ErrorCode. For example, INVALID_STATE
                // (4), raised when the device is in the wrong mode, maps to InvalidDeviceMode, and
                // any other code maps to TransferFailed.
                result.ErrorCode = Response.ErrorCode == (short)Common.ErrorCodes.INVALID_STATE ? ErrorCode.InvalidDeviceMode : ErrorCode.TransferFailed;
            }
            return result;
        }

        /// <summary>
        /// A hint for a known failure, else an empty string.
        /// </summary>
        public string GetSuggestion(string errorString)
        {
            // Keys are tried in table order and the first one found anywhere in the message wins,
            // ignoring case, with null read as empty. For example, "Digest mismatch at entry 3"
            // passes over the first three keys and matches "digest". A message holding both
            // "validation failed" and "digest" gets the validation hint.
            string[] known = Suggestions.FirstOrDefault(s => (errorString ?? string.Empty).IndexOf(s[0], StringComparison.OrdinalIgnoreCase) >= 0);
            return known == null ? string.Empty : known[1];
        }

        /// <summary>
        /// A percentage of 42 is raised as "42%" under event id 1. Both FlashBuildDownload and
        /// FlashlessBuildDownload report progress through this callback.
        /// </summary>
        private static void RaiseProgress(int percentage)
        {
            DeviceCallbackServices.RaiseDeviceServiceEvent("Image Management Service", DownloadProgressEventId, percentage + "%");
        }
    }
}

namespace Talvavan.EmergencyDownload
{
    /// <summary>
    /// TransferFailed and InvalidDeviceMode take the implicit values 1 and 2.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        TransferFailed,
        InvalidDeviceMode
    }
}
