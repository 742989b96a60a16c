/*
 * Splits an Excel workbook into many files of at most rowsPerSplit rows each, giving each
 * worksheet its own series of part files. It can work over every sheet or over a 1-based range of
 * sheets. Each public method loads the source with Aspose.Cells and steps through each sheet's
 * rows. For each part it copies the optional heading rows, the part's rows, shapes and pictures
 * into a fresh single-sheet workbook, then passes that workbook to CSaveWorkBook.SaveWorkbook.
 * Progress goes to the shared CCalculatePercentage object during the work and to the
 * ProgressUpdateHandler delegate at the end states, and the shared CancellationTokenSource is
 * polled at sheet, part and row level. When the license flag is false, only the first processed
 * sheet and its first 25 rows are split.
 */
using System;
using System.IO;
using Aspose.Cells;
using AssemblyLogs;
using System.Threading;

using ExcelSplitAndMergePackage.Properties;
using static ExcelSplitAndMergePackage.CSplitExcel;

namespace ExcelSplitAndMergePackage
{
    /// <summary>
    /// Holds the collaborators for one split session; fields are only set in the constructor and
    /// every per-file value lives in locals of the split methods, so one instance can serve several
    /// files in turn.
    /// </summary>
    internal class CSplitByRow
    {
        /// <summary>
        /// Receives every status line and every caught exception text; the constructor writes to it
        /// at once, so a null logger throws there.
        /// </summary>
        private ILogger m_objLogger;

        /// <summary>
        /// Receives file index, status, record count and both counters at the Success, Stopped and
        /// Failed points; it is always called with ?. so it may be null.
        /// </summary>
        private ProgressUpdateHandler m_objProgressUpdateHandler;
        /// <summary>
        /// Receives the running status and counts while rows are copied; unlike the handler it is
        /// called without a null check.
        /// </summary>
        private CCalculatePercentage m_objCalculatePercentage;
        /// <summary>
        /// Shared with the caller; a cancel request ends the work at the next sheet, part or row
        /// check, and this class deletes none of the part files already saved.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Row limit when the license flag is false: a sheet's last row index is capped at
        /// iRowCount - 1 = 24, so rows 0 to 24 (25 rows) are split, and shapes and pictures are
        /// filtered against the same bound.
        /// </summary>
        private const int iRowCount = 25;

        /// <summary>
        /// Supplied by the caller and separate from the Aspose license set in each method; false
        /// turns on the 25-row, first-sheet-only limits.
        /// </summary>
        bool m_isLicenseActivate;
        /// <summary>
        /// Only stores the collaborators and logs; no workbook is opened until a split method is
        /// called.
        /// </summary>
        public CSplitByRow(ILogger objLogger, ProgressUpdateHandler objProgressUpdateHandler,
            CCalculatePercentage objCalculatePercentage, bool isLicenseActivate, CancellationTokenSource _cancellationTokenSource)
        {
            m_objLogger = objLogger;
            m_objProgressUpdateHandler = objProgressUpdateHandler;
            m_objCalculatePercentage = objCalculatePercentage;
            this.CancellationTokenSource = _cancellationTokenSource;

            m_isLicenseActivate = isLicenseActivate;

            m_objLogger.WriteLog("Split by row initialized.");           
        }

        /// <summary>
        /// Splits every worksheet of excelFile into files in outputDir named
        /// baseName_SheetName_PartN, copying rows one at a time. With the heading option, each part
        /// starts with the first iNumberOfRowHeading rows and its data follows at that row index.
        /// IsProcessComplete becomes true and iSuccessCount rises by one only when the sheets
        /// finish without cancellation. An exception raises iFailureCount by one instead.
        /// </summary>
        public void ExcelRowwiseSplitAllSheet(string excelFile, string outputDir, int rowsPerSplit, string format,
            bool IsKeepTheFirstRowsAsHeading, int iNumberOfRowHeading, int iFile,
            ref int iSuccessCount, ref int iFailureCount, out bool IsProcessComplete)
        {
            // Status text shared by logs, percentage calls and the handler; it moves from
            // Processing to Success, Stopped or Failed.
            string STATUS = "Processing";
            m_objLogger.WriteLog($"Splitting file by row all sheets :: File: \"{excelFile}\" " +
                $":: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");

            // Assigned before the try so the out parameter is set on every path, including the
            // catch.
            IsProcessComplete = false;
            // Counts rows copied for this file across all sheets; used only for progress
            // reporting.
            int iRecordCount = 0;

            try
            {
                // The library license is applied from the embedded resource on each call, before
                // any workbook is opened.
                Aspose.Cells.License licCell = new Aspose.Cells.License();
                licCell.SetLicense(CResourceManager.AsposeLic);
                m_objCalculatePercentage.CalculatePercentage(STATUS, iFile, iRecordCount, iSuccessCount, iFailureCount);


                // Opens the whole source workbook in memory; a missing or unreadable file throws
                // and is handled by the catch below as a failure.
                Workbook inputWorkbook = new Workbook(excelFile);
                string baseName = Path.GetFileNameWithoutExtension(excelFile);
                // The output pair is created per sheet before the part loop and set to null after
                // each save; the part loop recreates them when both are null.
                Workbook outputWorkbook = null;
                Worksheet targetSheet = null;

                // Counts sheets that reach the end of the loop body; with the license flag false
                // the second sheet hits the break below.
                int sheetIncr = 1;
                foreach (Worksheet sourceSheet in inputWorkbook.Worksheets)
                {
                    // Checked once per sheet; a request here skips all remaining sheets and
                    // reports Stopped to the percentage object.
                    if (this.CancellationTokenSource.IsCancellationRequested)
                    {
                        m_objLogger.WriteLog($"Cancelling process. {iFile}");
                        STATUS = "Stopped";

                        m_objCalculatePercentage.CalculatePercentage(STATUS, iFile, iRecordCount, iSuccessCount, iFailureCount);
                        break;
                    }

                    Cells cells = sourceSheet.Cells;
                    // MaxDataRow is the zero-based index of the last row holding data, or -1 for
                    // an empty sheet, so the part loop runs while its start index is <= totalRows;
                    // a sheet with rows 0 to 99 filled gives 99.
                    int totalRows = cells.MaxDataRow;

                    bool isKeepHeading = IsKeepTheFirstRowsAsHeading;
                    // Data starts after the heading rows: with 2 heading rows the first part
                    // begins at row index 2; without the heading option it begins at row 0.
                    int iStartingRowHeading = isKeepHeading ? iNumberOfRowHeading : 0;

                    int partIncr = 1;

                    // This first workbook also receives the sheet's non-picture shapes, so those
                    // shapes appear only in the first part file; later parts get a fresh workbook.
                    outputWorkbook = new Workbook();
                    targetSheet = outputWorkbook.Worksheets[0];


                    AddShapesIntoTargetSheet(sourceSheet, targetSheet);
                    

                    // Trial limits: cap the rows, bound the heading and stop after the first
                    // sheet; here they run after shapes were copied for this sheet.
                    if (!m_isLicenseActivate)
                    {
                        m_objLogger.WriteLog("License not activated.");
                        // The empty branch keeps totalRows when fewer rows exist; otherwise it is
                        // cut to 24, so a sheet ending at row 500 is split only over rows up to
                        // 24.
                        if (totalRows < iRowCount)
                        {

                        }
                        else // copy only 25 rows
                            totalRows = iRowCount - 1;

                        // A heading longer than 25 rows is reduced to a single heading row, so the
                        // first part then starts at row 1.
                        if(iStartingRowHeading > iRowCount)
                        {
                            iStartingRowHeading = 1;
                        }

                        // sheetIncr is raised at the end of each sheet, so this leaves the sheet
                        // loop when the second sheet comes up, before any of its rows are copied.
                        if (sheetIncr > 1)
                        { // Split only first sheet
                            break;
                        }
                    }

                    // Each pass builds and saves one part file; with heading 1, rowsPerSplit 10
                    // and totalRows 24 the passes start at rows 1, 11 and 21. rowsPerSplit must be
                    // positive for the loop to advance.
                    for (int iPartStartRow = iStartingRowHeading; iPartStartRow <= totalRows; iPartStartRow += rowsPerSplit)
                    {
                        // A cancel here stops further parts of this sheet; the sheet-level check
                        // then stops before the next sheet.
                        if (this.CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            break;
                        }

                        // True from the second part on, because the end of the previous pass set
                        // both references to null after saving.
                        if (outputWorkbook == null && targetSheet == null)
                        {
                            outputWorkbook = new Workbook();
                            targetSheet = outputWorkbook.Worksheets[0];
                        }

                        // The output sheet takes the source sheet's name.
                        targetSheet.Name = sourceSheet.Name;

                        int targetStartRow = 0;
                        // Heading rows 0 to iStartingRowHeading - 1 and the pictures anchored on
                        // them are copied to the top of every part, and the part's data is written
                        // directly below.
                        if (isKeepHeading)
                        {
                            // Copy rows to the existing worksheet
                            targetSheet.Cells.CopyRows(sourceSheet.Cells, 0, 0, iStartingRowHeading);
                            targetStartRow = iStartingRowHeading;

                            for (int i = 0; i < iStartingRowHeading; i++)
                            {
                                AddPicturesIntoTargetSheet(sourceSheet, targetSheet, i, i);
                            }
                        }

                        // Copy the rows of this part into the existing worksheet
                        int maxRowIndex = Math.Min(iPartStartRow + rowsPerSplit, totalRows + 1);
                        // maxRowIndex is exclusive and clipped to totalRows + 1 so the last part
                        // stops at the last data row; start 21, rowsPerSplit 10 and totalRows 24
                        // give min(31, 25) = 25, copying rows 21 to 24.
                        for (int iSourceRow = iPartStartRow; iSourceRow < maxRowIndex; iSourceRow++)
                        {
                            // Checked per row, so a cancel mid-part still saves the rows copied so
                            // far as a shorter part file.
                            if (this.CancellationTokenSource.IsCancellationRequested)
                            {
                                m_objLogger.WriteLog("Cancelling process.");
                                break;
                            }
                            // Post-increment leaves targetStartRow one past the row just written,
                            // which is why the picture call below passes targetStartRow - 1.
                            targetSheet.Cells.CopyRow(cells, iSourceRow, targetStartRow++);

                            #region add pictures when only header is set to zero
                            // totalRows is 0 when only row 0 holds data; then every picture of the
                            // sheet is copied at its original anchor instead of row by row.
                            if (totalRows == 0)
                            {
                                for (int iPicturei = 0; iPicturei < sourceSheet.Pictures.Count; iPicturei++)
                                {
                                    Aspose.Cells.Drawing.Picture picture = sourceSheet.Pictures[iPicturei];

                                    // Set the width, height, top, and left properties of the copied picture
                                    Aspose.Cells.Drawing.Shape shape = picture;
                                    int upperLeftRow = shape.UpperLeftRow;
                                    // With the license flag false, the loop ends at the first
                                    // picture anchored at row index 25 or more, so pictures after
                                    // it in the collection are not copied either.
                                    if (!m_isLicenseActivate)
                                    {
                                        if (upperLeftRow < iRowCount)
                                        {

                                        }
                                        else // only add pictures within the first 25 rows
                                            break;
                                    }
                                    int upperLeftColumn = shape.UpperLeftColumn;
                                    // The picture is rebuilt from its raw image bytes, then its
                                    // size and offsets are copied so it matches the source
                                    // placement.
                                    MemoryStream stream = new MemoryStream(picture.Data);
                                    int newPictureIndex = targetSheet.Pictures.Add(upperLeftRow, upperLeftColumn, stream);
                                    Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                                    newPicture.Width = picture.Width;
                                    newPicture.Height = picture.Height;
                                    newPicture.Top = picture.Top;
                                    newPicture.Left = picture.Left;
                                }
                            }
                            else
                            {
                                // Copies only pictures whose top-left anchor is the source row
                                // just copied, moving them to the output row; a picture anchored
                                // at source row 15 written to output row 5 lands on row 5.
                                AddPicturesIntoTargetSheet(sourceSheet, targetSheet, iSourceRow, targetStartRow - 1);
                            }

                            #endregion add pictures when only header is set to zero

                            // code to output percentage
                            m_objCalculatePercentage.CalculatePercentage(STATUS, iFile, iRecordCount, iSuccessCount, iFailureCount);
                            // Raised after the percentage call, so each report shows the rows
                            // finished before the current one.
                            iRecordCount++;
                        }
                        // Generate unique file name using baseName, sheet name, and part number
                        string outputFile = Path.Combine(outputDir.Trim(), $"{baseName}_{sourceSheet.Name}_Part{partIncr++}");
                        // The name carries no extension here; the format string goes to the save
                        // call alongside it, and parts of one sheet are numbered from 1.
                        CSaveWorkBook.SaveWorkbook(outputWorkbook, outputFile, format);

                        // Dispose the workbook object after saving
                        outputWorkbook.Dispose();
                        // Nulling both references makes the next pass create a fresh workbook, so
                        // parts share no rows.
                        outputWorkbook = null;

                        // Dispose the worksheets for memory release
                        targetSheet.Dispose();
                        targetSheet = null;
                    }

                    //moved here to solve code while processing multiple excel
                    outputWorkbook = new Workbook();

                    // After the parts, a separate workbook is built holding every picture of the
                    // sheet at its original anchor; it is saved only in the empty-sheet cases
                    // below and is otherwise disposed at the end of the sheet.
                    targetSheet = outputWorkbook.Worksheets[0];

                    for (int iPictureiAll = 0; iPictureiAll < sourceSheet.Pictures.Count; iPictureiAll++)
                    {
                        Aspose.Cells.Drawing.Picture picture = sourceSheet.Pictures[iPictureiAll];

                        // Set the width, height, top, and left properties of the copied picture
                        Aspose.Cells.Drawing.Shape shape = picture;
                        int upperLeftRow = shape.UpperLeftRow;
                        // Same unlicensed rule as above: the copy stops at the first picture
                        // anchored at row index 25 or more.
                        if (!m_isLicenseActivate)
                        {
                            if(upperLeftRow < iRowCount)
                            {
                                
                            }
                            else
                                break;
                            
                        }
                        int upperLeftColumn = shape.UpperLeftColumn;
                        MemoryStream stream = new MemoryStream(picture.Data);
                        int newPictureIndex = targetSheet.Pictures.Add(upperLeftRow, upperLeftColumn, stream);
                        Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                        newPicture.Width = picture.Width;
                        newPicture.Height = picture.Height;
                        newPicture.Top = picture.Top;
                        newPicture.Left = picture.Left;
                    }

                    #region extract the headings with pictures
                    // When a kept-heading sheet has no data beyond row 0 or none at all, a
                    // heading-only workbook with the sheet's pictures replaces the pictures
                    // workbook.
                    if (isKeepHeading)
                    {
                        // only first part will add which is in already memory
                        if (totalRows == -1 || totalRows == 0)
                        {
                            //extract the headers with pictures seperately

                            outputWorkbook = new Workbook();
                            targetSheet = outputWorkbook.Worksheets[0];

                            // Copy rows to the existing worksheet
                            targetSheet.Cells.CopyRows(sourceSheet.Cells, 0, 0, iStartingRowHeading);

                            // Counts the heading copy as one record for progress.
                            iRecordCount++;

                            //for pictures
                            for (int iPictureiAll = 0; iPictureiAll < sourceSheet.Pictures.Count; iPictureiAll++)
                            {
                                Aspose.Cells.Drawing.Picture picture = sourceSheet.Pictures[iPictureiAll];

                                // Set the width, height, top, and left properties of the copied picture
                                Aspose.Cells.Drawing.Shape shape = picture;
                                int upperLeftRow = shape.UpperLeftRow;
                                if (!m_isLicenseActivate)
                                {
                                    if (upperLeftRow < iRowCount)
                                    {

                                    }
                                    else
                                        break;

                                }
                                int upperLeftColumn = shape.UpperLeftColumn;
                                MemoryStream stream = new MemoryStream(picture.Data);
                                int newPictureIndex = targetSheet.Pictures.Add(upperLeftRow, upperLeftColumn, stream);
                                Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                                newPicture.Width = picture.Width;
                                newPicture.Height = picture.Height;
                                newPicture.Top = picture.Top;
                                newPicture.Left = picture.Left;
                            }

                            // Only the one-row case is saved here; for an empty sheet the block
                            // below saves this workbook when pictures exist.
                            if (totalRows == 0)
                            {
                                // Generate unique file name using baseName, sheet name, and part number
                                string outputFile = Path.Combine(outputDir.Trim(), $"{baseName}_{sourceSheet.Name}_Part{partIncr++}");
                                CSaveWorkBook.SaveWorkbook(outputWorkbook, outputFile, format);

                                // Dispose the workbook object after saving
                                outputWorkbook.Dispose();
                                outputWorkbook = null;

                                // Dispose the worksheets for memory release
                                targetSheet.Dispose();
                                targetSheet = null;
                            }
                        }
                    }
                    #endregion

                    // An empty sheet with pictures is still written as a part file, holding its
                    // pictures, or the heading workbook when the heading option is on.
                    if (totalRows == -1 && sourceSheet.Pictures.Count > 0)
                    {
                        // Generate unique file name using baseName, sheet name, and part number
                        string outputFile = Path.Combine(outputDir, $"{baseName}_{sourceSheet.Name}_Part{partIncr++}");
                        CSaveWorkBook.SaveWorkbook(outputWorkbook, outputFile, format);

                        // Dispose the workbook object after saving
                        outputWorkbook.Dispose();
                        outputWorkbook = null;

                        // Dispose the worksheets for memory release
                        targetSheet.Dispose();
                        targetSheet = null;
                    }

                    // An empty sheet without pictures writes no file; it is logged and reported as
                    // Success at once, before the file's overall status.
                    if (totalRows == -1 && sourceSheet.Pictures.Count == 0)
                    {
                        STATUS = "Success";
                        m_objLogger.WriteLog($"Splitting file by row all sheets :: File: \"{excelFile}\"" +
                            $" :: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                            $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");

                        // To dispaly in Textbox
                        m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
                    }
                    // Disposes whichever workbook was not already saved and nulled, such as the
                    // pictures workbook of a sheet that had data.
                    outputWorkbook?.Dispose();
                    // Raised only for sheets that reach this point; it drives the unlicensed
                    // first-sheet break.
                    sheetIncr++;
                }

                // A cancel seen at any point, even after the last sheet finished, makes the file
                // Stopped with neither counter raised.
                if (!this.CancellationTokenSource.IsCancellationRequested)
                {
                    IsProcessComplete = true;
                    iSuccessCount += 1;
                    STATUS = "Success";
                }
                else
                {
                    STATUS = "Stopped";
                }

                
                m_objLogger.WriteLog($"Splitting file by row all sheets :: File: \"{excelFile}\"" +
                    $" :: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                    $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");
                // Final report for the file, made whether it succeeded or was stopped.
                m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
            }
            catch (Exception ex)
            {
                // Builds one log line from the message chain, outermost first, then adds the stack
                // trace of the exception as first caught; innermostException keeps that first
                // reference because ex is reassigned in the loop.
                string exceptionMessage = string.Empty;
                exceptionMessage = ex.Message;

                Exception innermostException = ex;
                while (ex.InnerException != null)
                {
                    exceptionMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                exceptionMessage = exceptionMessage + " Stack Trace: " + innermostException.StackTrace;
                // Log the exception and outer exception
                m_objLogger.WriteLog(exceptionMessage);


                // Any exception from opening, copying or saving counts the whole file as failed,
                // even if some part files were already written.
                iFailureCount += 1;

                STATUS = "Failed";

                m_objLogger.WriteLog($"Splitting file by row all sheets :: File: \"{excelFile}\"" +
                    $" :: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                    $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");
                m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
            }
        }

        /// <summary>
        /// Does the same split as ExcelRowwiseSplitAllSheet, but only over sheets startSheet to
        /// endSheet, counted from 1, and it copies each part's rows in one call. Output names use
        /// the sheet name with invalid file-name characters removed and a lowercase part suffix. A
        /// bad range is reported as a failure without throwing.
        /// </summary>
        public void ExcelRowwiseSplitSheet(string excelFile, string outputDir, int rowsPerSplit, string format,
            bool IsKeepTheFirstRowsAsHeading, int iNumberOfRowHeading, int startSheet, int endSheet,
            int iFile, ref int iSuccessCount, ref int iFailureCount, out bool IsProcessComplete)
        {
            string STATUS = "Processing";
            m_objLogger.WriteLog($"Splitting file by row selects sheets :: File: \"{excelFile}\" " +
                $":: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: SSI: \"{startSheet}\" " +
                $":: SEI: \"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");

            IsProcessComplete = false;
            // Here advanced by whole parts rather than single rows.
            int iRecordCount = 0;

            try
            {
                Aspose.Cells.License licCell = new Aspose.Cells.License();
                licCell.SetLicense(CResourceManager.AsposeLic);
                m_objCalculatePercentage.CalculatePercentage(STATUS, iFile, iRecordCount, iSuccessCount, iFailureCount);

                Workbook inputWorkbook = new Workbook(excelFile);
                int totalSheets = inputWorkbook.Worksheets.Count;

                string baseName = Path.GetFileNameWithoutExtension(excelFile);
                Workbook outputWorkbook = null;
                Worksheet targetSheet = null;

                int sheetIncr = 1;
                // A negative startSheet or one above endSheet is rejected after the workbook is
                // opened; the method counts a failure, reports Failed and returns early.
                if (startSheet < 0 || startSheet > endSheet)
                {
                    m_objLogger.WriteLog($"Invalid sheet range. Workbook has {totalSheets}sheets.");

                    IsProcessComplete = false;
                    iFailureCount += 1;

                    STATUS = "Failed";

                    m_objLogger.WriteLog($"Splitting file by row selects sheets :: File: \"{excelFile}\" " +
                        $":: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                        $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: SSI: \"{startSheet}\" " +
                        $":: SEI: \"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");

                    m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
                    return;
                }

                // An endSheet past the last sheet is clamped; 5 sheets with range 2 to 9 becomes 2
                // to 5.
                if (endSheet > totalSheets)
                {
                    endSheet = totalSheets;
                }

                // i is 1-based, hence the index i - 1 below.
                for (int i = startSheet; i <= endSheet; i++)
                {
                    if (this.CancellationTokenSource.IsCancellationRequested)
                    {
                        m_objLogger.WriteLog($"Cancelling process. {iFile}");
                        STATUS = "Stopped";

                        m_objCalculatePercentage.CalculatePercentage(STATUS, iFile, iRecordCount, iSuccessCount, iFailureCount);
                        break;
                    }

                    Worksheet sheet = inputWorkbook.Worksheets[i - 1];
                    Cells cells = sheet.Cells;
                    int totalRows = cells.MaxDataRow;

                    bool isKeepHeading = IsKeepTheFirstRowsAsHeading;
                    int iStartingRowHeading = isKeepHeading ? iNumberOfRowHeading : 0;

                    int partIncr = 1;
                    // Declared per sheet and not reset per part, so once set by the heading it
                    // stays at the heading height for every part of the sheet.
                    int targetStartRow = 0;

                    outputWorkbook = new Workbook();
                    targetSheet = outputWorkbook.Worksheets[0];

                    // Unlike the all-sheets method, these limits run before shapes are copied, so
                    // the break skips the second sheet before any work on it.
                    if (!m_isLicenseActivate)
                    {
                        m_objLogger.WriteLog($"License not activated.");

                        if (totalRows < iRowCount)
                        {

                        }
                        else // copy only 25 rows
                            totalRows = iRowCount - 1;

                        if (iStartingRowHeading > iRowCount)
                        {
                            iStartingRowHeading = 1;
                        }

                        // Breaks when the second sheet of the range is reached, so only the first
                        // sheet in range is split.
                        if (sheetIncr > 1)
                        { // Split only first sheet
                            break;
                        }
                    }

                    // Non-picture shapes go into this first workbook only, so they appear only in
                    // the first part file of the sheet.
                    AddShapesIntoTargetSheet(sheet, targetSheet);

                    for (int iPartStartRow = iStartingRowHeading; iPartStartRow <= totalRows; iPartStartRow += rowsPerSplit)
                    {
                        if (this.CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            break;
                        }

                        // Exclusive end of this part; start 1, rowsPerSplit 10 and totalRows 24
                        // give part ends 11, 21 and 25.
                        int iPartEndRow = Math.Min(iPartStartRow + rowsPerSplit, totalRows + 1);
                        if (outputWorkbook == null && targetSheet == null)
                        {
                            outputWorkbook = new Workbook();
                            targetSheet = outputWorkbook.Worksheets[0];
                        }

                        targetSheet.Name = sheet.Name;

                        // Heading rows and the pictures anchored on them are repeated at the top
                        // of every part before the part's rows are copied below them.
                        if (isKeepHeading)
                        {
                            // Copy rows to the existing worksheet
                            targetSheet.Cells.CopyRows(sheet.Cells, 0, 0, iStartingRowHeading);
                            targetStartRow = iStartingRowHeading;

                            for (int i1 = 0; i1 < iStartingRowHeading; i1++)
                            {
                                AddPicturesIntoTargetSheet(sheet, targetSheet, i1, i1);
                            }
                        }

                        // Copy the rows of this part into the existing worksheet
                        targetSheet.Cells.CopyRows(sheet.Cells, iPartStartRow, targetStartRow, iPartEndRow - iPartStartRow);

                        #region add pictures when only header is set to zero
                        // Only row 0 holds data: every picture is copied at its original anchor,
                        // with the same unlicensed cut-off at row index 25.
                        if (totalRows == 0)
                        {
                            for (int iPicturei = 0; iPicturei < sheet.Pictures.Count; iPicturei++)
                            {
                                Aspose.Cells.Drawing.Picture picture = sheet.Pictures[iPicturei];

                                // Set the width, height, top, and left properties of the copied picture
                                Aspose.Cells.Drawing.Shape shape = picture;
                                int upperLeftRow = shape.UpperLeftRow;
                                if (!m_isLicenseActivate)
                                {
                                    if (upperLeftRow < iRowCount)
                                    {

                                    }
                                    else
                                        break;
                                }
                                int upperLeftColumn = shape.UpperLeftColumn;
                                MemoryStream stream = new MemoryStream(picture.Data);
                                int newPictureIndex = targetSheet.Pictures.Add(upperLeftRow, upperLeftColumn, stream);
                                Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                                newPicture.Width = picture.Width;
                                newPicture.Height = picture.Height;
                                newPicture.Top = picture.Top;
                                newPicture.Left = picture.Left;
                            }
                        }
                        else
                        {
                            //add all the pictures at once when heading is not set to 0
                            for (int iPicturei = 0; iPicturei < sheet.Pictures.Count; iPicturei++)
                            {
                                Aspose.Cells.Drawing.Picture picture = sheet.Pictures[iPicturei];

                                // Set the width, height, top, and left properties of the copied picture
                                Aspose.Cells.Drawing.Shape shape = picture;

                                // Each picture is checked against the part's row range; one
                                // anchored inside it is shifted to targetStartRow + anchor -
                                // iPartStartRow, so heading 1, part start 11 and anchor 13 give
                                // output row 3. Pictures outside the part are skipped, so the
                                // 25-row cap on rows also bounds them.
                                for (int iPictureiRow = iPartStartRow; iPictureiRow < iPartEndRow; iPictureiRow++)
                                {
                                    if (shape.UpperLeftRow == iPictureiRow)
                                    {
                                        int upperLeftColumn = shape.UpperLeftColumn;
                                        MemoryStream stream = new MemoryStream(picture.Data);
                                        int newPictureIndex = targetSheet.Pictures.Add(targetStartRow + shape.UpperLeftRow - iPartStartRow, upperLeftColumn, stream);
                                        Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                                        newPicture.Width = picture.Width;
                                        newPicture.Height = picture.Height;
                                        newPicture.Top = picture.Top;
                                        newPicture.Left = picture.Left;
                                        // Stops scanning rows once this picture has been placed,
                                        // so it is added at most once per part.
                                        break;
                                    }
                                }
                            }
                        }

                        #endregion add pictures when only header is set to zero

                        // code to output percentage
                        iRecordCount = iRecordCount + (iPartEndRow - iPartStartRow);
                        // A part covering rows 11 up to 21 adds 10 records before this report.
                        m_objCalculatePercentage.CalculatePercentage(STATUS, iFile, iRecordCount, iSuccessCount, iFailureCount);

                        // Removes characters not allowed in file names from the sheet name before
                        // it goes into the output name.
                        string sheetName = string.Concat(sheet.Name.Split(Path.GetInvalidFileNameChars()));

                        // Generate unique file name using baseName, sheet name, and part number
                        string outputFile = Path.Combine(outputDir.Trim(), $"{baseName}_{sheetName}_part{partIncr++}");

                        CSaveWorkBook.SaveWorkbook(outputWorkbook, outputFile, format);

                        // Disposing and nulling both references makes the next part build a new
                        // workbook.
                        outputWorkbook.Dispose();
                        outputWorkbook = null;
                        targetSheet = null;

                    }

                    // Pictures-only workbook built after the parts; it is saved only for an empty
                    // sheet with pictures and otherwise disposed at the end of the sheet.
                    outputWorkbook = new Workbook();
                    targetSheet = outputWorkbook.Worksheets[0];

                    for (int iPictureiAll = 0; iPictureiAll < sheet.Pictures.Count; iPictureiAll++)
                    {
                        Aspose.Cells.Drawing.Picture picture = sheet.Pictures[iPictureiAll];

                        // Set the width, height, top, and left properties of the copied picture
                        Aspose.Cells.Drawing.Shape shape = picture;
                        int upperLeftRow = shape.UpperLeftRow;
                        if (!m_isLicenseActivate)
                        {
                            if (upperLeftRow < iRowCount)
                            {

                            }
                            else
                                break;

                        }
                        int upperLeftColumn = shape.UpperLeftColumn;
                        MemoryStream stream = new MemoryStream(picture.Data);
                        int newPictureIndex = targetSheet.Pictures.Add(upperLeftRow, upperLeftColumn, stream);
                        Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                        newPicture.Width = picture.Width;
                        newPicture.Height = picture.Height;
                        newPicture.Top = picture.Top;
                        newPicture.Left = picture.Left;
                    }

                    #region extract the headings with pictures
                    // Heading-only workbook for sheets with no data beyond row 0; unlike the
                    // all-sheets method it adds nothing to iRecordCount.
                    if (isKeepHeading)
                    {
                        // only first part will add which is in already memory
                        if (totalRows == -1 || totalRows == 0)
                        {
                            //extract the headers with pictures seperately
                            outputWorkbook = new Workbook();
                            targetSheet = outputWorkbook.Worksheets[0];

                            // Copy rows to the existing worksheet
                            targetSheet.Cells.CopyRows(sheet.Cells, 0, 0, iStartingRowHeading);

                            //for pictures
                            for (int iPictureiAll = 0; iPictureiAll < sheet.Pictures.Count; iPictureiAll++)
                            {
                                Aspose.Cells.Drawing.Picture picture = sheet.Pictures[iPictureiAll];

                                // Set the width, height, top, and left properties of the copied picture
                                Aspose.Cells.Drawing.Shape shape = picture;
                                int upperLeftRow = shape.UpperLeftRow;
                                if (!m_isLicenseActivate)
                                {
                                    if (upperLeftRow < iRowCount)
                                    {

                                    }
                                    else
                                        break;

                                }
                                int upperLeftColumn = shape.UpperLeftColumn;
                                MemoryStream stream = new MemoryStream(picture.Data);
                                int newPictureIndex = targetSheet.Pictures.Add(upperLeftRow, upperLeftColumn, stream);
                                Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                                newPicture.Width = picture.Width;
                                newPicture.Height = picture.Height;
                                newPicture.Top = picture.Top;
                                newPicture.Left = picture.Left;
                            }

                            // Only the one-row case is saved here; an empty sheet's workbook is
                            // saved below when pictures exist.
                            if (totalRows == 0)
                            {
                                // Generate unique file name using baseName, sheet name, and part number
                                string outputFile = Path.Combine(outputDir.Trim(), $"{baseName}_{sheet.Name}_Part{partIncr++}");
                                CSaveWorkBook.SaveWorkbook(outputWorkbook, outputFile, format);

                                // Dispose the workbook object after saving
                                outputWorkbook.Dispose();
                                outputWorkbook = null;

                                // Dispose the worksheets for memory release
                                targetSheet.Dispose();
                                targetSheet = null;
                            }

                        }
                    }
                    #endregion


                    // An empty sheet with pictures is written as a part file holding the pictures,
                    // or the heading workbook when the heading option is on.
                    if (totalRows == -1 && sheet.Pictures.Count > 0)
                    {
                        // Generate unique file name using baseName, sheet name, and part number
                        string outputFile = Path.Combine(outputDir.Trim(), $"{baseName}_{sheet.Name}_Part{partIncr++}");
                        CSaveWorkBook.SaveWorkbook(outputWorkbook, outputFile, format);

                        // Dispose the workbook object after saving
                        outputWorkbook.Dispose();
                        outputWorkbook = null;

                        // Dispose the worksheets for memory release
                        targetSheet.Dispose();
                        targetSheet = null;
                    }

                    // An empty sheet without pictures writes no file and is reported as Success at
                    // once; its log line carries the all-sheets wording.
                    if (totalRows == -1 && sheet.Pictures.Count == 0)
                    {
                        STATUS = "Success";
                        m_objLogger.WriteLog($"Splitting file by row all sheets :: File: \"{excelFile}\"" +
                        $" :: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                        $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");

                        // To dispaly in Textbox
                        m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
                    }

                    // Disposes the workbook that was neither saved nor nulled above.
                    outputWorkbook?.Dispose();
                    sheetIncr++;
                }
                // A cancel seen at any point marks the file Stopped and leaves both counters
                // unchanged.
                if (!this.CancellationTokenSource.IsCancellationRequested)
                {
                    IsProcessComplete = true;
                    iSuccessCount += 1;
                    STATUS = "Success";
                }
                else
                {
                    STATUS = "Stopped";
                }
                m_objLogger.WriteLog($"Splitting file by row selects sheets :: File: \"{excelFile}\"" +
                    $" :: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                    $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: SSI: \"{startSheet}\" :: SEI: \"{endSheet}\"" +
                    $" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");
                m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
            }
            catch (Exception ex)
            {
                // Logs the message chain outermost first, followed by the stack trace of the
                // exception as first caught.
                string exceptionMessage = string.Empty;
                exceptionMessage = ex.Message;

                Exception innermostException = ex;
                while (ex.InnerException != null)
                {
                    exceptionMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                exceptionMessage = exceptionMessage + " Stack Trace: " + innermostException.StackTrace;
                // Log the exception and outer exception
                m_objLogger.WriteLog(exceptionMessage);
                 
                // Counts the file as failed; IsProcessComplete stays false from its first
                // assignment.
                iFailureCount += 1;

                STATUS = "Failed";

                m_objLogger.WriteLog($"Splitting file by row selects sheets :: File: \"{excelFile}\" " +
                    $":: Path: \"{outputDir}\" :: Row/Split: \"{rowsPerSplit}\" :: Format: \"{format}\" " +
                    $":: Keep Headers: \"{IsKeepTheFirstRowsAsHeading}\" :: SSI: \"{startSheet}\" :: SEI: " +
                    $"\"{endSheet}\" :: Index: \"{iFile}\" :: Ststus: \"{STATUS}\"");

                m_objProgressUpdateHandler?.Invoke(iFile, STATUS, iRecordCount, iSuccessCount, iFailureCount);
            }
        }

        /// <summary>
        /// Copies every picture of sourceSheet whose top-left anchor row equals iRow to row
        /// iTargetRow of targetSheet, keeping its column, width, height and offsets. Errors are
        /// logged and swallowed, so a failing picture ends this call's copying but not the split.
        /// </summary>
        private void AddPicturesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet, int iRow, int iTargetRow)
        {
            try
            {
                for (int iPicturei = 0; iPicturei < sourceSheet.Pictures.Count; iPicturei++)
                {
                    Aspose.Cells.Drawing.Picture picture = sourceSheet.Pictures[iPicturei];

                    // Set the width, height, top, and left properties of the copied picture
                    Aspose.Cells.Drawing.Shape shape = picture;

                    // The match is exact, so a picture spanning several rows is copied only for
                    // the row where its top edge sits.
                    if (shape.UpperLeftRow == iRow)
                    {
                        int upperLeftRow = shape.UpperLeftRow;
                        int upperLeftColumn = shape.UpperLeftColumn;
                        MemoryStream stream = new MemoryStream(picture.Data);
                        int newPictureIndex = targetSheet.Pictures.Add(iTargetRow, upperLeftColumn, stream);
                        Aspose.Cells.Drawing.Picture newPicture = targetSheet.Pictures[newPictureIndex];

                        newPicture.Width = picture.Width;
                        newPicture.Height = picture.Height;
                        newPicture.Top = picture.Top;
                        newPicture.Left = picture.Left;
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Empty;
                exceptionMessage = ex.Message;

                Exception innermostException = ex;
                while (ex.InnerException != null)
                {
                    exceptionMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                exceptionMessage = exceptionMessage + " Stack Trace: " + innermostException.StackTrace;
                // Log the exception and outer exception
                m_objLogger.WriteLog(exceptionMessage);
            }
        }

        /// <summary>
        /// Copies every non-picture shape of sourceSheet to the same anchor cell and offsets in
        /// targetSheet. Errors are logged and swallowed, ending the copy at the failing shape.
        /// </summary>
        private void AddShapesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet)
        {
            try
            {
                foreach (Aspose.Cells.Drawing.Shape shape in sourceSheet.Shapes)
                {
                    // Pictures are left to the picture-copy code, which rebuilds them from their
                    // image data.
                    if (shape.MsoDrawingType == Aspose.Cells.Drawing.MsoDrawingType.Picture)
                    { // added to solve picture not being copied.
                        continue;
                    }

                    int shapeRowOrg = shape.UpperLeftRow;
                    if (!m_isLicenseActivate)
                    {
                        // Unlicensed: shapes anchored past row index 25 are skipped, while one
                        // anchored at exactly 25 is still copied.
                        if (shapeRowOrg > iRowCount)
                            continue;
                    }

                    // The copy takes the source's upper-left row and column with the same Top and
                    // Left offsets inside that cell.
                    targetSheet.Shapes.AddCopy(shape,
                        shapeRowOrg, shape.Top,
                        shape.UpperLeftColumn, shape.Left);
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = string.Empty;
                exceptionMessage = ex.Message;

                Exception innermostException = ex;
                while (ex.InnerException != null)
                {
                    exceptionMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                exceptionMessage = exceptionMessage + " Stack Trace: " + innermostException.StackTrace;
                // Log the exception and outer exception
                m_objLogger.WriteLog(exceptionMessage);
            }
        }
    }
}
