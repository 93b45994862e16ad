using System;
using System.IO;

namespace Talvavan.CommonUtils
{
    /// <summary>
    /// The folders the program keeps its data in.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The flat builds folder on Windows, under the machine's common application data.
        /// </summary>
        public static readonly string localFlatBuildsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talvavan", "PCAT", "FlatBuilds");

        /// <summary>
        /// The flat builds folder on Linux, under the user's home, which is writable without root.
        /// </summary>
        public static readonly string localFlatBuildsFolderLinux = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Talvavan", "PCAT", "FlatBuilds");

        /// <summary>
        /// The program's data folder (logs, default memory dumps).
        /// </summary>
        public static string PcatDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvavan", "PCAT");
        }

        /// <summary>
        /// The configuration files shipped beside the program.
        /// </summary>
        public static string PcatConfigFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
        }

        public static string PcatTempFolder()
        {
            return Path.Combine(Path.GetTempPath(), "PCAT");
        }

        /// <summary>
        /// The default memory dump folder of a device when no dump directory is given.
        /// </summary>
        public static string DefaultMemDumpPath(string deviceDir)
        {
            return Path.Combine(PcatDataFolder(), "MemoryDumps", deviceDir);
        }
    }
}
