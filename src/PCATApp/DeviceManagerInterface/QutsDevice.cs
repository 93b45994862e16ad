/*
 * Wraps the device service's device records as snapshots and carries the event data raised for
 * them. A QutsDevice copies a record's handle, mode, protocols and services when built and maps
 * protocol names to handles. IsQmiReady, IsServiceInitialized and GetProtocolFromDeviceType read
 * only that snapshot, so seeing a change needs a new record. QutsEventArgs pairs a device with
 * Connected or Refreshed and, for Refreshed, a service name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common;

namespace Talvavan.PCATApp.DeviceManagerInterface
{
    public enum QutsRefreshStatus
    {
        Connected,
        Refreshed
    }

    public class QutsEventArgs : EventArgs
    {
        public QutsDevice Device { get; private set; }
        public QutsRefreshStatus QutsRefreshStatus { get; private set; }

        /// <summary>
        /// The service whose availability changed, for a Refreshed event.
        /// </summary>
        public string Service { get; private set; }

        public QutsEventArgs(QutsDevice device, QutsRefreshStatus status, string service)
        {
            Device = device;
            QutsRefreshStatus = status;
            // A null service, as Connected events pass, becomes an empty string so handlers need
            // not test for null.
            Service = service ?? string.Empty;
        }
    }

    /// <summary>
    /// A device as the device service reports it.
    /// </summary>
    public class QutsDevice
    {
        private readonly DeviceTypes deviceType;
        private readonly List<string> services;

        public QutsDevice(DeviceInfo info)
        {
            DeviceHandle = info.DeviceHandle;
            Description = info.Description;
            SerialNumber = info.SerialNumber;
            AdbSerialNumber = info.AdbSerialNumber;
            DeviceMode = info.DeviceMode;
            IsFusion = info.IsFusion;
            deviceType = info.DeviceType;
            Protocols = info.Protocols;
            services = info.Services;
            ProtocolMap = new Dictionary<string, long>();
            foreach (ProtocolInfo protocol in Protocols)
                ProtocolMap[ProtocolName(protocol.ProtocolType)] = protocol.ProtocolHandle;
        }

        public long DeviceHandle { get; private set; }
        public string Description { get; private set; }
        public string SerialNumber { get; private set; }
        public string AdbSerialNumber { get; private set; }
        public DeviceMode DeviceMode { get; private set; }
        public bool IsFusion { get; private set; }
        public List<ProtocolInfo> Protocols { get; private set; }

        /// <summary>
        /// Protocol names (and, once Devices.UpdateDeviceType has run, chip names) to protocol handles.
        /// </summary>
        public Dictionary<string, long> ProtocolMap { get; private set; }

        public bool IsQmiReady
        {
            // True only when some QMI protocol is listed and is in the ready state.
            get { return Protocols.Any(p => p.ProtocolType == ProtocolType.PT_QMI && p.ProtocolState == ProtocolState.PSTATE_READY); }
        }

        public DeviceTypes GetDeviceType()
        {
            return deviceType;
        }

        public bool IsServiceInitialized(string serviceName)
        {
            // Exact, case-sensitive match against the services listed when this snapshot was made.
            return services.Contains(serviceName);
        }

        /// <summary>
        /// The DIAG protocol of the chip that deviceType names (its class, MDM or MSM, or its chip
        /// name); an empty deviceType takes the first chip and is set to its class. 0 when none.
        /// </summary>
        public long GetProtocolFromDeviceType(ref string deviceType)
        {
            List<ProtocolInfo> diagProtocols = Protocols.Where(p => p.ProtocolType == ProtocolType.DIAG).ToList();
            if (diagProtocols.Count == 0) return 0;
            if (string.IsNullOrEmpty(deviceType))
            {
                // Takes the second-to-last space-separated word of the first DIAG protocol's
                // description; for "Port A MDM 3" that is "MDM".
                string[] words = diagProtocols[0].Description.Split(' ');
                deviceType = words[words.Length - 2];
                return diagProtocols[0].ProtocolHandle;
            }
            // Escaping and word boundaries make the name match as a whole word, ignoring case;
            // "MSM" does not match inside "MSM8996" because no boundary follows its last letter.
            string pattern = @"\b" + Regex.Escape(deviceType) + @"\b";
            ProtocolInfo match = diagProtocols.FirstOrDefault(p => Regex.IsMatch(p.Description, pattern, RegexOptions.IgnoreCase));
            return match == null ? 0 : match.ProtocolHandle;
        }

        public bool IsDeviceTypeExist(string deviceType)
        {
            // deviceType is a by-value copy here, so the ref update in GetProtocolFromDeviceType
            // does not reach the caller; a null or empty name is false without a lookup.
            return !string.IsNullOrEmpty(deviceType) && GetProtocolFromDeviceType(ref deviceType) != 0;
        }

        internal IEnumerable<string> Services
        {
            get { return services; }
        }

        private static string ProtocolName(ProtocolType type)
        {
            switch (type)
            {
                case ProtocolType.DIAG: return "DIAG";
                case ProtocolType.PT_QMI: return "QMI";
                case ProtocolType.Sahara: return "SAHARA";
            }
            // Other protocol types keep their enum name.
            return type.ToString();
        }
    }
}
