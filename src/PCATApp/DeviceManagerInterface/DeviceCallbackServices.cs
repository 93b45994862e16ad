/*
 * A static hub through which device services report the progress of long operations and EFS
 * readiness to any subscribed handlers.
 */
using System;

namespace Talvavan.PCATApp.DeviceManagerInterface
{
    /// <summary>
    /// Events the device services raise: progress of a long operation and EFS readiness.
    /// </summary>
    public static class DeviceCallbackServices
    {
        public delegate void OnDeviceServiceEventDelegate(string serviceName, long eventId, string eventDescription);

        public static event OnDeviceServiceEventDelegate OnDeviceServiceEvent;

        public static event Action<string> OnEfsReadyEvent;

        public static void RaiseDeviceServiceEvent(string serviceName, long eventId, string eventDescription)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op, and the same
            // holds for the EFS event.
            OnDeviceServiceEvent?.Invoke(serviceName, eventId, eventDescription);
        }

        public static void RaiseEfsReadyEvent(string message)
        {
            OnEfsReadyEvent?.Invoke(message);
        }
    }
}
