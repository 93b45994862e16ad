/*
 * Declares the enum sets shared across the namespace: primary command options, plugin identifiers,
 * operation and device-check kinds, configuration file types, print layout, and the modes used for
 * device configuration, EFS and NV work. Each begins at zero, so an unset field holds the first
 * member.
 */
namespace Talvavan.PCATCli
{
    /// <summary>
    /// Collection of enums
    /// </summary>
    public enum PrimaryOption { None = 0, Help, Version, Plugins, Plugin, Devices, Protocols,
                                Mode, MonitorMemDump, Flatten, Digest };
    public enum EnumPlugins { CRASH_COLLECTION = 0, DEVICE_CONFIGURATION, EFS_EXPLORER, MBN_DOWNLOAD,
                              NV_BROWSER, SERVICE_PROGRAMMING, SOFTWARE_DOWNLOAD };
    /// <summary>
    /// Later members take consecutive values, so VAL is 3.
    /// </summary>
    public enum Operations { SEL = 0, ACT, DEACT, VAL};
    public enum DeviceOperation { IS_DEVICE_READY = 0, IS_PROTOCOL_STATE_AVAILABLE};
    public enum DeviceConfigTypes { XQCN = 0, 
        CEFS 
    };
    public enum PrintType { TABLE = 0, LIST };
    public enum DeviceConfigModes
    {
        BACKUP = 0,
        RESTORE
    };
    public enum EFSModes
    {
        CREATE = 0,
        DELETE,
        COPY
    };
    public enum NVModes
    {
        READ = 0,
        WRITE
    };
}
