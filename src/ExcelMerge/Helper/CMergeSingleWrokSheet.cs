/*
 * Appends the rows of every worksheet in every input workbook, one after another, onto the first
 * sheet of a new workbook, and saves it as CSV or .xlsx depending on
 * CProjectAttribute.GetToolType. iTargetRow carries the next free target row across all files and
 * sheets, so each sheet's rows and shapes land below the previous ones. Each file has its own try
 * block, so a failed file is logged as Failed and the loop moves on; errors outside it, such as in
 * the save, end the whole merge. Progress is reported after every copied row, and cancellation is
 * checked before each file, sheet and row.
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
    internal class CMergeSingleWrokSheet
    {

        #region Variables
        private ILogger m_objLogger;
        private CSplitExcel.ProgressUpdateHandler m_objProgressUpdateHandler;
        private CCalculatePercentage m_objCalculatePercentage;
        CancellationTokenSource CancellationTokenSource;
        CSplitExcel.DestinationOutputPathAddToList m_objDestinationOutputPathAddToList;
        CSplitExcel.OnProcessComplete m_objOnProcessComplete;
        const int iRowCount = 25;
        private bool m_isLicenseActivate = false;
        #endregion


        #region Constructor

        public CMergeSingleWrokSheet(ILogger objLogger, CSplitExcel.ProgressUpdateHandler objProgressUpdateHandler, CSplitExcel.DestinationOutputPathAddToList OnProgressAddDestinationPath,
            CSplitExcel.OnProcessComplete onProcessComplete, CCalculatePercentage objCalculatePercentage, bool isLicenseActivate, CancellationTokenSource _cancellationTokenSource)
        {
            m_objLogger = objLogger;
            m_objProgressUpdateHandler = objProgressUpdateHandler;
            m_objCalculatePercentage = objCalculatePercentage;
            CancellationTokenSource = _cancellationTokenSource;
            m_objDestinationOutputPathAddToList = OnProgressAddDestinationPath;
            m_objOnProcessComplete = onProcessComplete;
            m_isLicenseActivate = isLicenseActivate;
            m_objLogger.WriteLog("Merge single worksheet initialized.");
        }
        #endregion


        #region Methods

        /// <summary>
        /// iSuccessCount comes back raised by the number of files merged without cancellation.
        /// IsProcessComplete is true only when the save returns and no cancellation was requested.
        /// </summary>
        public void MergeSingleWorkSheet(string[] inputFile, string outputDir, ref int iSuccessCount, int iFailureCount, out bool IsProcessComplete)
        {
            string strStatus = "Processing";
            m_objLogger.WriteLog("Merging files into single worksheet :: Path: \"" + outputDir + "\" :: Ststus: \"" + strStatus + "\"");
            IsProcessComplete = false;
            int iCurrentRow = 0;
            int iRowIndex = 0;
            int iCompleteIndex = -1;
            int inputFileslen = 0;
            try
            {
                inputFileslen = inputFile.Length;
                m_objCalculatePercentage.CalculatePercentage(strStatus, iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);
                Aspose.Cells.License license = new Aspose.Cells.License();
                license.SetLicense(CResourceManager.AsposeLic);
                Workbook NewWorkBook = new Workbook();
                // The new workbook's first sheet is the single target for all rows.
                Worksheet targetSheet = NewWorkBook.Worksheets[0];
                // Running write position in targetSheet; it is never reset between files or
                // sheets.
                int iTargetRow = 0;
                for (int inrow = 0; inrow < inputFile.Length; inrow++)
                {

                    try
                    {
                        iCurrentRow = 0;
                        strStatus = "Processing";
                        iRowIndex = inrow;
                        m_objCalculatePercentage.CalculatePercentage(strStatus, iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);

                        string inputFileName = inputFile[inrow];
                        m_objDestinationOutputPathAddToList.Invoke(iRowIndex, outputDir);

                        // A cancelled file is reported as Stopped and skipped with continue, which
                        // also bypasses the iCompleteIndex update below. For the last index,
                        // completion is signalled here instead.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            strStatus = "Stopped";
                            m_objLogger.WriteLog(string.Format("Cancelling process. {0}", iRowIndex));
                            m_objCalculatePercentage.CalculatePercentage("Stopped", iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);
                            if (iRowIndex == inputFileslen - 1)
                            {
                                m_objOnProcessComplete.Invoke(iRowIndex, true);
                            }
                            continue;

                        }
                        m_objLogger.WriteLog(string.Format("Merging files into single worksheet :: File: \"{0}\" :: Index: \"{1}\" :: Status: \"{2}\"", inputFileName, iRowIndex, strStatus));

                        Workbook wBook = new Workbook(inputFileName);
                        iCurrentRow = 0;
                        for (int isheetIndex = 0; isheetIndex < wBook.Worksheets.Count; isheetIndex++)
                        {
                            if (CancellationTokenSource.IsCancellationRequested)
                            {
                                m_objLogger.WriteLog("Cancelling process.");
                                break;
                            }
                            Worksheet sheet = wBook.Worksheets[isheetIndex];
                            // Zero-based index of the last row with data, or -1 for an empty
                            // sheet. The copy loop below therefore runs dataRow + 1 times, and not
                            // at all for an empty sheet.
                            int dataRow = sheet.Cells.MaxDataRow;

                            if (!m_isLicenseActivate)
                            {
                                m_objLogger.WriteLog("License not activated.");
                                // Caps the last copied row index at 24, so only rows 0 to 24 are
                                // copied; a sheet whose MaxDataRow is 99 contributes 25 rows.
                                if (!(dataRow < iRowCount))
                                {
                                    dataRow = (iRowCount - 1);
                                }
                            }
                            // Shapes are placed before the rows are copied, using the current
                            // iTargetRow as the offset. A shape at source row 3 of a sheet that
                            // starts at target row 40 lands on row 43.
                            AddShapesIntoTargetSheet(sheet, targetSheet, iTargetRow);
                            // Both counters advance together, keeping source row iRowItr aligned
                            // with target row iTargetRow. A break skips that step, so iTargetRow
                            // then points at the first unwritten row.
                            for (int iRowItr = 0; iRowItr <= dataRow; iRowItr++, iTargetRow++)
                            {
                                if (CancellationTokenSource.IsCancellationRequested)
                                {
                                    m_objLogger.WriteLog("Cancelling process.");
                                    break;
                                }
                                targetSheet.Cells.CopyRow(sheet.Cells, iRowItr, iTargetRow);
                                iCurrentRow = iCurrentRow + 1;
                                // Progress is reported after every row; the third argument is the
                                // running row count for the current file.
                                m_objCalculatePercentage.CalculatePercentage(strStatus, iRowIndex, iCurrentRow, iSuccessCount, iFailureCount);
                            }
                        }
                        wBook.Dispose();
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            strStatus = "Stopped";
                        }
                        else
                        {
                            iSuccessCount = iSuccessCount + 1;
                            strStatus = "Success";
                        }
                        m_objLogger.WriteLog(string.Format("Merging files into single worksheet :: File: \"{0}\" :: Index: \"{1}\" :: Status: \"{2}\"", inputFileName, iRowIndex, strStatus));
                        // Progress log code progress bar increment logic
                        m_objProgressUpdateHandler?.Invoke(iRowIndex, strStatus, iCurrentRow, iSuccessCount, iFailureCount);
                    }

                    catch (Exception objException)
                    {
                        // Per-file handler: logs the message chain and stack trace, marks this
                        // file Failed, raises the failure count used in later progress reports,
                        // and lets the loop continue with the next file.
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

                        iFailureCount++;
                        strStatus = "Failed";
                        m_objLogger.WriteLog(string.Format("Merging files into single worksheet :: Path: \"{0}\" :: Index: '{1}' :: Ststus: \"{2}\"", outputDir, iRowIndex, strStatus));
                        m_objProgressUpdateHandler?.Invoke(iRowIndex, strStatus, iCurrentRow, iSuccessCount, iFailureCount);
                    }
                    // Also reached after a failed file, so a failed last file still lets
                    // completion be reported after the save.
                    if (inrow == inputFileslen - 1)
                    {
                        iCompleteIndex = inrow;
                    }
                    
                }
                // Base name ToolName_yyyyMMdd_HHmmss: dashes are dropped and all spaces, including
                // those in the tool name, become underscores.
                var timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                timestamp = timestamp.Replace("-", "");
                timestamp = CProjectAttribute.GetToolName() + "_" + timestamp;
                timestamp = timestamp.Replace(" ", "_");
                String destFileName = Path.Combine(outputDir.Trim(), timestamp);
                // With GetTool as written, the tool type is CSV, so this branch is taken.
                if(CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                {
                    CSaveWorkBook.SaveWorkbook(NewWorkBook, destFileName, SaveFormat.Csv.ToString());
                }
                else
                {
                    CSaveWorkBook.SaveWorkbook(NewWorkBook, destFileName, SaveFormat.Xlsx.ToString());
                }

                IsProcessComplete = !CancellationTokenSource.IsCancellationRequested;
                m_objLogger.WriteLog("Merging files into single worksheet :: Path: \"" + outputDir + "\" :: Ststus: \"" + strStatus + "\"");
                if (iCompleteIndex == inputFileslen - 1)
                {
                    m_objOnProcessComplete.Invoke(iCompleteIndex, true);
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

                // Outer failure: the merge stops, nothing is saved, and completion is signalled
                // with the input count as the index.
                iFailureCount++;
                strStatus = "Failed";
                m_objLogger.WriteLog(string.Format("Merging files into single worksheet :: Path: \"{0}\" :: Index: '{1}' :: Ststus: \"{2}\"", outputDir,iRowIndex, strStatus));
                m_objProgressUpdateHandler?.Invoke(iRowIndex, strStatus, iCurrentRow, iSuccessCount, iFailureCount);
                m_objOnProcessComplete.Invoke(inputFileslen, true);

            }

        }

        /// <summary>
        /// Re-adds each picture whose top-left row equals iRow, at that row and column, from its
        /// raw data, then copies its width, height and top and left offsets.
        /// </summary>
        private void AddPicturesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet, int iRow)
        {
            try
            {
                foreach (Picture pic in sourceSheet.Pictures)
                {
                    if (pic.UpperLeftRow == iRow)
                    {
                        MemoryStream stream = new MemoryStream(pic.Data);
                        int newPictureIndex = targetSheet.Pictures.Add(iRow, pic.UpperLeftColumn, stream);

                        Picture newPicture = targetSheet.Pictures[newPictureIndex];
                        newPicture.Width = pic.Width;
                        newPicture.Height = pic.Height;
                        newPicture.Top = pic.Top;
                        newPicture.Left = pic.Left;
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
        }

        /// <summary>
        /// Shifts each shape's row by iTargetRowOffset, so shapes follow the rows appended below
        /// earlier sheets. Without an activated license, shapes whose top-left row is past
        /// iRowCount are left out.
        /// </summary>
        private void AddShapesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet, int iTargetRowOffset)
        {
            try
            {
                foreach(Shape shape in sourceSheet.Shapes)
                {
                    int iRow = shape.UpperLeftRow;
                    // Remove all shapes that don't fall in first 25 rows.
                    if(!m_isLicenseActivate)
                    {
                        if(iRow>iRowCount)
                        { 
                            continue;
                        }
                    }
                    targetSheet.Shapes.AddCopy(shape, iRow + iTargetRowOffset, shape.Top, shape.UpperLeftColumn, shape.Left);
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
