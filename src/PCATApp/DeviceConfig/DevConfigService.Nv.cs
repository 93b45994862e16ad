namespace Talvavan.PCATApp.DeviceConfig
{
    public partial class DevConfigService
    {
        /// <summary>
        /// The value of an NV item (number or name) of a subscription, as text; null when the
        /// read fails. The service reads over the DIAG link it is open on, whatever portType says.
        /// </summary>
        public string GetNvItemData(string nvItemOrId, int sub, sbyte portType, DeviceConfigService.NvReturnFlags flags)
        {
            string value = null;
            return Call(d => value = Quts.NvClient.Read(d, nvItemOrId, sub)) ? value : null;
        }

        /// <summary>
        /// Stores a value, in the form a read gives it (e.g. "0,GWL"), in an NV item of a subscription.
        /// </summary>
        public bool SetNvItem(string nvItemOrId, int sub, string values)
        {
            return Call(d => Quts.NvClient.Write(d, nvItemOrId, sub, values));
        }
    }
}
