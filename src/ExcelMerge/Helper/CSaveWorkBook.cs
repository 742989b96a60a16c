/*
 * Saves an Aspose workbook to a path given without an extension, picking the extension and save
 * format from a case-insensitive format name. A failure is shown in an error message box with the
 * flattened message chain and stack trace, then rethrown, so the merge classes' catch blocks still
 * see it.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace ExcelSplitAndMergePackage
{
    internal class CSaveWorkBook
    {

        /// <summary>
        /// path must not include an extension, since one is appended. Callers pass
        /// SaveFormat.Xlsx.ToString() or SaveFormat.Csv.ToString(), which lowercase to the xlsx and
        /// csv cases.
        /// </summary>
        public static void SaveWorkbook(Workbook wb, string path, string format)

        {
            try
            {
                // A null format skips lowercasing and, because a switch on a null string matches
                // no case, falls to the default .xlsx save.
                if (format != null)
                {
                    format = format.ToLower();
                }
                switch (format)
                {
                    case "xlsx":

                        {
                            wb.Save(path + ".xlsx", SaveFormat.Xlsx);

                        }
                        break;
                    case "xls":

                        {
                            wb.Save(path + ".xls", SaveFormat.Excel97To2003);
                        }
                        break;
                    case "csv":

                        {
                            // CSV output is comma-separated and UTF-8 encoded.
                            TxtSaveOptions csvSaveOptions = new TxtSaveOptions(SaveFormat.Csv)
                            {
                                Separator = ',',
                                Encoding = System.Text.Encoding.UTF8
                            };
                            wb.Save(path + ".csv", csvSaveOptions);
                        }
                        break;
                    case "ods":

                        {
                            wb.Save(path + ".ods", SaveFormat.Ods);
                        }
                        break;
                    case "xml":

                        {
                            wb.Save(path + ".xml", SaveFormat.SpreadsheetML);
                        }
                        break;
                    // Any unrecognised format name is saved as .xlsx.
                    default:
                        {
                            wb.Save(path + ".xlsx", SaveFormat.Xlsx);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                string strException = string.Empty;
                strException = e.Message;
                Exception objInner = e;
                while (e.InnerException != null)
                {
                    strException += " " + e.InnerException.Message;
                    e = e.InnerException;
                }

                strException = strException + " Stack Trace: " + objInner.StackTrace;
                MessageBox.Show(strException, "", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // throw; keeps the original exception and its stack trace for the caller.
                throw;

            }
        }

    }

}
