/*
 * Keeps a shared list of the device service's devices current and tells subscribers about new
 * devices and mode changes. The lazily created singleton connects a client, loads the first list
 * and starts a timer that rereads the list every second. The timer callback, Instance and
 * DisposeQutsClient all take one lock. Calls such as RebootDevice keep their outcome in Response.
 * GetDeviceMode and the wait helpers query the service afresh rather than reading Devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Talvavan.CommonUtils;
using Talvavan.Logging;

namespace Talvavan.PCATApp.DeviceManagerInterface
{
    /// <summary>
    /// The client of the device service's device manager. It keeps the list of devices fresh on a
    /// timer and raises QUTSEvent when a device appears or its mode or services change.
    /// </summary>
    public partial class DeviceManagerInterface
    {
        private const int RefreshPeriodMs = 1000;
        private static readonly object syncRoot = new object();
        private static DeviceManagerInterface instance;
        private Timer refreshTimer;

        public static List<QutsDevice> Devices { get; private set; } = new List<QutsDevice>();

        public static event EventHandler<QutsEventArgs> QUTSEvent;

        public ServiceResponse Response { get; private set; } = new ServiceResponse();

        public Device.Manager.DeviceManager.Client DeviceManagerService { get; private set; }

        private DeviceManagerInterface()
        {
            // If creating the client or listing the devices throws, the reason stays in Response
            // and Devices keeps its empty initial list.
            Response.Call(() =>
            {
                DeviceManagerService = new Device.Manager.DeviceManager.Client("PCATCli");
                Devices = DeviceManagerService.getDeviceList().Select(d => new QutsDevice(d)).ToList();
            });
            refreshTimer = new Timer(OnQutsDeviceListRefreshTimer, null, RefreshPeriodMs, RefreshPeriodMs);
        }

        public static DeviceManagerInterface Instance
        {
            get
            {
                lock (syncRoot)
                {
                    // Built on first access under syncRoot so concurrent callers share one
                    // instance; after DisposeQutsClient the next access builds a new one.
                    if (instance == null) instance = new DeviceManagerInterface();
                    return instance;
                }
            }
        }

        /// <summary>
        /// Fills the names of the service's clients; returns their count.
        /// </summary>
        public int GetClients(ref List<string> clientNames)
        {
            List<string> names = Utils.ExecuteQutsRpc(() => DeviceManagerService.getClientList(), true);
            // A null result from the RPC gives an empty list and a count of 0.
            clientNames = names ?? new List<string>();
            return clientNames.Count;
        }

        /// <summary>
        /// Reads the device list again, replaces Devices and raises QUTSEvent for each device that
        /// appeared (Connected) and, for a device whose mode changed, each service it offers now (Refreshed).
        /// </summary>
        public void OnQutsDeviceListRefreshTimer(object state)
        {
            List<QutsEventArgs> events = new List<QutsEventArgs>();
            lock (syncRoot)
            {
                List<DeviceInfo> infos = Utils.ExecuteQutsRpc(() => DeviceManagerService.getDeviceList(), true);
                // When the read fails, this refresh is skipped, Devices keeps its last list and no
                // events are raised.
                if (infos == null) return;
                List<QutsDevice> previous = Devices;
                List<QutsDevice> current = infos.Select(d => new QutsDevice(d)).ToList();
                foreach (QutsDevice device in current)
                {
                    // Devices are matched by handle; a device missing from the new list just drops
                    // out, with no event.
                    QutsDevice before = previous.FirstOrDefault(d => d.DeviceHandle == device.DeviceHandle);
                    if (before == null)
                        events.Add(new QutsEventArgs(device, QutsRefreshStatus.Connected, null));
                    else if (before.DeviceMode != device.DeviceMode)
                        events.AddRange(device.Services.Select(s => new QutsEventArgs(device, QutsRefreshStatus.Refreshed, s)));
                }
                // Devices is replaced as a whole rather than changed in place, so code holding the
                // old list keeps a consistent view.
                Devices = current;
            }
            // Handlers run after the lock is released, so a slow handler does not hold up Instance
            // or DisposeQutsClient.
            foreach (QutsEventArgs e in events)
                QUTSEvent?.Invoke(this, e);
        }

        public DeviceMode GetDeviceMode(QutsDevice device)
        {
            QutsDevice current = Find(device);
            // Unknown when the device is no longer listed or the list cannot be read.
            return current == null ? DeviceMode.Unknown : current.DeviceMode;
        }

        public bool RebootDevice(QutsDevice device, int timeoutSeconds = 0)
        {
            return Response.Call(() => DeviceManagerService.rebootDevice(device.DeviceHandle));
        }

        public bool WaitForServiceAvailable(QutsDevice device, string serviceName, int timeoutSeconds)
        {
            return WaitFor(device, d => d.IsServiceInitialized(serviceName), timeoutSeconds);
        }

        public bool WaitForDeviceMode(QutsDevice device, DeviceMode mode, int timeoutSeconds)
        {
            return WaitFor(device, d => d.DeviceMode == mode, timeoutSeconds);
        }

        public void DisposeQutsClient()
        {
            lock (syncRoot)
            {
                // Done under the lock so a refresh is not mid-way through its list update;
                // clearing instance makes the next Instance access reconnect.
                refreshTimer?.Dispose();
                refreshTimer = null;
                DeviceManagerService = null;
                instance = null;
            }
        }

        private bool WaitFor(QutsDevice device, Func<QutsDevice, bool> condition, int timeoutSeconds)
        {
            // Polls every 500 ms, checking the condition before the deadline, so a timeout of 0 or
            // less still gives one check; a 10-second timeout gives about 20 checks, each on a
            // fresh device list.
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (true)
            {
                QutsDevice current = Find(device);
                if (current != null && condition(current)) return true;
                if (DateTime.Now >= end) return false;
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// The device as the service reports it now.
        /// </summary>
        private QutsDevice Find(QutsDevice device)
        {
            // Each lookup is a new RPC, so waits and GetDeviceMode see changes before the refresh
            // timer does.
            List<DeviceInfo> infos = Utils.ExecuteQutsRpc(() => DeviceManagerService.getDeviceList(), true);
            DeviceInfo info = infos?.FirstOrDefault(d => d.DeviceHandle == device.DeviceHandle);
            return info == null ? null : new QutsDevice(info);
        }
    }
}
