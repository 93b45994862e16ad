// Stand-in for a device behind the device service: a device is a folder holding device.xml (what
// the service reports of it) and the folders its services read and change (efs/, ramdump/, ...).
// Every call reads or writes the folder, so a change lasts from one run of the program to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Common;

namespace Quts
{
    /// <summary>
    /// A failed call of the device service, with its error code and reason.
    /// </summary>
    public class ServiceException : Exception
    {
        public ErrorCodes ErrorCode { get; private set; }

        public ServiceException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public class Chip
    {
        public string Name { get; set; }

        /// <summary>
        /// MDM or MSM.
        /// </summary>
        public string Class { get; set; }
    }

    public partial class DeviceFolder
    {
        public const string DiagService = "Diag Service";
        public const string DeviceConfigService = "Device Config Service";
        public const string AdbService = "ADB Service";
        public const string QmiService = "QMI Service";
        public const string ImageManagementService = "Image Management Service";

        public string Path { get; private set; }
        public long Handle { get; private set; }
        public string Description { get; private set; }
        public string SerialNumber { get; private set; }
        public string AdbSerialNumber { get; private set; }
        public DeviceTypes OsType { get; private set; }
        public string Spc { get; private set; }
        public DeviceMode Mode { get; private set; }
        public List<Chip> Chips { get; private set; }

        private DeviceFolder(string path, long handle)
        {
            Path = path;
            Handle = handle;
            XElement device = XElement.Load(DeviceXml);
            Description = (string)device.Attribute("description");
            SerialNumber = (string)device.Attribute("serial");
            AdbSerialNumber = (string)device.Attribute("adbSerial");
            OsType = (DeviceTypes)Enum.Parse(typeof(DeviceTypes), (string)device.Attribute("os"), true);
            Spc = (string)device.Attribute("spc");
            Mode = (DeviceMode)Enum.Parse(typeof(DeviceMode), (string)device.Attribute("mode"), true);
            Chips = device.Elements("chip").Select(c => new Chip { Name = (string)c.Attribute("name"), Class = (string)c.Attribute("class") }).ToList();
        }

        private string DeviceXml
        {
            get { return System.IO.Path.Combine(Path, "device.xml"); }
        }

        /// <summary>
        /// The folder that holds the devices: QUTS_DEVICES, else "devices" beside the program.
        /// </summary>
        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("QUTS_DEVICES");
                return string.IsNullOrEmpty(root) ? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices") : root;
            }
        }

        /// <summary>
        /// Reads every device folder; handles number the folders in name order from 1.
        /// </summary>
        public static List<DeviceFolder> All()
        {
            List<DeviceFolder> devices = new List<DeviceFolder>();
            if (!Directory.Exists(Root)) return devices;
            foreach (string folder in Directory.GetDirectories(Root).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (File.Exists(System.IO.Path.Combine(folder, "device.xml")))
                    devices.Add(new DeviceFolder(folder, devices.Count + 1));
            }
            return devices;
        }

        public static DeviceFolder Find(long deviceHandle)
        {
            DeviceFolder device = All().FirstOrDefault(d => d.Handle == deviceHandle);
            if (device == null) throw new ServiceException(ErrorCodes.DEVICE_NOT_FOUND, "Device handle " + deviceHandle + " not found");
            return device;
        }

        public bool IsFusion
        {
            get { return Chips.Count > 1; }
        }

        /// <summary>
        /// Writes the device's new mode into its folder.
        /// </summary>
        public void SetMode(DeviceMode mode)
        {
            XElement device = XElement.Load(DeviceXml);
            device.SetAttributeValue("mode", mode.ToString());
            device.Save(DeviceXml);
            Mode = mode;
        }

        /// <summary>
        /// Fails unless the device is in the given mode.
        /// </summary>
        public void RequireMode(DeviceMode mode, string what)
        {
            if (Mode != mode) throw new ServiceException(ErrorCodes.INVALID_STATE, what + " needs the device in " + mode + " mode, it is in " + Mode + " mode");
        }

        /// <summary>
        /// Fails unless the SPC is the device's.
        /// </summary>
        public void CheckSpc(string spc)
        {
            if (spc != Spc) throw new ServiceException(ErrorCodes.FAILED, "The SPC is wrong");
        }

        public string SubFolder(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>
        /// The protocols the device shows in its mode: a DIAG protocol per chip, QMI and ADB when
        /// normal; one Sahara protocol when crashed or in emergency download.
        /// </summary>
        public List<ProtocolInfo> Protocols()
        {
            List<ProtocolInfo> protocols = new List<ProtocolInfo>();
            if (InSaharaMode)
            {
                AddProtocol(protocols, ProtocolType.Sahara, Mode == DeviceMode.CRASHED ? "Talvavan HS-USB Crash Dump 900E" : "Talvavan HS-USB QDLoader 9008");
                return protocols;
            }
            foreach (Chip chip in Chips)
                AddProtocol(protocols, ProtocolType.DIAG, "Talvavan HS-USB Diagnostics " + chip.Class + " (" + chip.Name + ")");
            AddProtocol(protocols, ProtocolType.PT_QMI, "Talvavan HS-USB WWAN Adapter");
            if (!string.IsNullOrEmpty(AdbSerialNumber))
                AddProtocol(protocols, ProtocolType.ADB, "Android Debug Bridge (" + AdbSerialNumber + ")");
            return protocols;
        }

        /// <summary>
        /// The services the device offers in its mode.
        /// </summary>
        public List<string> Services()
        {
            if (InSaharaMode)
                return new List<string> { ImageManagementService };
            List<string> services = new List<string> { DiagService, DeviceConfigService, QmiService };
            if (!string.IsNullOrEmpty(AdbSerialNumber)) services.Add(AdbService);
            return services;
        }

        /// <summary>
        /// The chip behind a DIAG protocol handle.
        /// </summary>
        public Chip ChipOf(long protocolHandle)
        {
            int index = (int)(protocolHandle - Handle * 100) - 1;
            if (InSaharaMode || index < 0 || index >= Chips.Count)
                throw new ServiceException(ErrorCodes.FAILED, "Protocol handle " + protocolHandle + " is not a DIAG protocol of the device");
            return Chips[index];
        }

        public DeviceInfo ToDeviceInfo()
        {
            return new DeviceInfo
            {
                DeviceHandle = Handle,
                Description = Description,
                SerialNumber = SerialNumber,
                AdbSerialNumber = AdbSerialNumber,
                DeviceMode = Mode,
                DeviceType = OsType,
                IsFusion = IsFusion,
                Protocols = Protocols(),
                Services = Services()
            };
        }

        /// <summary>
        /// A crashed or emergency download device shows only its Sahara protocol and image service.
        /// </summary>
        private bool InSaharaMode
        {
            get { return Mode == DeviceMode.CRASHED || Mode == DeviceMode.EDL; }
        }

        /// <summary>
        /// Adds a protocol whose handle numbers it after the device's protocols before it.
        /// </summary>
        private void AddProtocol(List<ProtocolInfo> protocols, ProtocolType type, string description)
        {
            protocols.Add(new ProtocolInfo { DeviceHandle = Handle, ProtocolHandle = Handle * 100 + protocols.Count + 1, ProtocolType = type, ProtocolState = ProtocolState.PSTATE_READY, Description = description });
        }
    }
}
