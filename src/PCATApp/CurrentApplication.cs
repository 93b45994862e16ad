/*
 * Builds a SoftwareInfo for a product name, taking its version from the running program's entry
 * assembly; the constructor sets only the product, so the version is filled in afterwards through
 * SetVersion.
 */
using System.Reflection;

namespace Talvavan.PCATApp
{
    public class SoftwareInfo
    {
        public string Product { get; private set; }
        public string Version { get; private set; }

        public SoftwareInfo(string product)
        {
            Product = product;
        }

        public void SetVersion(string version)
        {
            Version = version;
        }
    }

    public static class CurrentApplication
    {
        /// <summary>
        /// The product's version, as the build stamps it on the program.
        /// </summary>
        public static SoftwareInfo GetPcatVersionInfo(string product)
        {
            SoftwareInfo info = new SoftwareInfo(product);
            info.SetVersion(Assembly.GetEntryAssembly()?.GetName().Version?.ToString());
            return info;
        }
    }
}
