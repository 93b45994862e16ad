/*
 * Reads the first command-line argument and maps it to a PrimaryOption, defaulting to None.
 * ParseArguments must run before PrimaryOption is read, because the constructor only stores the
 * arguments.
 */
using Talvavan.Logging;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Talvavan.PCATCli
{
    class PCATCliOptions
    {
        /// <summary>
        /// Only Args[0] is ever examined; any later arguments are ignored here.
        /// </summary>
        private string[] Args;
        public PrimaryOption PrimaryOption { get; private set; }
        public PCATCliOptions(string[] args)
        {
            Args = args;
        }

        /// <summary>
        /// Returns true only for a dash followed by text that names a PrimaryOption member,
        /// ignoring case. An argument with no dash sets Help but still returns false. An exception,
        /// such as a null args array reaching Count, is logged and gives false.
        /// </summary>
        internal bool ParseArguments()
        {
            bool retValue = false;
            try
            {
                // Reset first, so a repeated call cannot keep an earlier result.
                this.PrimaryOption = PrimaryOption.None;

                if (Args.Count() == 0)
                    this.PrimaryOption = PrimaryOption.None;
                else
                {
                    // Group 1 captures everything after the leading dash, so "-help" gives "help"
                    // and a bare "-" gives an empty group, which leaves None.
                    MatchCollection mcl = Regex.Matches(Args[0], @"^-(.*)");
                    if (mcl.Count == 0)
                        this.PrimaryOption = PrimaryOption.Help;
                    else if (mcl[0].Groups[1].Length > 0)
                    {
                        PrimaryOption primaryOption = PrimaryOption.None;
                        if (System.Enum.TryParse(mcl[0].Groups[1].Value, true, out primaryOption))
                        {
                            retValue = true;
                            this.PrimaryOption = primaryOption;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            return retValue;
        }
    }
}
