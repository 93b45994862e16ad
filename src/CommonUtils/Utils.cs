using System;
using System.IO;
using System.Threading.Tasks;
using Talvavan.Logging;

namespace Talvavan.CommonUtils
{
    public static class Utils
    {
        public static bool IsLinuxOS
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
        }

        /// <summary>
        /// Creates the directory with its parents; false when it cannot be made.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to create the directory - " + path);
                return false;
            }
        }

        /// <summary>
        /// Returns the path when the file exists, else an empty string; with create, a missing
        /// file is created empty first.
        /// </summary>
        public static string CheckFile(string path, bool create)
        {
            if (IsFileExists(path)) return path;
            if (!create) return string.Empty;
            try
            {
                File.WriteAllBytes(path, new byte[0]);
                return path;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to create the file - " + path);
                return string.Empty;
            }
        }

        public static bool IsFileExists(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
        }

        public static bool IsDirectoryExists(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);
        }

        /// <summary>
        /// Calls the device service; a failed call is logged (when asked) and gives default(T).
        /// </summary>
        public static T ExecuteQutsRpc<T>(Func<T> rpc, bool logException)
        {
            try
            {
                return rpc();
            }
            catch (Exception ex)
            {
                if (logException) Logger.LogException(ex, "Device service call failed");
                return default(T);
            }
        }

        public static Task<T> ExecuteAsTaskAsync<T>(Func<T> func)
        {
            return Task.Run(func);
        }
    }

    public static class StringUtils
    {
        public static bool IsMatch(string input, string pattern, System.Text.RegularExpressions.RegexOptions options)
        {
            return input != null && System.Text.RegularExpressions.Regex.IsMatch(input, pattern, options);
        }
    }

    public static class ConversionExtensions
    {
        /// <summary>
        /// Converts a value to another numeric type, e.g. the text "42.5" to 42.5f.
        /// </summary>
        public static TOut NumericConversion<TIn, TOut>(this TIn value)
        {
            return (TOut)Convert.ChangeType(value, typeof(TOut), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class LicenseManager
    {
        /// <summary>
        /// Asks the licence service whether the feature of the product is licensed.
        /// </summary>
        public static LimeClient.Net.LimeReturnCode CheckLicense(string productId, string featureId)
        {
            return LimeClient.Net.LimeClient.CheckFeature(productId, featureId);
        }
    }
}
