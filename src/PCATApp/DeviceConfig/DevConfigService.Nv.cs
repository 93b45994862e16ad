using System;

namespace Talvavan.PCATApp.DeviceConfig
{
    public partial class DevConfigService
    {
        public string GetNvItemData(string nvItemOrId, int sub, sbyte portType, DeviceConfigService.NvReturnFlags flags) { throw new NotImplementedException(); }
        public bool SetNvItem(string nvItemOrId, int sub, string values) { throw new NotImplementedException(); }
    }
}
