/*
 * Splits an Excel workbook into one new workbook per worksheet, using Aspose.Cells, and saves each
 * one with CSaveWorkBook. SplitByAllSheet copies every sheet row by row. SplitBySheetIndex copies
 * a one-based, inclusive range of sheets. Both methods apply the Aspose license first. Without the
 * activation flag, both keep only the first iRowCount rows and the shapes near them. Both check
 * the shared cancellation token between steps, push running counts to CCalculatePercentage, and
 * finish by reporting Success, Stopped or Failed through the progress handler, updating the
 * caller's success or failure counters.
 */
using System;
using System.Threading;
using AssemblyLogs;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using ExcelSplitAndMergePackage.Properties;

namespace ExcelSplitAndMergePackage
{
    internal class CSplitBySheet
    {
        private readonly ILogger m_objLogger;
        /// <summary>
        /// Optional callback for final or per-sheet status; every call site invokes it with ?. so
        /// it may be null.
        /// </summary>
        private readonly CSplitExcel.ProgressUpdateHandler m_objProgressUpdateHandler;
        /// <summary>
        /// Receives the status, file index, records copied so far and the success and failure
        /// counts for intermediate progress reports.
        /// </summary>
        private readonly CCalculatePercentage m_objCalculatePercentage;
        /// <summary>
        /// Token source supplied by the caller. It is only read here, so cancelling it elsewhere
        /// stops the loops at the next check.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Row cap used when the license flag is false: both split methods keep 25 rows, and
        /// AddShapesIntoTargetSheet drops shapes anchored below row index 25.
        /// </summary>
        private const int iRowCount = 25;
        private bool m_isLicenseActivate = false;

        public CSplitBySheet(ILogger objLogger, CSplitExcel.ProgressUpdateHandler objProgressUpdateHandler, CCalculatePercentage objCalculatePercentage, bool isLicenseActivate, CancellationTokenSource _cancellationTokenSource)
        {
            m_objLogger = objLogger;
            m_objProgressUpdateHandler = objProgressUpdateHandler;
            m_objCalculatePercentage = objCalculatePercentage;
            CancellationTokenSource = _cancellationTokenSource;
            m_isLicenseActivate = isLicenseActivate;

            m_objLogger.WriteLog("Split by sheet initialized.");
        }

        /// <summary>
        /// Writes each sheet to its own file, named from the input file name and the cleaned sheet
        /// name, and counts copied rows in iRecordCount. IsProcessComplete is set to false before
        /// the try block, so it stays false on cancellation or exception. The success counter rises
        /// only when the whole file finishes uncancelled, and the failure counter only in the catch
        /// block.
        /// </summary>
        public void SplitByAllSheet(string inputFile, string outputDir, string format, int iFile, ref int iSuccessCount, ref int iFailureCount, out bool IsProcessComplete)
        {
            string sStatus = "Processing";
            m_objLogger.WriteLog($"Splitting file by sheet all sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");

            IsProcessComplete = false;
            int iRecordCount = 0;
            try
            {
                int startrow = 0;
                License license = new License();
                // Reports the initial Processing state with zero records before any workbook work
                // begins.
                m_objCalculatePercentage.CalculatePercentage(sStatus, iFile, iRecordCount, iSuccessCount, iFailureCount);
                license.SetLicense(CResourceManager.AsposeLic);
                Workbook workbook = new Workbook(inputFile);

                //Get file name
                string fileName = System.IO.Path.GetFileNameWithoutExtension(inputFile);

                for (int iSheet = 0; iSheet < workbook.Worksheets.Count; iSheet++)
                {
                    // Checked once per sheet; a cancellation seen here reports Stopped and leaves
                    // the remaining sheets unwritten.
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        m_objLogger.WriteLog($"Cancelling process. {iFile}");
                        sStatus = "Stopped";
                        m_objCalculatePercentage.CalculatePercentage(sStatus, iFile, iRecordCount, iSuccessCount, iFailureCount);
                        break;
                    }
                    //Source worksheet
                    Worksheet displayWorksheet = workbook.Worksheets[iSheet];
                    Workbook newWb = new Workbook();
                    Worksheet newSheet = newWb.Worksheets[0];
                    newSheet.Name = displayWorksheet.Name;
                    // startrow is always 0, so copying starts at the first row and rowid keeps
                    // destination rows aligned with source rows.
                    int currentRow = startrow;
                    int rowid = 0;

                    int newMaxRow = displayWorksheet.Cells.MaxDataRow;

                    if (!m_isLicenseActivate)
                    {
                        m_objLogger.WriteLog("License not activated.");
                        // MaxDataRow is a zero-based index. For example, a sheet whose last data
                        // row is 100 is cut to newMaxRow 24, which copies rows 0 to 24, 25 rows in
                        // all.
                        if (newMaxRow >= iRowCount)
                        {
                            newMaxRow = iRowCount - 1;
                        }
                    }

                    for (int irow = currentRow; irow <= newMaxRow; irow++, rowid++)
                    {
                        // Breaking here stops only the row copy; the partial sheet still gets its
                        // shapes and is saved, and the outer check then ends the loop.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            break;
                        }
                        //Copy the row from source worksheet to destination worksheet
                        newSheet.Cells.CopyRow(displayWorksheet.Cells, irow, rowid);

                        iRecordCount++;
                        m_objCalculatePercentage.CalculatePercentage(sStatus, iFile, iRecordCount, iSuccessCount, iFailureCount);
                    }

                    AddShapesIntoTargetSheet(displayWorksheet, newSheet);

                    // A sheet with no data rows and no pictures is reported as Success at once,
                    // then the status returns to Processing for the next sheet. The empty workbook
                    // is still saved below.
                    if (displayWorksheet.Cells.MaxDataRow == -1)
                    {
                        if (displayWorksheet.Pictures.Count == 0)
                        {
                            sStatus = "Success";
                            m_objLogger.WriteLog($"Splitting file by sheet all sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
                            m_objProgressUpdateHandler?.Invoke(iFile, sStatus, iRecordCount, iSuccessCount, iFailureCount);
                            sStatus = "Processing";
                        }
                    }

                    string cleanSheetName = CCleanFileName.CleanFileName(displayWorksheet.Name);
                    string outputFileName = System.IO.Path.Combine(outputDir.Trim(), fileName + "_" + cleanSheetName);
                    // Saves even when no rows were copied, so every processed sheet produces an
                    // output file.
                    CSaveWorkBook.SaveWorkbook(newWb, outputFileName, format);
                }
                if (!CancellationTokenSource.IsCancellationRequested)
                {
                    iSuccessCount++;
                    IsProcessComplete = true;
                    sStatus = "Success";
                }
                else
                {
                    sStatus = "Stopped";
                }
                m_objLogger.WriteLog($"Splitting file by sheet all sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
                m_objProgressUpdateHandler?.Invoke(iFile, sStatus, iRecordCount, iSuccessCount, iFailureCount);
            }
            catch (Exception exception)
            {
                // Joins the messages of the exception and all its inner exceptions, then appends
                // the outermost stack trace, so one log line holds the full chain.
                string message = string.Empty;
                message = exception.Message;
                Exception originalException = exception;
                while (exception.InnerException != null)
                {
                    message += " " + exception.InnerException.Message;
                    exception = exception.InnerException;
                }
                message = message + " Stack Trace: " + originalException.StackTrace;
                m_objLogger.WriteLog(message);
                iFailureCount++;
                sStatus = "Failed";
                m_objLogger.WriteLog($"Splitting file by sheet all sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
                m_objProgressUpdateHandler?.Invoke(iFile, sStatus, iRecordCount, iSuccessCount, iFailureCount);
            }
        }

        /// <summary>
        /// startSheet and endSheet are one-based and inclusive, as the i - 1 index shows.
        /// iRecordCount grows per sheet rather than per row, and progress is reported after each
        /// sheet is saved.
        /// </summary>
        public void SplitBySheetIndex(string inputFile, string outputDir, string format, int startSheet, int endSheet, int iFile, ref int iSuccessCount, ref int iFailureCount, out bool IsProcessComplete)
        {
            string sStatus = "Processing";
            m_objLogger.WriteLog($"Splitting file by sheet selected sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: SSI: \"{startSheet}\" :: SEI: \"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
            IsProcessComplete = false;
            int iRecordCount = 0;
            try
            {
                License license = new License();
                license.SetLicense(CResourceManager.AsposeLic);
                Workbook workbook = new Workbook(inputFile);

                //Get file name
                string fileName = System.IO.Path.GetFileNameWithoutExtension(inputFile);

                int totalSheets = workbook.Worksheets.Count;
                // A reversed or negative range counts as a failure for this file and returns
                // before any sheet is written; IsProcessComplete stays false.
                if (startSheet < 0 || startSheet > endSheet)
                {
                    m_objLogger.WriteLog($"Invalid range. Workbook has {totalSheets} sheets.");
                    iFailureCount++;
                    sStatus = "Failed";
                    m_objLogger.WriteLog($"Splitting file by sheet selected sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: SSI: \"{startSheet}\" :: SEI: \"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
                    m_objProgressUpdateHandler?.Invoke(iFile, sStatus, iRecordCount, iSuccessCount, iFailureCount);
                    return;
                }

                // Clamps the end to the sheet count. For example, with 5 sheets, startSheet 2 and
                // endSheet 9 process sheets 2 to 5, which are Worksheets[1] to Worksheets[4].
                if (endSheet > totalSheets)
                {
                    endSheet = totalSheets;
                }

                for (int i = startSheet; i <= endSheet; i++)
                {
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        m_objLogger.WriteLog($"Cancelling process. {iFile}");
                        sStatus = "Stopped";
                        m_objCalculatePercentage.CalculatePercentage(sStatus, iFile, iRecordCount, iSuccessCount, iFailureCount);
                        break;
                    }
                    Worksheet displayWorksheet = workbook.Worksheets[i - 1];

                    Workbook savedWorkbook = new Workbook();

                    // In unlicensed mode only a fixed block from the first cell is copied, instead
                    // of the whole sheet.
                    if (!m_isLicenseActivate)
                    {
                        int maxCol = displayWorksheet.Cells.MaxDataColumn;

                        Worksheet newSheet = savedWorkbook.Worksheets[0];

                        // An empty sheet reports MaxDataColumn as -1. Clamping to 0 keeps the
                        // range at least one column wide.
                        if (maxCol < 0)
                        {
                            maxCol = 0;
                        }
                        // The range is always iRowCount rows tall, so the record count below grows
                        // by 25 per sheet whatever the sheet's real size.
                        Range rangeToCopy = displayWorksheet.Cells.CreateRange(0, 0, iRowCount, maxCol + 1);
                        newSheet.Cells.CreateRange(0, 0, rangeToCopy.RowCount, rangeToCopy.ColumnCount).Copy(rangeToCopy);

                        AddShapesIntoTargetSheet(displayWorksheet, newSheet);
                        iRecordCount += rangeToCopy.RowCount;
                    }
                    else
                    {
                        // A new Workbook starts with a default sheet. Clearing it first leaves the
                        // copied sheet as the only one, at index 0.
                        savedWorkbook.Worksheets.Clear();
                        savedWorkbook.Worksheets.Add(displayWorksheet.Name);
                        savedWorkbook.Worksheets[0].Copy(displayWorksheet);
                        // Sets the name again after Copy so the output sheet keeps the source
                        // sheet's name.
                        savedWorkbook.Worksheets[0].Name = displayWorksheet.Name;
                        // MaxRow is -1 for an empty sheet, so such a sheet adds nothing to the
                        // record count.
                        iRecordCount += displayWorksheet.Cells.MaxRow + 1;
                    }

                    string cleanSheetName = CCleanFileName.CleanFileName(displayWorksheet.Name);
                    string outputFileName = System.IO.Path.Combine(outputDir.Trim(), fileName + "_" + cleanSheetName);
                    CSaveWorkBook.SaveWorkbook(savedWorkbook, outputFileName, format);

                    //Calculate percentage based on iRowcount and total row iRecordCount
                    m_objCalculatePercentage.CalculatePercentage(sStatus, iFile, iRecordCount, iSuccessCount, iFailureCount);
                }
                // Reaching this point uncancelled means every sheet in the clamped range was
                // saved, so only then are the file's success and IsProcessComplete set.
                if (!CancellationTokenSource.IsCancellationRequested)
                {
                    IsProcessComplete = true;
                    iSuccessCount++;
                    sStatus = "Success";
                }
                else
                {
                    sStatus = "Stopped";
                }
                m_objLogger.WriteLog($"Splitting file by sheet selected sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: SSI: \"{startSheet}\" :: SEI: \"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
                m_objProgressUpdateHandler?.Invoke(iFile, sStatus, iRecordCount, iSuccessCount, iFailureCount);
            }
            catch (Exception exception)
            {
                string message = string.Empty;
                message = exception.Message;
                Exception originalException = exception;
                while (exception.InnerException != null)
                {
                    message += " " + exception.InnerException.Message;
                    exception = exception.InnerException;
                }
                message = message + " Stack Trace: " + originalException.StackTrace;
                m_objLogger.WriteLog(message);
                iFailureCount++;
                sStatus = "Failed";
                m_objLogger.WriteLog($"Splitting file by sheet selected sheet :: File: \"{inputFile}\" :: Path: \"{outputDir}\" :: Format: \"{format}\" :: SSI: \"{startSheet}\" :: SEI: \"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{sStatus}\"");
                m_objProgressUpdateHandler?.Invoke(iFile, sStatus, iRecordCount, iSuccessCount, iFailureCount);
            }
        }

        /// <summary>
        /// Places a copy of each source shape at the same upper-left row and column and the same
        /// Top and Left values. Any exception is logged and swallowed, so a shape failure never
        /// fails the split; the sheet is still saved by the caller.
        /// </summary>
        private void AddShapesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet)
        {
            try
            {
                foreach (Shape shape in sourceSheet.Shapes)
                {
                    int displayTop = shape.UpperLeftRow;
                    if (!m_isLicenseActivate)
                    {
                        // Uses greater than, so a shape anchored at row index 25, one past the
                        // last copied row, is still kept when unlicensed.
                        if (displayTop > iRowCount)
                        {
                            continue;
                        }
                    }
                    targetSheet.Shapes.AddCopy(shape, displayTop, shape.Top, shape.UpperLeftColumn, shape.Left);
                }
            }
            catch (Exception exception)
            {
                string message = string.Empty;
                message = exception.Message;
                Exception originalException = exception;
                while (exception.InnerException != null)
                {
                    message += " " + exception.InnerException.Message;
                    exception = exception.InnerException;
                }
                message = message + " Stack Trace: " + originalException.StackTrace;
                m_objLogger.WriteLog(message);
            }
        }
    }
}
