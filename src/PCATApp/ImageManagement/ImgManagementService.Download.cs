using System;
using System.Collections.Generic;
using Talvavan.PCATApp.DeviceManagerInterface;

namespace Talvavan.PCATApp.ImageManagement
{
    public partial class ImgManagementService
    {
        public enum MemoryType
        {
            MemoryTypeUfs,
            MemoryTypeEmmc,
            MemoryTypeNand,
            MemoryTypeSpinor
        }

        public enum ValidationMode
        {
            NoValidation = 0,
            SHA256DiskImageValidation = 1,
            SHA256BuildDigestValidation = 2,
            ReadBackValidation = 3
        }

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
            public Talvavan.EmergencyDownload.ErrorCode ErrorCode { get; set; }
        }

        public bool FlashBuildDownload(QutsDevice device, string softwarePath, DownloadBuildOptions options)
        {
            throw new NotImplementedException();
        }

        public TransferImageResult FlashlessBuildDownload(QutsDevice device, string saharaConfigPath, string remoteEfsSyncPath)
        {
            throw new NotImplementedException();
        }

        public string GetSuggestion(string errorString)
        {
            throw new NotImplementedException();
        }

        public string GetDeviceProgrammerFromFlatBuild(string flatBuildPath)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Talvavan.EmergencyDownload
{
    public enum ErrorCode
    {
        NoError = 0
    }
}

namespace Talvavan.EmergencyDownload.Tools
{
    public enum BuildType
    {
        MetaBuild,
        FlatBuild
    }

    public enum BuildDownloadType
    {
        FlatBuild,
        SaharaConfig
    }

    public class BuildParameter
    {
        public string Path { get; set; }
        public bool Exists { get; set; }
    }

    public class BuildDownloadInfo
    {
        public BuildDownloadInfo(System.IO.FileInfo fileInfo)
        {
            throw new NotImplementedException();
        }

        public BuildDownloadType BuildDownloadType { get; private set; }
        public BuildType BuildType { get; private set; }
        public BuildParameter BuildParameter { get; private set; }
    }
}
