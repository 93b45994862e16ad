using System;
using System.IO;
using System.Linq;

namespace Talvavan.EmergencyDownload.Tools
{
    public enum BuildType
    {
        MetaBuild,
        FlatBuild,
        SaharaConfig
    }

    /// <summary>
    /// How a build is downloaded: over firehose (flat builds and meta builds, which are flattened
    /// first) or with a Sahara config (flashless).
    /// </summary>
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

    /// <summary>
    /// Tells a build's kind from its path: a meta build is its contents.xml (or a folder holding
    /// one, whose contents.xml then is the path), a flat build is any other folder, and any other
    /// file is a Sahara config.
    /// </summary>
    public class BuildDownloadInfo
    {
        public BuildDownloadInfo(FileInfo fileInfo)
        {
            string path = fileInfo.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (path.Length == 0) path = fileInfo.FullName;
            string contents = Path.Combine(path, Talvavan.CommonUtils.MetaBuild.MetaBuild.ContentsFileName);
            if (Directory.Exists(path) && File.Exists(contents))
            {
                path = contents;
            }

            if (string.Equals(Path.GetFileName(path), Talvavan.CommonUtils.MetaBuild.MetaBuild.ContentsFileName, StringComparison.OrdinalIgnoreCase))
            {
                BuildType = BuildType.MetaBuild;
                BuildDownloadType = BuildDownloadType.FlatBuild;
            }
            else if (Directory.Exists(path))
            {
                BuildType = BuildType.FlatBuild;
                BuildDownloadType = BuildDownloadType.FlatBuild;
            }
            else
            {
                BuildType = BuildType.SaharaConfig;
                BuildDownloadType = BuildDownloadType.SaharaConfig;
            }
            BuildParameter = new BuildParameter { Path = path, Exists = File.Exists(path) || Directory.Exists(path) };
        }

        public BuildDownloadType BuildDownloadType { get; private set; }
        public BuildType BuildType { get; private set; }
        public BuildParameter BuildParameter { get; private set; }
    }
}

namespace Talvavan.PCATApp.ImageManagement
{
    public partial class ImgManagementService
    {
        /// <summary>
        /// The name the device programmer of a flat build usually has.
        /// </summary>
        public const string DefaultDeviceProgrammerName = "prog_firehose_ddr.elf";

        /// <summary>
        /// The device programmer of a flat build: the first (by name) file at its top whose name
        /// holds "firehose" and ends in .elf or .mbn. When there is none, the path of the usual
        /// name in the folder, which does not exist, so the caller reports it missing.
        /// </summary>
        public string GetDeviceProgrammerFromFlatBuild(string flatBuildPath)
        {
            string programmer = Directory.GetFiles(flatBuildPath)
                .Where(f => Path.GetFileName(f).IndexOf("firehose", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            (f.EndsWith(".elf", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".mbn", StringComparison.OrdinalIgnoreCase)))
                .OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
            return programmer ?? Path.Combine(flatBuildPath, DefaultDeviceProgrammerName);
        }
    }
}
