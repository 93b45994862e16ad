using System;
using Common;
using Talvavan.Logging;

namespace Talvavan.PCATApp.DeviceManagerInterface
{
    /// <summary>
    /// The outcome of a service's last call: its error code and reason.
    /// </summary>
    public class ServiceResponse
    {
        public short ErrorCode { get; private set; }
        public string ErrorString { get; private set; }

        public ServiceResponse()
        {
            ErrorString = string.Empty;
        }

        /// <summary>
        /// Runs a call of the device service and keeps its outcome; true when it succeeded.
        /// </summary>
        public bool Call(Action call)
        {
            try
            {
                call();
                Set(ErrorCodes.SUCCESS, string.Empty);
                return true;
            }
            catch (Quts.ServiceException ex)
            {
                Set(ex.ErrorCode, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Device service call failed");
                Set(ErrorCodes.FAILED, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Keeps an outcome; false unless it is a success.
        /// </summary>
        public bool Set(ErrorCodes errorCode, string errorString)
        {
            ErrorCode = (short)errorCode;
            ErrorString = errorString;
            return errorCode == ErrorCodes.SUCCESS;
        }
    }
}
