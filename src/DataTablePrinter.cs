/*
 * Renders a DataTable to the console, either as a column-aligned table or as a name/value list for
 * each row. The constructor binds the instance to the shared CliConsole and sets its colours to
 * the current console colours. Print then writes through that console and highlights cells whose
 * text is exactly Default, Active or Pending. Print2 builds each table line as one string and
 * sends it through Logger.ConsoleLog, with no highlighting. In both table layouts a column's width
 * is the larger of its longest cell text and its column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Talvavan.Logging;
namespace Talvavan.PCATCli
{
    public class DataTablePrinter
    {
        protected static int originalLeft;
        protected static int originalTop;

        private DataTable dataTable;
        private CliConsole cliConsole;

        public DataTablePrinter(DataTable table)
        {
            dataTable = table;
            cliConsole = CliConsole.Instance;
            cliConsole.SetColor(Console.BackgroundColor, Console.ForegroundColor);
        }

        /// <summary>
        /// Writes a blank line first, then the chosen layout; for any PrintType other than TABLE or
        /// LIST only that blank line is written.
        /// </summary>
        public void Print(PrintType printType = PrintType.TABLE)
        {
            cliConsole.WriteLine("");
            if (printType == PrintType.TABLE)
            {
                // Gives the width of the widest cell's printed text in each column. DBNull prints
                // as an empty string. A column with no rows starts at width 0.
                List<int> maxColumnsLen = Enumerable.Range(0, dataTable.Columns.Count)
                    .Select(column => dataTable.AsEnumerable()
                        .Select(row => row[column])
                        .Select(value => value.ToString())
                        .Select(value => value.Length)
                        .DefaultIfEmpty(0)
                        .Max())
                    .ToList();

                cliConsole.Write(" ");
                // The header loop widens each width to the column name when the name is longer,
                // and the data rows below reuse the same list for padding. Example: a column named
                // "Status" (6) over cells "On" and "Off" gets width 6, so "On" prints as "On    ".
                // Every header is followed by " | " except the last, which ends the line.
                for (int i = 0; i < maxColumnsLen.Count; i++)
                {
                    if (maxColumnsLen[i] < dataTable.Columns[i].ToString().Length)
                    {
                        maxColumnsLen[i] = dataTable.Columns[i].ToString().Length;
                    }
                    string dataTableColumn = dataTable.Columns[i].ToString();
                    dataTableColumn = dataTableColumn.PadRight(maxColumnsLen[i]);

                    if (i == maxColumnsLen.Count - 1)
                    {
                        cliConsole.Write(dataTableColumn + "\n");
                    }
                    else
                    {
                        cliConsole.Write(dataTableColumn + " | ");
                    }


                }

                // Each row starts with one space to line up with the header's leading space, so
                // the separators fall in the same columns as the header's.
                foreach (DataRow dr in dataTable.Rows)
                {
                    cliConsole.Write(" ");
                    for (int i = 0; i < maxColumnsLen.Count; i++)
                    {
                        string itemVal = dr.ItemArray[i].ToString();
                        string dataRow = itemVal.PadRight(maxColumnsLen[i]);

                        // The last cell is written plain and ends the line; only the other cells
                        // go through the Default/Active/Pending colouring below.
                        if (i == maxColumnsLen.Count - 1)
                        {
                            cliConsole.Write(dataRow + "\n");
                        }
                        else
                        {
                            //format: Default | Active | Pending
                            if (String.Compare(itemVal, "Default") == 0)
                            {
                                // The match is exact and case-sensitive. Only the padded text is
                                // coloured, and the colour is reset before " | " is written, so
                                // the separator stays in the normal colour.
                                cliConsole.WarningColor();
                                cliConsole.Write(dataRow);
                                cliConsole.ResetColor();
                                cliConsole.Write(" | ");
                            }
                            else if (String.Compare(itemVal, "Active") == 0)
                            {
                                cliConsole.InfoColor();
                                cliConsole.Write(dataRow);
                                cliConsole.ResetColor();
                                cliConsole.Write(" | ");
                            }
                            else if (String.Compare(itemVal, "Pending") == 0)
                            {
                                cliConsole.SetCustomColor(ConsoleColor.Blue, ConsoleColor.White);
                                cliConsole.Write(dataRow);
                                cliConsole.ResetColor();
                                cliConsole.Write(" | ");
                            }
                            else
                            {
                                cliConsole.Write(dataRow + " | ");
                            }
                        }
                    }
                }
                cliConsole.WriteLine("");
            }
            else if (printType == PrintType.LIST)
            {
                // LIST mode pads every column name to the longest name so the colons line up.
                // Example: names "Id" and "Status" give width 6, so a row prints " Id    : 7" and
                // " Status: Active".
                int bigLen = 0;

                List<string> columnList = new List<string>();
                foreach (DataColumn dc in dataTable.Columns)
                {
                    if (bigLen < dc.ColumnName.Length)
                    {
                        bigLen = dc.ColumnName.Length;
                    }
                }

                foreach (DataColumn dc in dataTable.Columns)
                {
                    string dataTableColumn = dc.ColumnName;
                    dataTableColumn = dataTableColumn.PadRight(bigLen);
                    columnList.Add(dataTableColumn);
                }

                cliConsole.WriteLine("");
                // Each row prints one line per column, with the value coloured by the same
                // exact-match rule as the table, and a blank line after the row separates records.
                foreach (DataRow dr in dataTable.Rows)
                {
                    for (int i = 0; i < columnList.Count; i++)
                    {
                        string leftSide = columnList[i];
                        string rightSide = dr.ItemArray[i].ToString();
                        cliConsole.Write(" " + leftSide + ": ");
                        if (String.Compare(rightSide, "Default") == 0)
                        {
                            cliConsole.WarningColor();
                            cliConsole.Write(rightSide);
                            cliConsole.ResetColor();
                        }
                        else if (String.Compare(rightSide, "Active") == 0)
                        {
                            cliConsole.InfoColor();
                            cliConsole.Write(rightSide);
                            cliConsole.ResetColor();
                        }
                        else if (String.Compare(rightSide, "Pending") == 0)
                        {
                            cliConsole.SetCustomColor(ConsoleColor.Blue, ConsoleColor.White);
                            cliConsole.Write(rightSide);
                            cliConsole.ResetColor();
                        }
                        else
                        {
                            cliConsole.Write(rightSide);
                        }

                        cliConsole.Write("\n");
                    }
                    cliConsole.WriteLine("");
                }

            }
        }

        /// <summary>
        /// Only the TABLE layout is produced here; any other PrintType writes nothing.
        /// </summary>
        public void Print2(PrintType printType = PrintType.TABLE)
        {
            if (printType == PrintType.TABLE)
            {
                List<int> maxColumnsLen = Enumerable.Range(0, dataTable.Columns.Count)
                    .Select(column => dataTable.AsEnumerable()
                        .Select(row => row[column])
                        .Select(value => value.ToString())
                        .Select(value => value.Length)
                        .DefaultIfEmpty(0)
                        .Max())
                    .ToList();

                string header = string.Empty;
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    if (maxColumnsLen[i] < dataTable.Columns[i].ToString().Length)
                        maxColumnsLen[i] = dataTable.Columns[i].ToString().Length;
                    // Every cell is prefixed by two spaces and followed by "|" except the last.
                    // Example: headers "Name" and "Status" with widths 4 and 6 give "  Name|
                    // Status".
                    header += "  " + dataTable.Columns[i].ToString().PadRight(maxColumnsLen[i]) + (i != dataTable.Columns.Count - 1 ? "|" : "");
                }
                // The header and each row are logged as separate single-line messages at Info
                // level.
                Logger.ConsoleLog(header, LogLevel.Info, null, false);
                foreach (DataRow dr in dataTable.Rows)
                {
                    string row = string.Empty;
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        row += "  " + dr.ItemArray[i].ToString().PadRight(maxColumnsLen[i]) + (i != dataTable.Columns.Count - 1 ? "|" : "");
                    }
                    Logger.ConsoleLog(row, LogLevel.Info, null, false);
                }
            }
        }
    }
}
