/*
 * Splits one Excel workbook into several numbered workbook files, each kept near a byte limit,
 * using Aspose.Cells. SplitBySize copies source sheets row by row into an in-memory part workbook,
 * along with pictures anchored on each row and, per sheet, the other shapes. When the tracked size
 * reaches the limit, it drops the row just copied, saves the part, and starts a new part with that
 * row. SplitBySize tracks size from periodic full in-memory xlsx saves plus raw picture byte
 * counts, while SplitBySize_Old saves the whole part to memory after every row and picture. Both
 * report progress through the injected calculator and the optional handler, poll the shared
 * cancellation source, and update the caller's success and failure counters by ref.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Threading;
using System.Linq;
using Aspose.Cells;
using AssemblyLogs;
using Aspose.Cells.Drawing;

namespace ExcelSplitAndMergePackage
{
    /// <summary>
    /// Holds the collaborators for one split run: a logger, a percentage calculator, an optional
    /// progress callback and a cancellation source. Its public split methods each process one input
    /// file per call, and the caller owns the running success and failure totals.
    /// </summary>
    public class CSplitBySize
    {

        #region ::: Global Declaration :::
        /// <summary>
        /// Used without null checks, starting in the constructor, so it must be supplied.
        /// </summary>
        private ILogger m_objLogger = null;
        /// <summary>
        /// Always invoked with ?., so it may be null; it then receives no status updates.
        /// </summary>
        private CSplitExcel.ProgressUpdateHandler m_objProgressUpdateHandler = null;

        /// <summary>
        /// Called directly on every progress step, so it must not be null.
        /// </summary>
        CCalculatePercentage m_objCalculatePercentage = null;
        /// <summary>
        /// The methods only poll this source; they never cancel it themselves. The field shares its
        /// name with its type.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Limit applied by SplitBySize when the license flag is false. maxRow is capped at 24, so
        /// rows 0 to 24 are copied, pictures anchored at row 25 or later are skipped, and shapes
        /// are skipped only above row 25.
        /// </summary>
        private const int iRowCount = 25;
        /// <summary>
        /// Controls only the trial limits in SplitBySize. The Aspose license itself is applied from
        /// the resource on every call, whatever this flag holds.
        /// </summary>
        private bool m_isLicenseActivate = false;
        #endregion

        #region ::: Split By Size :::

        /// <summary>
        /// Only stores the arguments and logs. No file or workbook work starts until a split method
        /// is called.
        /// </summary>
        public CSplitBySize(ILogger objLogger,
            CSplitExcel.ProgressUpdateHandler objProgressUpdateHandler,
            CCalculatePercentage objCalculatePercentage,
            bool isLicenseActivate,
            CancellationTokenSource _cancellationTokenSource)
        {
            m_objLogger = objLogger;
            m_objProgressUpdateHandler = objProgressUpdateHandler;
            m_objCalculatePercentage = objCalculatePercentage;
            CancellationTokenSource = _cancellationTokenSource;
            m_isLicenseActivate = isLicenseActivate;

            m_objLogger.WriteLog("Split by size initialized.");
        }

        /// <summary>
        /// To resolve Heap memory issue, we should not call this method.
        /// </summary>
        /// <param name="inputFile"></param>
        /// <param name="outputDir"></param>
        /// <param name="maxBytes"></param>
        /// <param name="format"></param>
        /// <param name="iFile"></param>
        /// <param name="iSuccessCount"></param>
        /// <param name="iFailureCount"></param>
        /// <param name="IsProcessComplete"></param>
        public void SplitBySize_Old(string inputFile, string outputDir, long maxBytes, string format, int iFile, ref int iSuccessCount, ref int iFailureCount, out bool IsProcessComplete)
        {
            // Status text shared by the log lines, the percentage calculator and the handler. It
            // moves from Processing to Stopped, Success or Failed.
            string str_Status = "Processing";
            m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                    $":: Path: \"{outputDir}\" " +
                                    $":: Size: \"{maxBytes}\" " +
                                    $":: Format: \"{format}\" " +
                                    $":: Index: \"{iFile}\" " +
                                    $":: Ststus: \"{str_Status}\"");

            // Stays false unless the final part is saved without a pending cancellation; on
            // failure it is never set true.
            IsProcessComplete = false;
            int i_ProgressCnt = 0;
            try
            {
                // Applies the Aspose license from the embedded resource before any workbook is
                // opened.
                var license = new Aspose.Cells.License();
                license.SetLicense(ExcelSplitAndMergePackage.Properties.CResourceManager.AsposeLic);

                m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                        iSuccessCount, iFailureCount);

                // Loads the entire source workbook into memory.
                Workbook sourceWorkbook = new Workbook(inputFile);
                int i_PartCnt = 1;
                Worksheet worksheet;
                // The current output part, which starts with one default sheet. Each time the size
                // limit is crossed it is replaced by a fresh workbook.
                Workbook workbookPart = new Workbook();
                worksheet = workbookPart.Worksheets[0];


                int iRow = 0;

                // Sheet-level cancellation check runs once per source sheet. It stops further
                // sheets, but the current part still reaches the final save below.
                for (int iSheetCntr = 0; iSheetCntr < sourceWorkbook.Worksheets.Count; iSheetCntr++)
                {
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        m_objLogger.WriteLog($"Cancelling process. {iFile}");
                        str_Status = "Stopped";
                        m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                            iSuccessCount, iFailureCount);

                        break;
                    }

                    Worksheet sourceSheet = sourceWorkbook.Worksheets[iSheetCntr];

                    // The first source sheet reuses the part's default sheet; each later sheet
                    // gets a new sheet in the same part and restarts the target row at 0.
                    if (iSheetCntr > 0)
                    {
                        int sheetIndex = workbookPart.Worksheets.Add();
                        worksheet = workbookPart.Worksheets[sheetIndex];

                        string s_SheetName;
                        // The lookup covers every sheet already in the part, including the one
                        // just added. On a clash, the name becomes up to 18 characters of the
                        // input file name plus "_" and the sheet name; e.g.
                        // "QuarterlyFinanceReport" becomes "QuarterlyFinanceRe_Sheet1".
                        if (workbookPart.Worksheets.Any(x => x.Name == sourceSheet.Name))
                        {
                            s_SheetName = Path.GetFileNameWithoutExtension(inputFile);
                            s_SheetName = new string(s_SheetName.Take(18).ToArray()).Trim() ?? "";
                            s_SheetName = s_SheetName + "_" + sourceSheet.Name;

                        }
                        else
                        {
                            s_SheetName = sourceSheet.Name;
                        }

                        worksheet.Name = s_SheetName;
                        iRow = 0;
                    }

                    // MaxDataRow is -1 for a sheet with no data, so the row loop is skipped and
                    // only the picture block further down can add anything.
                    int maxRow = sourceSheet.Cells.MaxDataRow;
                    for (int rowIndex = 0; rowIndex <= maxRow; rowIndex++)
                    {
                        int copiedPictureIndex = 0;

                        // This break leaves only the row loop; the picture block for the sheet
                        // still runs, and the outer check stops the next sheet.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            break;
                        }

                        // Copies the source row into the next free target row. iRow tracks the
                        // target position and rowIndex the source position; they differ after a
                        // split or on later sheets.
                        worksheet.Cells.CopyRow(sourceSheet.Cells, rowIndex, iRow);
                        iRow++;
                        i_ProgressCnt++;
                        m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                                                iSuccessCount, iFailureCount);
                        // Measures the part by saving it as xlsx into memory after every row, so
                        // each row costs a full serialization.
                        using (MemoryStream ms = new MemoryStream())
                        {
                            workbookPart.Save(ms, SaveFormat.Xlsx); // Save to MemoryStream
                            if (ms.Length > maxBytes)
                            {
                                // Takes back the row that pushed the part over maxBytes, so the
                                // saved part holds only the rows that fit.
                                iRow--;
                                worksheet.Cells.DeleteRow(iRow);
                                // Builds "<input name>_Split_partN" with N post-incremented; e.g.
                                // input "Sales.xlsx" gives Sales_Split_part1, then
                                // Sales_Split_part2. CSaveWorkBook receives the name without an
                                // extension.
                                string s_NewFileName = Path.Combine(outputDir.Trim(),
                                        string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt++));

                                // When the tool type is CSV, the requested format is ignored and
                                // every part is written as CSV.
                                if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                                {
                                    CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                                }
                                else
                                {
                                    CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                                }

                                //----- Progress barr-------
                                m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                                        iSuccessCount, iFailureCount);
                                //--------------------------

                                workbookPart = new Workbook();
                                // The new part's single sheet takes the source sheet's name, and
                                // the row that overflowed becomes its row 0. A row that is larger
                                // than maxBytes on its own therefore still starts a new part.
                                worksheet = workbookPart.Worksheets[0];
                                worksheet.Name = sourceSheet.Name;
                                iRow = 0;
                                worksheet.Cells.CopyRow(sourceSheet.Cells, rowIndex, iRow);
                                iRow++;
                            }
                        }

                        // Scans every picture of the source sheet once per copied row, matching on
                        // the anchor row.
                        foreach (Picture pic in sourceSheet.Pictures)
                        {
                            // The copy is anchored at rowIndex, the source row number, not the
                            // target row iRow. Width, height, top and left are copied from the
                            // source picture.
                            if (pic.UpperLeftRow == rowIndex)
                            {
                                MemoryStream streamimg = new MemoryStream(pic.Data);
                                copiedPictureIndex = worksheet.Pictures.Add(rowIndex, pic.UpperLeftColumn, streamimg);
                                Picture copiedPicture = worksheet.Pictures[copiedPictureIndex];
                                copiedPicture.Width = pic.Width;
                                copiedPicture.Height = pic.Height;
                                copiedPicture.Top = pic.Top;
                                copiedPicture.Left = pic.Left;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    workbookPart.Save(ms, SaveFormat.Xlsx); // Save to MemoryStream
                                    if (ms.Length > maxBytes)
                                    {
                                        // On overflow, the picture is removed from the saved part
                                        // and re-added to the new part.
                                        iRow--;
                                        worksheet.Pictures.RemoveAt(copiedPictureIndex);
                                        string s_NewFileName = Path.Combine(outputDir.Trim(),
                                                string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt++));

                                        if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                                        {
                                            CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                                        }
                                        else
                                        {
                                            CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                                        }

                                        //----- Progress barr-------
                                        m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                                                iSuccessCount, iFailureCount);
                                        //--------------------------

                                        workbookPart = new Workbook();
                                        worksheet = workbookPart.Worksheets[0];
                                        worksheet.Name = sourceSheet.Name;
                                        iRow = 0;
                                        streamimg = new MemoryStream(pic.Data);
                                        copiedPictureIndex = worksheet.Pictures.Add(rowIndex, pic.UpperLeftColumn, streamimg);
                                        copiedPicture = worksheet.Pictures[copiedPictureIndex];
                                        copiedPicture.Width = pic.Width;
                                        copiedPicture.Height = pic.Height;
                                        copiedPicture.Top = pic.Top;
                                        copiedPicture.Left = pic.Left;

                                        iRow++;
                                    }
                                }
                            }
                            else if (maxRow == 0 && sourceSheet.Pictures.Count > 0)
                            {
                                MemoryStream streamimg = new MemoryStream(pic.Data);

                                copiedPictureIndex = worksheet.Pictures.Add(rowIndex, pic.UpperLeftColumn, streamimg);
                                Picture copiedPicture = worksheet.Pictures[copiedPictureIndex];
                                copiedPicture.Width = pic.Width;
                                copiedPicture.Height = pic.Height;
                                copiedPicture.Top = pic.Top;
                                copiedPicture.Left = pic.Left;

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    workbookPart.Save(ms, SaveFormat.Xlsx); // Save to MemoryStream
                                    if (ms.Length > maxBytes)
                                    {
                                        iRow--;
                                        worksheet.Pictures.RemoveAt(copiedPictureIndex);
                                        string s_NewFileName = Path.Combine(outputDir.Trim(),
                                                string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt++));

                                        if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                                        {
                                            CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                                        }
                                        else
                                        {
                                            CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                                        }

                                        //----- Progress barr-------
                                        m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                                                iSuccessCount, iFailureCount);
                                        //--------------------------

                                        workbookPart = new Workbook();
                                        worksheet = workbookPart.Worksheets[0];
                                        worksheet.Name = sourceSheet.Name;
                                        iRow = 0;
                                        streamimg = new MemoryStream(pic.Data);
                                        copiedPictureIndex = worksheet.Pictures.Add(rowIndex, pic.UpperLeftColumn, streamimg);
                                        copiedPicture = worksheet.Pictures[copiedPictureIndex];
                                        copiedPicture.Width = pic.Width;
                                        copiedPicture.Height = pic.Height;
                                        copiedPicture.Top = pic.Top;
                                        copiedPicture.Left = pic.Left;

                                        iRow++;
                                    }
                                }
                            }
                        }
                    }
                    // A sheet with no cell data but with pictures gets each picture at its own
                    // anchor row and column, with a size check after every one.
                    if (maxRow == -1 && sourceSheet.Pictures.Count > 0)
                    {
                        string s_NewFileName = "";
                        foreach (Picture pic in sourceSheet.Pictures)
                        {
                            MemoryStream streamimg = new MemoryStream(pic.Data);
                            int copiedPictureIndex = worksheet.Pictures.Add(pic.UpperLeftRow, pic.UpperLeftColumn, streamimg);
                            Picture copiedPicture = worksheet.Pictures[copiedPictureIndex];
                            copiedPicture.Width = pic.Width;
                            copiedPicture.Height = pic.Height;
                            copiedPicture.Top = pic.Top;
                            copiedPicture.Left = pic.Left;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                workbookPart.Save(ms, SaveFormat.Xlsx); // Save to MemoryStream
                                if (ms.Length > maxBytes)
                                {
                                    worksheet.Pictures.RemoveAt(copiedPictureIndex);
                                    s_NewFileName = Path.Combine(outputDir.Trim(),
                                        string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt++));

                                    if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                                    {
                                        CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                                    }
                                    else
                                    {
                                        CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                                    }

                                    //----- Progress barr-------
                                    m_objCalculatePercentage.CalculatePercentage(str_Status, iFile, i_ProgressCnt,
                                            iSuccessCount, iFailureCount);
                                    //--------------------------

                                    workbookPart = new Workbook();
                                    worksheet = workbookPart.Worksheets[0];
                                    worksheet.Name = sourceSheet.Name;
                                    iRow = 0;
                                    // The re-added picture keeps only its anchor cell; width,
                                    // height, top and left are not copied here.
                                    copiedPictureIndex = worksheet.Pictures.Add(pic.UpperLeftRow, pic.UpperLeftColumn, streamimg);
                                    copiedPicture = worksheet.Pictures[copiedPictureIndex];
                                    iRow++;
                                }
                            }
                            // iRow counts pictures here; it is only used to decide whether the
                            // final part is saved.
                            iRow++;
                        }
                    }
                }
                // The last part is saved only if its current sheet received something. When iRow
                // is 0 here, nothing is saved, no status is reported and neither counter changes.
                if (iRow > 0)
                {
                    // Uses i_PartCnt without incrementing, so after two splits this writes part 3.
                    string s_NewFileName = Path.Combine(outputDir, string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt));

                    if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                    {
                        CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                    }
                    else
                    {
                        CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                    }

                    // A cancelled run still saves the last part but reports Stopped and leaves the
                    // success count unchanged.
                    if (CancellationTokenSource.IsCancellationRequested == false)
                    {
                        IsProcessComplete = true;
                        ++iSuccessCount;
                        str_Status = "Success";
                    }
                    else
                    {
                        str_Status = "Stopped";
                    }
                    m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                    $":: Path: \"{outputDir}\" " +
                                    $":: Size: \"{maxBytes}\" " +
                                    $":: Format: \"{format}\" " +
                                    $":: Index: \"{iFile}\" " +
                                    $":: Ststus: \"{str_Status}\"");

                    m_objProgressUpdateHandler?.Invoke(iFile, str_Status, i_ProgressCnt, iSuccessCount, iFailureCount);
                }
            }
            catch (Exception Ex)
            {

                // Joins the outer message with each inner exception's message, then appends the
                // outer stack trace; log keeps the outer exception because Ex is reassigned in the
                // loop. E.g. "A" wrapping "B" logs "A B Stack Trace: ...".
                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);

                // Parts already written before the exception stay on disk; only the failure count
                // and the Failed status record the error.
                ++iFailureCount;
                str_Status = "Failed";

                m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                    $":: Path: \"{outputDir}\" " +
                                    $":: Size: \"{maxBytes}\" " +
                                    $":: Format: \"{format}\" " +
                                    $":: Index: \"{iFile}\" " +
                                    $":: Ststus: \"{str_Status}\"");

                m_objProgressUpdateHandler?.Invoke(iFile, str_Status, i_ProgressCnt, iSuccessCount, iFailureCount);
            }
        }

        public void SplitBySize(string inputFile, string outputDir, long maxBytes, string format, int iFile, ref int iSuccessCount, ref int iFailureCount, out bool IsProcessComplete)
        {
            // Status text shared by the log lines, the percentage calculator and the handler, as
            // in SplitBySize_Old.
            string str_Status = "Processing";
            m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                    $":: Path: \"{outputDir}\" " +
                                    $":: Size: \"{maxBytes}\" " +
                                    $":: Format: \"{format}\" " +
                                    $":: Index: \"{iFile}\" " +
                                    $":: Ststus: \"{str_Status}\"");

            IsProcessComplete = false;
            int i_ProgressCnt = 0;
            try
            {
                // Applies the Aspose license from the resource on every call, independent of
                // m_isLicenseActivate.
                var license = new Aspose.Cells.License();
                license.SetLicense(ExcelSplitAndMergePackage.Properties.CResourceManager.AsposeLic);

                m_objCalculatePercentage.CalculatePercentage(str_Status, iFile,
                        i_ProgressCnt, iSuccessCount, iFailureCount);

                // Loads the whole source workbook into memory.
                Workbook sourceWorkbook = new Workbook(inputFile);

                int i_PartCnt = 1;
                Worksheet worksheet;
                Workbook workbookPart = new Workbook();
                worksheet = workbookPart.Worksheets[0];
                int iRow = 0;

                // iSheetIndex walks the source sheets. iSheetCntr starts at 1, grows by one per
                // completed sheet and is read only by the trial limit.
                int iWorkbookSheets = sourceWorkbook.Worksheets.Count;
                // Running size estimate for the current part. It is refreshed by a full save at
                // source rows 0, 200, 400 and so on, and by picture data lengths in between. It
                // carries across sheets in the same part and resets to 0 only when a new part
                // starts.
                long noOfBytesForWbSheetIteration = 0;
                for (int iSheetCntr = 1, iSheetIndex = 0; iSheetIndex < iWorkbookSheets; iSheetIndex++)
                {
                    // Checked once per source sheet. Breaking here still leads to the final save
                    // of the current part, which is then reported as Stopped.
                    if (CancellationTokenSource.IsCancellationRequested)
                    {
                        m_objLogger.WriteLog($"Cancelling process. {iFile}");
                        str_Status = "Stopped";
                        m_objCalculatePercentage.CalculatePercentage(str_Status, iFile,
                                        i_ProgressCnt, iSuccessCount, iFailureCount);

                        break;
                    }

                    Worksheet sourceSheet = sourceWorkbook.Worksheets[iSheetIndex];

                    // Every sheet after the first is added to the current part, even right after a
                    // split. The part can therefore hold several sheets, and the target row
                    // restarts at 0.
                    if (iSheetIndex > 0)
                    {
                        int sheetIndex = workbookPart.Worksheets.Add();
                        worksheet = workbookPart.Worksheets[sheetIndex];

                        string s_SheetName;
                        // Checks every sheet in the part, including the one just added. A clash
                        // yields up to 18 trimmed characters of the input file name, then "_" and
                        // the sheet name; e.g. "QuarterlyFinanceReport" and "Sheet1" give
                        // "QuarterlyFinanceRe_Sheet1".
                        if (workbookPart.Worksheets.Any(x => x.Name == sourceSheet.Name))
                        {
                            s_SheetName = Path.GetFileNameWithoutExtension(inputFile);
                            s_SheetName = new string(s_SheetName.Take(18).ToArray()).Trim() ?? "";
                            s_SheetName = s_SheetName + "_" + sourceSheet.Name;

                        }
                        else
                        {
                            s_SheetName = sourceSheet.Name;
                        }
                        worksheet.Name = s_SheetName;
                        iRow = 0;
                    }

                    // MaxDataRow is -1 for a sheet without cell data and 0 for a sheet with only
                    // row 0. Those two cases are handled by the picture block after the row loop.
                    int maxRow = sourceSheet.Cells.MaxDataRow;
                    // Trial limits: rows are capped at indexes 0 to 24. On the second source sheet
                    // iSheetCntr is 2, so the loop breaks, but only after that sheet has been
                    // added empty to the part.
                    if (m_isLicenseActivate == false)
                    {
                        m_objLogger.WriteLog("License not activated.");
                        if (maxRow >= iRowCount)
                        {
                            maxRow = iRowCount - 1;
                        }
                        if (iSheetCntr > 1)
                        {
                            break;
                        }
                    }

                    for (int rowIndex = 0; rowIndex <= maxRow; rowIndex++)
                    {
                        int copiedPictureIndex = 0;

                        // Leaves only the row loop; the picture, shape and empty-sheet steps for
                        // this sheet still run before the outer check.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            break;
                        }
                        // iRow is the next free row in the target sheet, and rowIndex is the
                        // source row. They differ after a split or on a later sheet.
                        worksheet.Cells.CopyRow(sourceSheet.Cells, rowIndex, iRow);
                        iRow++;

                        i_ProgressCnt++;
                        m_objCalculatePercentage.CalculatePercentage(str_Status, iFile,
                                        i_ProgressCnt, iSuccessCount, iFailureCount);

                        // The estimate compared here predates this row, since it was last
                        // refreshed at a multiple of 200 plus picture bytes added since. E.g. with
                        // maxBytes 1,000,000 and a measured 1,050,000 after row 400, copying row
                        // 401 triggers the split: part N holds rows through 400 and the new part
                        // starts with row 401.
                        if (noOfBytesForWbSheetIteration >= maxBytes)
                        {
                            // Takes back the row just copied, so it moves into the next part
                            // instead of staying in the saved one.
                            iRow--;
                            worksheet.Cells.DeleteRow(iRow);
                            // Names the file "<input name>_Split_partN" with N post-incremented.
                            // CSaveWorkBook receives the name without an extension.
                            string s_NewFileName = Path.Combine(outputDir.Trim(),
                                    string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt++));

                            // The CSV tool type overrides the requested format for every part.
                            if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                            {
                                CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                            }
                            else
                            {
                                CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                            }

                            //----- Progress barr-------
                            m_objCalculatePercentage.CalculatePercentage(str_Status, iFile,
                                        i_ProgressCnt, iSuccessCount, iFailureCount);
                            //--------------------------
                            workbookPart.Dispose();
                            // Disposes the saved part before replacing it, so only one part
                            // workbook is held at a time.
                            workbookPart = null;
                            workbookPart = new Workbook();
                            worksheet = workbookPart.Worksheets[0];
                            // The new part's first sheet takes the source sheet's name. Sheets
                            // from earlier in the same part are not carried over; they were saved
                            // in the file just written.
                            worksheet.Name = sourceSheet.Name;
                            iRow = 0;
                            worksheet.Cells.CopyRow(sourceSheet.Cells, rowIndex, iRow);
                            // The overflowing row becomes row 0 of the new part, and the estimate
                            // restarts at 0 until the next measurement.
                            iRow++;
                            noOfBytesForWbSheetIteration = 0;
                        }
                        if (maxRow > 0)
                        { // a sheet of one row gets its pictures below
                            // Adds the pictures anchored on source row rowIndex at target row iRow
                            // - 1, the row just copied, and adds their raw data lengths to the
                            // estimate.
                            noOfBytesForWbSheetIteration = AddPicturesIntoTargetSheet(sourceSheet, worksheet, noOfBytesForWbSheetIteration, copiedPictureIndex, rowIndex, iRow - 1);
                        }

                        // rowIndex restarts at 0 on each sheet, so every sheet's first row
                        // triggers a measurement, followed by one every 200 source rows.
                        if (rowIndex % 200 == 0)
                        {
                            noOfBytesForWbSheetIteration = GetWorkBookSizeInBytes(workbookPart);
                        }
                    }

                    // Handles sheets with no rows or a single row. Pictures keep their own anchor
                    // row here instead of following the copied rows.
                    if ((maxRow == -1 && sourceSheet.Pictures.Count > 0) || (maxRow == 0 && sourceSheet.Pictures.Count > 0))
                    {
                        long noOfBytesForPicture = 0;
                        string s_NewFileName = "";
                        foreach (Picture pic in sourceSheet.Pictures)
                        {
                            int picRowIndex = pic.UpperLeftRow;
                            // Without activation, the loop stops at the first picture anchored at
                            // row 25 or later, and any pictures after it in the collection are
                            // skipped too.
                            if (!m_isLicenseActivate)
                            {
                                if (picRowIndex >= iRowCount)
                                {
                                    break;
                                }
                            }
                            // Adds the raw image length before the size check. After each picture
                            // the estimate is replaced by a full measurement, so this block saves
                            // the part to memory once per picture.
                            noOfBytesForPicture = GetImageSize(pic);
                            MemoryStream streamimg = new MemoryStream(pic.Data);
                            int copiedPictureIndex = worksheet.Pictures.Add(picRowIndex, pic.UpperLeftColumn, streamimg);
                            Picture copiedPicture = worksheet.Pictures[copiedPictureIndex];
                            copiedPicture.Width = pic.Width;
                            copiedPicture.Height = pic.Height;
                            copiedPicture.Top = pic.Top;
                            copiedPicture.Left = pic.Left;
                            noOfBytesForWbSheetIteration += noOfBytesForPicture;

                            if (noOfBytesForWbSheetIteration >= maxBytes)
                            {
                                // The picture that crossed the limit is removed from the saved
                                // part and re-added, with its size and position, as the first
                                // content of the new part.
                                worksheet.Pictures.RemoveAt(copiedPictureIndex);
                                s_NewFileName = Path.Combine(outputDir.Trim(),
                                    string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt++));

                                if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                                {
                                    CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                                }
                                else
                                {
                                    CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                                }

                                //----- Progress barr-------
                                m_objCalculatePercentage.CalculatePercentage(str_Status, iFile,
                                        i_ProgressCnt, iSuccessCount, iFailureCount);
                                //--------------------------
                                workbookPart.Dispose();
                                // Releases the saved part before replacing it, as in the row loop.
                                workbookPart = null;
                                workbookPart = new Workbook();
                                worksheet = workbookPart.Worksheets[0];
                                worksheet.Name = sourceSheet.Name;
                                iRow = 0;
                                streamimg = new MemoryStream(pic.Data);
                                copiedPictureIndex = worksheet.Pictures.Add(pic.UpperLeftRow, pic.UpperLeftColumn, streamimg);
                                copiedPicture = worksheet.Pictures[copiedPictureIndex];
                                copiedPicture.Width = pic.Width;
                                copiedPicture.Height = pic.Height;
                                copiedPicture.Top = pic.Top;
                                copiedPicture.Left = pic.Left;
                                // iRow only needs to be non-negative here for the final save; it
                                // does not position pictures.
                                iRow++;
                            }
                            iRow++;
                            noOfBytesForWbSheetIteration = GetWorkBookSizeInBytes(workbookPart);
                        }
                    }

                    // Shapes go into the current sheet once per source sheet, after all its rows.
                    // After a split, that means the last part's sheet at the source positions.
                    // Their bytes are not added to the estimate.
                    AddShapesIntoTargetSheet(sourceSheet, worksheet);

                    // An empty source sheet without pictures is reported to the handler as
                    // Success, without touching either counter. The status then returns to
                    // Processing so later reports stay correct.
                    if (maxRow == -1 && sourceSheet.Pictures.Count == 0)
                    {
                        str_Status = "Success";
                        m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                        $":: Path: \"{outputDir}\" " +
                                        $":: Size: \"{maxBytes}\" " +
                                        $":: Format: \"{format}\" " +
                                        $":: Index: \"{iFile}\" " +
                                        $":: Ststus: \"{str_Status}\"");

                        m_objProgressUpdateHandler?.Invoke(iFile, str_Status, i_ProgressCnt, iSuccessCount, iFailureCount);
                        str_Status = "Processing";
                    }

                    iSheetCntr++;
                }
                // iRow is never decremented below zero, so this block runs on every path that
                // reaches it, and the last part is saved even when it is empty.
                if (iRow >= 0)
                {
                    // Uses i_PartCnt without incrementing it; e.g. after two splits this writes
                    // Sales_Split_part3.
                    string s_NewFileName = Path.Combine(outputDir.Trim(), string.Format("{0}_Split_part{1}", Path.GetFileNameWithoutExtension(inputFile), i_PartCnt));

                    if (CProjectAttribute.GetToolType() == ENExcelAndCSV.CSV)
                    {
                        CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, SaveFormat.CSV.ToString());
                    }
                    else
                    {
                        CSaveWorkBook.SaveWorkbook(workbookPart, s_NewFileName, format);
                    }
                    workbookPart.Dispose();
                    workbookPart = null;

                    // Cancellation still leaves the saved parts on disk, but it reports Stopped,
                    // keeps IsProcessComplete false and does not count a success.
                    if (CancellationTokenSource.IsCancellationRequested == false)
                    {
                        IsProcessComplete = true;
                        iSuccessCount = iSuccessCount + 1;
                        str_Status = "Success";
                    }
                    else
                    {
                        str_Status = "Stopped";
                    }

                    m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                    $":: Path: \"{outputDir}\" " +
                                    $":: Size: \"{maxBytes}\" " +
                                    $":: Format: \"{format}\" " +
                                    $":: Index: \"{iFile}\" " +
                                    $":: Ststus: \"{str_Status}\"");

                    m_objProgressUpdateHandler?.Invoke(iFile, str_Status, i_ProgressCnt, iSuccessCount, iFailureCount);
                }
            }
            catch (Exception Ex)
            {
                // Joins the outer message with each inner exception's message and appends the
                // outer exception's stack trace, which log preserves while Ex walks inward.
                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);

                // The failure is counted once per file. The reported progress count is the number
                // of rows copied before the exception.
                iFailureCount++;
                str_Status = "Failed";
                m_objLogger.WriteLog($"Splitting file by size :: File: \"{inputFile}\" " +
                                    $":: Path: \"{outputDir}\" " +
                                    $":: Size: \"{maxBytes}\" " +
                                    $":: Format: \"{format}\" " +
                                    $":: Index: \"{iFile}\" " +
                                    $":: Ststus: \"{str_Status}\"");

                m_objProgressUpdateHandler?.Invoke(iFile, str_Status, i_ProgressCnt, iSuccessCount, iFailureCount);
            }
            // Runs after both the success and failure paths, forcing a collection once the source
            // and part workbooks are no longer referenced.
            GC.Collect();
        }

        /// <summary>
        /// Gets the true xlsx size by serializing the whole workbook into a MemoryStream, so the
        /// cost grows with the part. On any exception it logs and returns 0, which resets the
        /// caller's estimate.
        /// </summary>
        private long GetWorkBookSizeInBytes(Workbook wb)
        {
            long _streamSize = 0;
            try
            {
                using (System.IO.MemoryStream _stream = new System.IO.MemoryStream())
                {
                    // Save the Excel Workbook on stream
                    wb.Save(_stream, SaveFormat.Xlsx);

                    // Get the Stream Length
                    _streamSize = _stream.Length;
                    _stream.Dispose();
                }
            }
            catch (Exception Ex)
            {

                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);
            }

            return _streamSize;
        }

        /// <summary>
        /// Returns the length of the raw image bytes held by the picture, or 0 when Data is null or
        /// reading it throws. This is not the picture's share of the saved file.
        /// </summary>
        private long GetImageSize(Picture pic)
        {
            long _imageSize = 0;
            try
            {
                _imageSize = pic.Data?.Length ?? 0;
            }
            catch (Exception Ex)
            {

                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);
            }
            return _imageSize;
        }

        /// <summary>
        /// Estimates a row as two bytes per character of each non-empty cell's string value, over
        /// columns 0 to the sheet's MaxDataColumn. E.g. cells "abc" and 12 give (3 + 2) * 2 = 10.
        /// On an exception it logs and returns the partial sum.
        /// </summary>
        private long EstemateRowSize(Cells cells, int iRowIndex)
        {
            long _rowSize = 0;
            int iCColCount = cells.MaxDataColumn;
            try
            {
                for (int j = 0; j <= iCColCount; j++)
                {
                    Cell currentCell = cells[iRowIndex, j];
                    if (currentCell.Type != CellValueType.IsNull)
                    {
                        String SheetString = currentCell.StringValue;
                        _rowSize = (_rowSize + (SheetString.Length * 2));
                    }
                }
            }
            catch (Exception Ex)
            {

                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);
            }

            return _rowSize;
        }

        /// <summary>
        /// Copies each source picture anchored on source row iRow to target row iTargetRow, keeping
        /// its column, width, height, top and left. It returns the incoming imageSize plus each
        /// copied picture's data length. picIndex is overwritten locally and never returned to the
        /// caller.
        /// </summary>
        private long AddPicturesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet, long imageSize, int picIndex, int iRow, int iTargetRow)
        {
            try
            {
                foreach (Picture pic in sourceSheet.Pictures)
                {
                    if (pic.UpperLeftRow == iRow)
                    {
                        // The size is added before the copy. If the copy then throws, the returned
                        // total already includes this picture.
                        imageSize = imageSize + GetImageSize(pic);
                        MemoryStream streamimg = new MemoryStream(pic.Data);
                        picIndex = targetSheet.Pictures.Add(iTargetRow, pic.UpperLeftColumn, streamimg);
                        Picture destpic = targetSheet.Pictures[picIndex];
                        destpic.Width = pic.Width;
                        destpic.Height = pic.Height;
                        destpic.Top = pic.Top;
                        destpic.Left = pic.Left;
                    }
                }
            }
            catch (Exception Ex)
            {
                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);
            }

            return imageSize;
        }

        /// <summary>
        /// Copies every non-picture shape of the source sheet into the target sheet at the shape's
        /// own row, column and offsets. Pictures are skipped because the row and picture steps
        /// already copy them.
        /// </summary>
        private void AddShapesIntoTargetSheet(Worksheet sourceSheet, Worksheet targetSheet)
        {
            try
            {

                foreach (Shape shp in sourceSheet.Shapes)
                {
                    //--------------------------
                    //If the shape type is the picture, skip it.     
                    if (shp.MsoDrawingType == MsoDrawingType.Picture)
                    {
                        continue;
                    }
                    // The target row is the shape's anchor row in the source sheet, so copies are
                    // not shifted to match the rows moved into later parts.
                    int TargetShapeIndex = shp.UpperLeftRow;

                    if (!m_isLicenseActivate)
                    {
                        // The comparison is strict, so with iRowCount 25 a shape anchored at row
                        // 25 is copied and one at row 26 is skipped.
                        if (TargetShapeIndex > iRowCount)
                        {
                            continue;
                        }
                    }

                    //Add a copy of the shape to the destination worksheet
                    targetSheet.Shapes.AddCopy(shp, TargetShapeIndex, shp.Top, shp.UpperLeftColumn, shp.Left);
                    //--------------------------

                }
            }
            catch (Exception Ex)
            {
                // An exception ends the shape loop. Shapes copied before it stay in the target
                // sheet, and the split goes on without rethrowing.
                string s_Message = string.Empty;
                s_Message = Ex.Message;

                Exception log = Ex;
                while (Ex.InnerException != null)
                {
                    s_Message += " " + Ex.InnerException.Message;
                    Ex = Ex.InnerException;
                }
                s_Message = s_Message + " Stack Trace: " + log.StackTrace;

                m_objLogger.WriteLog(s_Message);
            }
        }


        #endregion ::: Split By Size :::
    }
}
