/*
 * Gives the CLI one shared wrapper around System.Console that sets preset colours, writes text and
 * mirrors lines into the Logger. The single instance comes from Instance, whose first use records
 * the console's colours and window sizes. SetColor stores a colour pair without applying it, and
 * ResetColor later applies that stored pair, so the usual sequence is a preset such as ErrorColor,
 * some output, then ResetColor. Each output and colour method skips Console when isNonConsoleApp
 * is set, and catches and logs any exception instead of rethrowing it.
 */
using Talvavan.Logging;
using Talvavan.CommonUtils;
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591
namespace Talvavan.PCATCli
{
    /// <summary>
    /// This class describes the CliConsole Implementation
    /// </summary>
    public class CliConsole
    {
        #region Constructor
        /// <summary>
        /// Private so that instances come only from Instance. The colours the console reports at
        /// this moment become the pair ResetColor returns to until SetColor replaces it.
        /// </summary>
        private CliConsole()
        {
            try
            {
                // Set before any Console call, so the flag is already false even if one of the
                // reads below throws.
                isNonConsoleApp = false;
                consoleColorBackground = Console.BackgroundColor;
                consoleColorForeground = Console.ForegroundColor;
                consoleHeight = Console.WindowHeight;
                consoleWidth = Console.WindowWidth;
                consoleTop = Console.WindowTop;
                consoleLeft = Console.WindowLeft;
                consoleWidthLargest = Console.LargestWindowWidth;
                consoleHeightLargest = Console.LargestWindowHeight;
            }
            catch(Exception ex)
            {
                // A failing read leaves that field and every later one at its default
                // (ConsoleColor.Black for the colours, 0 for the sizes). The exception is only
                // logged, and the instance is still created.
                Logger.LogException(ex, "Exception in CliConsole.CliConsole()");
            }
        }
        #endregion Constructor

        #region Variables
        /// <summary>
        /// Lock object used only while the singleton is being created.
        /// </summary>
        static Object syncRoot = new Object();
        /// <summary>
        /// Colour pair that ResetColor applies. It is read from the console at construction and
        /// overwritten by SetColor.
        /// </summary>
        private ConsoleColor consoleColorBackground;
        private ConsoleColor consoleColorForeground;
        private int consoleWidth;
        private int consoleHeight;
        private int consoleWidthLargest;
        private int consoleHeightLargest;
        private int consoleTop;
        private int consoleLeft;
        /// <summary>
        /// Every output and colour method checks this before it touches Console. The constructor
        /// sets it to false.
        /// </summary>
        private bool isNonConsoleApp;
        /// <summary>
        /// Volatile so that a thread reading it outside the lock sees a fully constructed object.
        /// </summary>
        private static volatile CliConsole instance;
        #endregion Variables

        /// <summary>
        /// Instance of CliConsole
        /// </summary>
        public static CliConsole Instance
        {
            get
            {
                // Double-checked locking: the unlocked test avoids taking the lock once the
                // instance exists. The test inside the lock stops two threads that both saw null
                // from each building an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new CliConsole();
                    }
                }
                return instance;
            }
        }

        #region APIs
        /// <summary>
        /// Reset to default color.
        /// </summary>
        public void ResetColor()
        {
            // Restores the colours recorded by SetColor. Until SetColor has been called, both
            // fields hold the console's colours when the instance was created.
            try
            {
                if (!isNonConsoleApp)
                {
                    Console.ForegroundColor = consoleColorForeground;
                    Console.BackgroundColor = consoleColorBackground;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.ResetColor()");
            }
        }

        /// <summary>
        /// Set the header color (useful for MainMenu)
        /// </summary>
        public void HeaderColor()
        {
            try
            {
                if (!isNonConsoleApp)
                {   
                    // White text on dark blue. It stays in effect until another colour method or
                    // ResetColor changes it.
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.BackgroundColor = ConsoleColor.DarkBlue;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex,"Exception in CliConsole.HeaderColor()");
            }
        }

        /// <summary>
        /// Set the error color
        /// </summary>
        public void ErrorColor()
        {
            try
            {
                if (!isNonConsoleApp)
                {   
                    // White on dark red. Each preset sets both colours, so the previous background
                    // does not show through.
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.BackgroundColor = ConsoleColor.DarkRed;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.ErrorColor()");
            }
        }

        /// <summary>
        /// Set Warning color
        /// </summary>
        public void WarningColor()
        {
            try
            {
                if (!isNonConsoleApp)
                {   
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.BackgroundColor = ConsoleColor.DarkYellow;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.WarningColor()");
            }
        }

        /// <summary>
        /// Set Infomational message
        /// </summary>
        public void InfoColor()
        {
            try
            {
                if (!isNonConsoleApp)
                {   
                    Console.ForegroundColor = ConsoleColor.White;
                    Console.BackgroundColor = ConsoleColor.DarkGreen;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.InfoColor()");
            }
        }

        /// <summary>
        /// Set console color
        /// </summary>
        /// <param name="background">Window background color</param>
        /// <param name="foreground">Console foreground color</param>
        public void SetColor(ConsoleColor background, ConsoleColor foreground)
        {
            try
            {
                if (!isNonConsoleApp)
                {   
                    // Only records the pair; the console's colours do not change until ResetColor
                    // runs. For example, SetColor(Black, Gray) followed by ErrorColor and then
                    // ResetColor leaves Gray text on Black.
                    consoleColorForeground = foreground;
                    consoleColorBackground = background;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.SetColor()");
            }
        }

        /// <summary>
        /// Set console color
        /// </summary>
        public void SetCustomColor(ConsoleColor background, ConsoleColor foreground)
        {
            try
            {
                if (!isNonConsoleApp)
                {
                    // Applies the colours at once, unlike SetColor, and leaves the stored pair
                    // used by ResetColor unchanged.
                    Console.ForegroundColor = foreground;
                    Console.BackgroundColor = background;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.SetCustomColor()");
            }
        }

        /// <summary>
        /// WriteLine with specified log level
        /// </summary>
        /// <param name="message">Log message to be printed on the Console window</param>
        /// <param name="logLevel"></param>
        public void WriteLine(string message = "", LogLevel logLevel = LogLevel.Info)
        {
            try
            {
                // Only the console write depends on the flag; the message is logged below either
                // way.
                if (!isNonConsoleApp)
                {
                    Console.WriteLine(message);
                }

                // The log level picks the Logger method. A level outside these four cases is
                // written to the console but not logged. The default call WriteLine() prints a
                // blank line and logs an empty Info entry.
                switch (logLevel)
                {
                    case LogLevel.Info:
                        {
                            Logger.LogInfo(message);
                            break;
                        }
                    case LogLevel.Warn:
                        {
                            Logger.LogWarning(message);
                            break;
                        }
                    case LogLevel.Error:
                        {
                            Logger.LogError(message);
                            break;
                        }
                    case LogLevel.Debug:
                        {
                            Logger.LogDebug(message);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // If the console write throws, the switch is skipped and the message itself is not
                // logged; only the exception is.
                Logger.LogException(ex, "Exception in CliConsole.WriteLine()");
            }
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="message">Log message to be printed on the Console window</param>
        public void Write(String message)
        {
            try
            {
                if (!isNonConsoleApp)
                {
                    // Unlike WriteLine, text written here is not sent to the Logger.
                    Console.Write(message);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Exception in CliConsole.Write()");
            }
        }

        /// <summary>
        /// Check whether console is attached or not
        /// </summary>
        /// <returns>TRUE : Console attached , False : Console not attached </returns>
        public bool IsConsoleAttached()
        {
            // Starts as true, so the method reports a console as attached on Linux and whenever
            // the check below throws.
            bool isConsoleAttached = true;

            try
            {
                // if GetConsoleWindow is not availabile then it is another process hence throw an exception.
                if (false == Utils.IsLinuxOS)
                {
                    // GetConsoleWindow returns a zero handle when the process has no console
                    // window.
                    if (IntPtr.Zero == GetConsoleWindow())
                        isConsoleAttached = false;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the default value of true is returned.
                Logger.LogException(ex, "Exception in CliConsole.IsConsoleAttached()");
            }
            return isConsoleAttached;
        }

        // Suppress spaces
        public static string ConstSpace = "\t\t\t\t     ";

        /// <summary>
        /// Win32 import. IsConsoleAttached calls it only when Utils.IsLinuxOS is false.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        #endregion APIs
    }
}
#pragma warning restore 1591
