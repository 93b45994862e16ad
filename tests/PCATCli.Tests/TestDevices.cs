using System;
using System.Diagnostics;
using System.IO;
using Talvavan.PCATApp.DeviceManagerInterface;
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 4)]

namespace Talvavan.PCATCli.Tests
{
    /// <summary>
    /// Tests that call the program's classes in this process share the process-wide device
    /// folder setting, so they run one at a time.
    /// </summary>
    [CollectionDefinition("InProcess", DisableParallelization = true)]
    public class InProcessCollection
    {
    }

    /// <summary>
    /// A fresh temporary copy of the sample devices.
    /// </summary>
    public static class TestDevices
    {
        public const string Single = "8c937456";
        public const string Fusion = "4f2e1a7c";

        public static string Bin
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pcat-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Copy()
        {
            string root = NewFolder();
            CopyTree(Path.Combine(Bin, "devices"), root);
            return root;
        }

        /// <summary>
        /// Points this process's device service at a fresh copy of the sample devices and returns
        /// the copy; only one sample device stays when keep is given.
        /// </summary>
        public static string UseInProcess(string keep = null)
        {
            string root = Copy();
            if (keep != null)
                foreach (string folder in Directory.GetDirectories(root))
                    if (!File.ReadAllText(Path.Combine(folder, "device.xml")).Contains("(" + keep + ")"))
                        Directory.Delete(folder, true);
            Environment.SetEnvironmentVariable("QUTS_DEVICES", root);
            // A new client, as each run of the program has, with no error left by an earlier test.
            DeviceManagerInterface.Instance.DisposeQutsClient();
            DeviceManagerInterface.Instance.OnQutsDeviceListRefreshTimer(null);
            return root;
        }

        public static void CopyTree(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to), true);
        }

        /// <summary>
        /// Runs a job of the program in this process and returns what it printed.
        /// </summary>
        public static string Printed(Action job)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                job();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Runs the built program under Mono on the given devices folder and returns what it printed.
        /// </summary>
        public static string Run(string devices, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PCAT.exe") + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            start.EnvironmentVariables["QUTS_DEVICES"] = devices ?? Path.Combine(Bin, "devices");
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }
    }
}
