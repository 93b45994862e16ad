// Stand-in for the licence service client (LimeClient.Net). It always refuses: no product,
// feature, key, setting or date makes a check pass.
namespace LimeClient.Net
{
    public enum LimeReturnCode
    {
        LIME_RC_SUCCESS = 0,
        LIME_RC_LICENSE_NOT_FOUND = 1
    }

    public static class LimeClient
    {
        /// <summary>
        /// Checks a feature of a product against the licence server; this stand-in has no
        /// licence server and refuses every feature.
        /// </summary>
        public static LimeReturnCode CheckFeature(string productId, string featureId)
        {
            return LimeReturnCode.LIME_RC_LICENSE_NOT_FOUND;
        }
    }
}
