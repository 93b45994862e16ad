// Stand-in for the device service's device configuration service (namespace DeviceConfigService):
// the flags of an NV read.
namespace DeviceConfigService
{
    public enum NvReturnFlags
    {
        OutRaw = 0,
        OutDecoded = 1
    }
}
