using System;
using System.Globalization;
using System.Reflection;
using Talvavan.Logging;

namespace Talvavan.CliManager
{
    /// <summary>
    /// Turns the "-NAME value" pairs of a command line into the argument set of one CliClasses
    /// value. Names are matched without regard to case to the properties of that set; options not
    /// given keep their defaults. An unknown option, a missing value or a value of the wrong kind
    /// is printed and leaves the argument set null.
    /// </summary>
    public class CliManagerInterface
    {
        public CliManagerInterface(string[] args, CliClasses cliClass)
        {
            switch (cliClass)
            {
                case CliClasses.CrashCollection:
                    commandLineArguments2CrashCollection = Parse<CliArguments2CrashCollection>(args, true);
                    break;
                case CliClasses.DeviceConfiguration:
                    commandLineArguments2DeviceConfiguration = Parse<CliArguments2DeviceConfiguration>(args, true);
                    break;
                case CliClasses.EFSExplorer:
                    commandLineArguments2EFSExplorer = Parse<CliArguments2EFSExplorer>(args, true);
                    break;
                case CliClasses.MBNDownload:
                    commandLineArguments2MBNDownload = Parse<CliArguments2MBNDownload>(args, true);
                    break;
                case CliClasses.NVBrowser:
                    commandLineArguments2NVBrowser = Parse<CliArguments2NVBrowser>(args, true);
                    break;
                case CliClasses.SoftwareDownload:
                    commandLineArguments2SoftwareDownload = Parse<CliArguments2SoftwareDownload>(args, true);
                    break;
                default:
                    commandLineArguments2 = Parse<CliArguments2>(args, false);
                    break;
            }
        }

        public CliArguments2 commandLineArguments2 { get; private set; }
        public CliArguments2CrashCollection commandLineArguments2CrashCollection { get; private set; }
        public CliArguments2DeviceConfiguration commandLineArguments2DeviceConfiguration { get; private set; }
        public CliArguments2EFSExplorer commandLineArguments2EFSExplorer { get; private set; }
        public CliArguments2MBNDownload commandLineArguments2MBNDownload { get; private set; }
        public CliArguments2NVBrowser commandLineArguments2NVBrowser { get; private set; }
        public CliArguments2SoftwareDownload commandLineArguments2SoftwareDownload { get; private set; }

        private static T Parse<T>(string[] args, bool plugin) where T : class, new()
        {
            T result = new T();
            string[] tokens = args ?? new string[0];
            int index = 0;
            // A plugin command line still starts with "-PLUGIN <name>"; the caller has already
            // chosen the plugin by that name, so the pair carries nothing here.
            if (plugin && tokens.Length > 0 && string.Equals(tokens[0], "-PLUGIN", StringComparison.OrdinalIgnoreCase))
            {
                index = 2;
            }
            while (index < tokens.Length)
            {
                string error = SetOption(result, tokens, ref index);
                if (error != null)
                {
                    Logger.ConsoleLog(error + ", please try \"PCAT -Help\"", LogLevel.Fatal, null, false);
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the option at index (and its value) into target and moves index past them.
        /// Returns why it failed, or null.
        /// </summary>
        private static string SetOption(object target, string[] tokens, ref int index)
        {
            string token = tokens[index++];
            if (string.IsNullOrEmpty(token) || token.Length < 2 || token[0] != '-')
            {
                return "Unexpected argument \"" + token + "\", options are given as -NAME <VALUE>";
            }
            string name = token.Substring(1);
            if (index >= tokens.Length)
            {
                return "Missing value for option " + token;
            }
            string value = tokens[index++];

            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                return "Unknown option -" + name;
            }
            Type type = property.PropertyType;
            object parsed = value;
            if (type == typeof(bool))
            {
                bool flag;
                if (!bool.TryParse(value, out flag))
                {
                    return "Invalid value \"" + value + "\" for option -" + property.Name + ", expected TRUE or FALSE";
                }
                parsed = flag;
            }
            else if (type == typeof(int) || type == typeof(long))
            {
                long number;
                if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ||
                    (type == typeof(int) && (number < int.MinValue || number > int.MaxValue)))
                {
                    return "Invalid value \"" + value + "\" for option -" + property.Name + ", expected a whole number";
                }
                parsed = Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            property.SetValue(target, parsed);
            return null;
        }
    }
}
