// Stand-in for Aspose.Cells (a paid library, not used here): reading and writing CSV text
// (comma separated, quoted fields with doubled quotes inside).
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose.Cells
{
    /// <summary>
    /// This class is used to read a workbook from CSV text and write its first sheet as CSV text.
    /// </summary>
    internal class CCsvFile
    {
        #region Function(s)
        /// <summary>
        /// This function is used to load a CSV file into one sheet named after the file.
        /// </summary>
        public static void Read(Workbook objWorkbook, string strFileName)
        {
            string strText = File.ReadAllText(strFileName);
            Worksheet objSheet = objWorkbook.Worksheets.Add(new string(Path.GetFileNameWithoutExtension(strFileName).Take(31).ToArray()));
            StringBuilder objField = new StringBuilder();
            bool isQuoted = false;
            int iRow = 0;
            int iColumn = 0;
            for (int iChar = 0; iChar < strText.Length; iChar++)
            {
                char chCurrent = strText[iChar];
                bool isNextQuote = iChar + 1 < strText.Length && strText[iChar + 1] == '"';
                if (isQuoted)
                {
                    if (chCurrent != '"')
                    {
                        objField.Append(chCurrent);
                    }
                    else if (isNextQuote)
                    {
                        objField.Append('"');
                        iChar++;
                    }
                    else
                    {
                        isQuoted = false;
                    }
                }
                else if (chCurrent == '"')
                {
                    isQuoted = true;
                }
                else if (chCurrent == ',')
                {
                    PutField(objSheet, iRow, iColumn++, objField);
                }
                else if (chCurrent == '\r' || chCurrent == '\n')
                {
                    if (chCurrent == '\r' && iChar + 1 < strText.Length && strText[iChar + 1] == '\n')
                    {
                        iChar++;
                    }
                    PutField(objSheet, iRow++, iColumn, objField);
                    iColumn = 0;
                }
                else
                {
                    objField.Append(chCurrent);
                }
            }
            PutField(objSheet, iRow, iColumn, objField);
        }

        /// <summary>
        /// This function is used to write the first sheet of a workbook as CSV text.
        /// </summary>
        public static void Write(Workbook objWorkbook, Stream objStream, TxtSaveOptions objSaveOptions)
        {
            Cells objCells = objWorkbook.Worksheets[0].Cells;
            int iMaxColumn = objCells.MaxDataColumn;
            using (StreamWriter objWriter = new StreamWriter(objStream, objSaveOptions.Encoding, 4096, true))
            {
                for (int iRow = 0; iRow <= objCells.MaxDataRow; iRow++)
                {
                    for (int iColumn = 0; iColumn <= iMaxColumn; iColumn++)
                    {
                        string strValue = objCells[iRow, iColumn].StringValue;
                        if (strValue.IndexOfAny(new[] { objSaveOptions.Separator, '"', '\r', '\n' }) >= 0)
                        {
                            strValue = "\"" + strValue.Replace("\"", "\"\"") + "\"";
                        }
                        objWriter.Write(iColumn > 0 ? objSaveOptions.Separator + strValue : strValue);
                    }
                    objWriter.Write("\r\n");
                }
            }
        }

        /// <summary>
        /// This function is used to put a read field into its cell, as a number where it reads as one.
        /// </summary>
        private static void PutField(Worksheet objSheet, int iRow, int iColumn, StringBuilder objField)
        {
            string strField = objField.ToString();
            objField.Clear();
            double dblNumber;
            if (double.TryParse(strField, NumberStyles.Float, CultureInfo.InvariantCulture, out dblNumber))
            {
                objSheet.Cells.SetValue(iRow, iColumn, dblNumber);
            }
            else if (strField.Length > 0)
            {
                objSheet.Cells.SetValue(iRow, iColumn, strField);
            }
        }
        #endregion
    }
}
