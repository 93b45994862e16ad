// Stand-in for the types the device service hands its clients (namespace Common).
using System.Collections.Generic;

namespace Common
{
    public enum ProtocolType
    {
        Unknown = 0,
        DIAG = 1,
        Sahara = 2,
        PT_QMI = 3,
        ADB = 4
    }

    /// <summary>
    /// A protocol's state; the ready state is the zero member.
    /// </summary>
    public enum ProtocolState
    {
        PSTATE_READY = 0
    }

    /// <summary>
    /// A device's mode.
    /// </summary>
    public enum DeviceMode
    {
        Unknown = 0,
        NORMAL = 1,
        CRASHED = 2,
        EDL = 3,
        EFS_SYNC = 4
    }

    /// <summary>
    /// The operating system a device runs.
    /// </summary>
    public enum DeviceTypes
    {
        LA = 0,
        LE,
        WP,
        WM
    }

    public enum ErrorCodes
    {
        SUCCESS = 0,
        FAILED = 1,
        DEVICE_NOT_FOUND = 2,
        SERVICE_NOT_AVAILABLE = 3,
        INVALID_STATE = 4
    }

    public class ProtocolInfo
    {
        public long DeviceHandle { get; set; }
        public long ProtocolHandle { get; set; }
        public ProtocolType ProtocolType { get; set; }
        public ProtocolState ProtocolState { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// What the device service reports of one device.
    /// </summary>
    public class DeviceInfo
    {
        public long DeviceHandle { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }
        public string AdbSerialNumber { get; set; }
        public DeviceMode DeviceMode { get; set; }
        public DeviceTypes DeviceType { get; set; }
        public bool IsFusion { get; set; }
        public List<ProtocolInfo> Protocols { get; set; }
        public List<string> Services { get; set; }
    }
}
