namespace Talvavan.CliManager
{
    /// <summary>
    /// The argument sets the command line is parsed into; MonitorMemDump also serves -Mode,
    /// -Flatten and -Digest.
    /// </summary>
    public enum CliClasses
    {
        CrashCollection,
        DeviceConfiguration,
        EFSExplorer,
        MBNDownload,
        MonitorMemDump,
        NVBrowser,
        SoftwareDownload
    }
}
