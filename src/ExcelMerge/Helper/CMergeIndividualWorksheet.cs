/*
 * Merges several workbooks into one new workbook, with each source worksheet as its own sheet, and
 * saves the result as an .xlsx named from the tool name and a timestamp. MergeIndividualWorksheet
 * walks the input paths in order. It reports progress for each file and each sheet through
 * CCalculatePercentage and the progress delegate, and it checks the shared cancellation source
 * before each file and each sheet. Clashing sheet names go through RecursivelyRenameWorksheetName.
 * Without an activated license, only the first 25 rows of each sheet and the shapes near them are
 * copied, through AddShapesIntoTargetSheet. Any exception stops the whole merge before the save.
 */
using AssemblyLogs;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using ExcelSplitAndMergePackage.Properties;
using System;
using System.IO;
using System.Linq;
using System.Threading;
namespace ExcelSplitAndMergePackage
{
    internal class CMergeIndividualWorksheet
    {
        #region Variables
        private ILogger m_objLogger;
        private CSplitExcel.ProgressUpdateHandler m_objProgressUpdateHandler;
        private CCalculatePercentage m_objCalculatePercentage;
        /// <summary>
        /// Shared with the caller, who cancels through it; this class only reads
        /// IsCancellationRequested.
        /// </summary>
        CancellationTokenSource CancellationTokenSource;
        CSplitExcel.DestinationOutputPathAddToList m_objDestinationOutputPathAddToList;
        CSplitExcel.OnProcessComplete m_objOnProcessComplete;
        /// <summary>
        /// Row cap applied to each sheet when the license flag is false; it also bounds which
        /// shapes are copied.
        /// </summary>
        const int iRowCount = 25;
        /// <summary>
        /// Set once by the constructor. It chooses between the full sheet copy and the capped range
        /// copy, and decides whether shapes are filtered by row.
        /// </summary>
        private bool m_isLicenseActivate = false;
        #endregion

        #region Constructor

        public CMergeIndividualWorksheet(ILogger objLogger, CSplitExcel.ProgressUpdateHandler objProgressUpdateHandler, CSplitExcel.DestinationOutputPathAddToList OnProgressAddDestinationPath,
            CSplitExcel.OnProcessComplete onProcessComplete, CCalculatePercentage objCalculatePercentage, bool isLicenseActivate, CancellationTokenSource _cancellationTokenSource)
        {
            m_objLogger = objLogger;
            m_objProgressUpdateHandler = objProgressUpdateHandler;
            m_objCalculatePercentage = objCalculatePercentage;
            CancellationTokenSource = _cancellationTokenSource;
            m_objDestinationOutputPathAddToList = OnProgressAddDestinationPath;
            m_objOnProcessComplete = onProcessComplete;
            m_isLicenseActivate = isLicenseActivate;
            m_objLogger.WriteLog("Merge individual worksheet initialized.");
        }
        #endregion

        #region Method

        /// <summary>
        /// iSuccessCount is passed by reference and rises by one for each file merged without
        /// cancellation, so the caller sees the new total. IsProcessComplete ends true only when
        /// the save returns and no cancellation was requested.
        /// </summary>
        public void MergeIndividualWorksheet(string[] inputFile, string outputDir, ref int iSuccessCount, int iFailureCount, out bool IsProcessComplete)
        {
            string strStatus = "Processing";
            m_objLogger.WriteLog("Merging files with individual worksheet :: Path: \"" + outputDir + "\" :: Ststus: \"" + strStatus + "\"");
            IsProcessComplete = false;
            int iCurrentRow = 0;
            int iRowIndex = 0;
            // Starting suffix handed to RecursivelyRenameWorksheetName on every clash. It is not
            // advanced here, so each rename search starts at _1.
            int iItrname = 1;
            // Stays -1 unless the last file gets past the cancellation check; after the loop it
            // decides whether completion is reported.
            int iCompleteIndex = -1;
            int inputFileslen = 0;
            try
            {
                inputFileslen = inputFile.Length;
                // First progress report, with index 0 and zero rows, before any file is opened.
                m_objCalculatePercentage.CalculatePercentage(strStatus, iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);
                Aspose.Cells.License license = new Aspose.Cells.License();
                license.SetLicense(CResourceManager.AsposeLic);
                Workbook NewWorkBook = new Workbook();
                // Removes the new workbook's default sheets so it holds only copied sheets.
                NewWorkBook.Worksheets.Clear();
                for (int inrow = 0; inrow < inputFile.Length; inrow++)
                {
                    iCurrentRow = 0;
                    strStatus = "Processing";
                    iRowIndex = inrow;
                    m_objCalculatePercentage.CalculatePercentage(strStatus, iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);

                    string inputFileName = inputFile[inrow];
                    // The output folder is registered for this index before the cancellation
                    // check, so even a stopped file has a destination entry.
                    m_objDestinationOutputPathAddToList.Invoke(iRowIndex, outputDir);

                    // A cancelled file is reported as Stopped and skipped, but the loop keeps
                    // going so every remaining index gets its own Stopped report. Only the last
                    // index also triggers the completion callback here.
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        strStatus = "Stopped";
                        m_objLogger.WriteLog(string.Format("Cancelling process {0}.", iRowIndex));
                        m_objCalculatePercentage.CalculatePercentage("Stopped", iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);
                        if (iRowIndex == inputFileslen - 1)
                        {
                            m_objOnProcessComplete.Invoke(iRowIndex, true);
                        }
                    }
                    else
                    {
                        m_objLogger.WriteLog(string.Format("Merging files with individual worksheet :: File: \"{0}\" :: Index: \"{1}\" :: Status: \"{2}\"", inputFileName, iRowIndex, strStatus));
                        Workbook book = new Workbook(inputFileName);
                        iCurrentRow = 0;
                        for (int isheetindex = 0; isheetindex < book.Worksheets.Count; isheetindex++)
                        {
                            // Sheets already added to NewWorkBook stay there after this break, and
                            // the file then ends as Stopped rather than Success.
                            if(CancellationTokenSource.IsCancellationRequested)
                            {
                                m_objLogger.WriteLog("Cancelling process.");
                                break;
                            }
                            var sourceSheet = book.Worksheets[isheetindex];
                            string workSheetName = sourceSheet.Name;
                            // Exact, case-sensitive comparison against the names already in the
                            // new workbook.
                            if (NewWorkBook.Worksheets.Any(x => x.Name == sourceSheet.Name))
                            {
                                workSheetName = RecursivelyRenameWorksheetName(NewWorkBook, inputFileName, workSheetName, iItrname, workSheetName);
                            }
                            else
                            {
                                workSheetName = sourceSheet.Name;
                            }
                            // Capped copy: a range of at most iRowCount rows across all used
                            // columns is copied instead of the whole sheet.
                            if(!m_isLicenseActivate)
                            {
                                // MaxDataColumn and MaxDataRow are zero-based and are -1 for an
                                // empty sheet, so iRow is a row count. For example, MaxDataRow 99
                                // gives 100, which is capped below to 25.
                                int iCol = sourceSheet.Cells.MaxDataColumn;
                                int iRow = sourceSheet.Cells.MaxDataRow + 1;
                                NewWorkBook.Worksheets.Add(workSheetName);
                                var objWorkSheet = NewWorkBook.Worksheets[NewWorkBook.Worksheets.Count - 1];
                                // An empty sheet gives -1; clamping keeps the range at least one
                                // column wide.
                                if (iCol < 0)
                                {
                                    iCol = 0;
                                }

                                int irowCount = 0;
                                if (iRow < iRowCount)
                                {
                                    irowCount = iRow;
                                }
                                else
                                {
                                    irowCount = iRowCount;
                                }
                                Aspose.Cells.Range range = sourceSheet.Cells.CreateRange(0, 0, irowCount, iCol + 1);
                                Aspose.Cells.Range TargetRange = objWorkSheet.Cells.CreateRange(0, 0, range.RowCount, range.ColumnCount);
                                TargetRange.Copy(range);
                                AddShapesIntoTargetSheet(sourceSheet, objWorkSheet);
                                // Progress counts only the rows actually copied, so a 100-row
                                // sheet adds 25 here.
                                iCurrentRow = iCurrentRow + range.RowCount;
                            }
                            else
                            {
                                // Excel allows at most 31 characters in a sheet name, so longer
                                // names are cut and trimmed before the sheet is added.
                                if (workSheetName.Length > 31)
                                {
                                    workSheetName = new string(workSheetName.Take(31).ToArray()).Trim();
                                }

                                NewWorkBook.Worksheets.Add(workSheetName);
                                // Copies the entire source sheet into the sheet just appended.
                                NewWorkBook.Worksheets[NewWorkBook.Worksheets.Count - 1].Copy(sourceSheet);
                                //Progress log code progress bar increment logic
                                iCurrentRow = iCurrentRow + sourceSheet.Cells.MaxDataRow + 1;
                            }
                            m_objCalculatePercentage.CalculatePercentage(strStatus, iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);
                        }
                        // The source workbook is released before the next file is opened.
                        book.Dispose();
                        // A cancellation during the sheet loop marks the file as Stopped and
                        // leaves the success count unchanged.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            strStatus = "Stopped";
                        }
                        else
                        {
                            iSuccessCount = iSuccessCount + 1;
                            strStatus = "Success";
                        }
                        m_objLogger.WriteLog(string.Format("Merging files with individual worksheet :: File: \"{0}\" :: Index: \"{1}\" :: Status: \"{2}\"", inputFileName, iRowIndex, strStatus));
                        // Progress log code progress bar increment logic
                        m_objProgressUpdateHandler?.Invoke(iRowIndex, strStatus, iCurrentRow, iSuccessCount, iFailureCount);
                        // Records that the final input file was reached without being skipped,
                        // which lets the completion call after the loop fire.
                        if (inrow == inputFileslen - 1)
                        {
                            iCompleteIndex = inrow;
                        }
                    }
                }

                // Builds the output base name. Dashes are dropped and spaces, including any in the
                // tool name, become underscores, giving ToolName_yyyyMMdd_HHmmss; CSaveWorkBook
                // adds the extension.
                var timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                timestamp = timestamp.Replace("-", "");
                timestamp = CProjectAttribute.GetToolName() + "_" + timestamp;
                timestamp = timestamp.Replace(" ", "_");
                String destFileName = Path.Combine(outputDir.Trim(), timestamp);
                // Saved even after a cancellation, so sheets merged before the stop are kept. A
                // save failure is rethrown by CSaveWorkBook and lands in the catch below.
                CSaveWorkBook.SaveWorkbook(NewWorkBook, destFileName, SaveFormat.Xlsx.ToString());
                NewWorkBook.Dispose();

                IsProcessComplete = !CancellationTokenSource.IsCancellationRequested;
                m_objLogger.WriteLog("Merging files with individual worksheet :: Path: \"" + outputDir + "\" :: Ststus: \"" + strStatus + "\"");
                // If the last file was cancelled, completion was already signalled in the loop and
                // iCompleteIndex is still -1, so this does not fire again. With an empty input
                // array both sides are -1, and completion is reported with index -1.
                if (iCompleteIndex == inputFileslen - 1)
                {
                    m_objOnProcessComplete.Invoke(iCompleteIndex, true);
                }
            }
            catch (Exception objException)
            {
                // Flattens the outer message, each inner message and the outer stack trace into
                // one log line.
                string strException = string.Empty;
                strException = objException.Message;
                Exception objInner = objException;
                while (objException.InnerException != null)
                {
                    strException += " " + objException.InnerException.Message;
                    objException = objException.InnerException;
                }

                strException = strException + " Stack Trace: " + objInner.StackTrace;
                m_objLogger.WriteLog(strException);

                // Reports the file in progress as Failed, then signals completion with the input
                // count as the index; nothing is saved on this path.
                iFailureCount++;
                strStatus = "Failed";
                m_objLogger.WriteLog(string.Format("Merging files with individual worksheet :: Path: \"{0}\" :: Index: '{1}' :: Ststus: \"{2}\"", outputDir, iRowIndex, strStatus));
                m_objProgressUpdateHandler?.Invoke(iRowIndex, strStatus, iCurrentRow, iSuccessCount, iFailureCount);
                m_objOnProcessComplete.Invoke(inputFileslen, true);
            }

        }

        /// <summary>
        /// Builds a name not yet in newWorkBook. While the candidate exists, it prefixes the first
        /// 18 characters of the input file name (without extension), keeps 25 characters and
        /// appends _itr, raising itr each pass. For file Budget.xlsx, sheet Sheet1 and itr 1, the
        /// first try is Budget_Sheet1_1; if that also exists, the next is Budget_Budget_Sheet1_1_2.
        /// The result is cut to 31 characters. On an exception, the name passed in is returned
        /// unchanged.
        /// </summary>
        private string RecursivelyRenameWorksheetName(Workbook newWorkBook, string strInputFile, string strSheetName, int itr, string SheetName = null)
        {
            string strWorkSheetName = strSheetName;

            try
            {
                while (true)
                {
                    if (newWorkBook.Worksheets.Any(x => x.Name == strWorkSheetName))
                    {
                        string path = System.IO.Path.GetFileNameWithoutExtension(strInputFile);
                        path = new string(path.Take(18).ToArray()).Trim();

                        strWorkSheetName = path + "_" + strWorkSheetName;
                        strWorkSheetName = string.Format("{0}_{1}", new string(strWorkSheetName.Take(25).ToArray()).Trim(), itr);

                        itr++;
                    }

                    else
                    {
                        if (strWorkSheetName.Length > 31)
                        {
                            strWorkSheetName = new string(strWorkSheetName.Take(31).ToArray()).Trim();
                        }

                        strSheetName = strWorkSheetName;
                        break;
                    }
                }
            }



            catch (Exception objException)
            {
                string strException = string.Empty;
                strException = objException.Message;
                Exception objInner = objException;
                while (objException.InnerException != null)
                {
                    strException += " " + objException.InnerException.Message;
                    objException = objException.InnerException;
                }

                strException = strException + " Stack Trace: " + objInner.StackTrace;
                m_objLogger.WriteLog(strException);
            }
            return strSheetName;
        }

       

        /// <summary>
        /// Copies each source shape to the same row, column and offsets in the target sheet.
        /// Without an activated license, shapes whose top-left row is beyond iRowCount are skipped.
        /// A failure is logged and ends the copying, leaving the shapes already added.
        /// </summary>
        private void AddShapesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet)
        {
            try
            {
                foreach (Shape shape in sourceSheet.Shapes)
                {
                    int iRow = shape.UpperLeftRow;
                    // Remove all shapes that don't fall in first 25 rows.
                    if (!m_isLicenseActivate)
                    {
                        if (iRow > iRowCount)
                        {
                            continue;
                        }
                    }
                    // AddCopy takes the row, top offset, column and left offset in that order.
                    targetSheet.Shapes.AddCopy(shape, iRow,  shape.Top, shape.UpperLeftColumn,shape.Left);

                }
            }
            catch (Exception objException)
            {
                string strException = string.Empty;
                strException = objException.Message;
                Exception objInner = objException;
                while (objException.InnerException != null)
                {
                    strException += " " + objException.InnerException.Message;
                    objException = objException.InnerException;
                }

                strException = strException + " Stack Trace: " + objInner.StackTrace;
                m_objLogger.WriteLog(strException);
            }
        }
        #endregion
    }
}
