/*
 * Runs one split or merge job chosen by an options object and passes the worker classes' callbacks
 * out through this class's events. The constructor builds all five workers at once. Each worker
 * gets the logger, the same percentage calculator, the same cancellation token source and
 * delegates to this class's private relay methods. StartWork picks a split job when SplitOption is
 * nonzero and otherwise a merge job. Each job method is async void, so StartWork returns while the
 * work goes on inside Task.Run. Split jobs handle the files one by one, each in a fresh folder,
 * while merge jobs pass every path in a single call.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AssemblyLogs;
using ExcelSplitAndMergePackage.Data;

namespace ExcelSplitAndMergePackage
{
    /// <summary>
    /// This class is used to aggregate the spliting and merging.
    /// </summary>
    public class CSplitExcel
    {
        #region Object(s)
        /// <summary>
        /// Shared with every worker built in the constructor, and also used by this class to log
        /// dispatch steps and every caught exception.
        /// </summary>
        private ILogger m_objLogger;

        /// <summary>
        /// StartWork itself reads only SplitOption and MergeOption. The file list, destination and
        /// split settings are read later, inside the background task of the chosen job.
        /// </summary>
        private ISplitAndMergeOptions m_objSplitAndMergeOptions;

        /// <summary>
        /// Each worker below is created once, in the constructor, and reused for every StartWork
        /// call on this instance.
        /// </summary>
        private CSplitByRow m_objSplitByRow;

        private CSplitBySize m_objSplitBySize;

        private CSplitBySheet m_objSplitBySheet;

        private CMergeIndividualWorksheet m_objMergeIndividualWorksheet;

        private CMergeSingleWrokSheet m_objMergeSingleWrokSheet;

        /// <summary>
        /// A single calculator instance is handed to all five workers. It must be built before them
        /// because their constructors take it.
        /// </summary>
        private CCalculatePercentage m_objCalculatePercentage;

        /// <summary>
        /// The same source is passed to every worker. The split loops check it before each file,
        /// while the merge loops only log when it is set.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        #endregion

        #region Event Handler(s)
        /// <summary>
        /// Event triggered when progress get update in spliting and merging.
        /// </summary>
        public event ProgressUpdateHandler OnProgressUpdated;

        /// <summary>
        /// Delegate is used to add split path in list.
        /// </summary>
        public delegate void DestinationOutputPathAddToList(int iRowIndex, string strPath);

        /// <summary>
        /// Event triggered when split and merge completes with output path.
        /// </summary>
        public event DestinationOutputPathAddToList OnProgressAddOutputPath;

        /// <summary>
        /// Delegate is used to initialize the process complete.
        /// </summary>
        public delegate void OnProcessComplete(int iRowIndex, bool IsProcessComplete);

        /// <summary>
        /// Event triggered when split and merge complete without any output path.
        /// </summary>
        public event OnProcessComplete OnProcessCompleted;

        /// <summary>
        /// Copied from the worker's out flag once a job's task finishes without throwing. It is
        /// left unchanged when a job's catch block runs and is never reset by StartWork, so a
        /// second job can see the first job's value until it ends.
        /// </summary>
        public bool m_IsProcessComplete = false;

        private object objLock = new object();
        #endregion

        #region Delegate(s)
        /// <summary>
        /// Delegate is used to update the progess.
        /// </summary>
        public delegate void ProgressUpdateHandler(int iRowIndex, string strStatus, int iRecordCount, int iSuccessCount, int iFailureCount);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor is used to inialize split excel.
        /// </summary>
        public CSplitExcel(ILogger objLogger, ISplitAndMergeOptions objSplitAndMergeOptions, bool isLicenseActivate, CancellationTokenSource _cancellationTokenSource)
        {
            m_objLogger = objLogger;
            m_objSplitAndMergeOptions = objSplitAndMergeOptions;
            CancellationTokenSource = _cancellationTokenSource;
            // Every delegate made here points at a private relay method, not straight at the
            // public events. Subscribers added after construction still receive calls, and a
            // handler that throws is logged instead of reaching the worker.
            m_objCalculatePercentage = new CCalculatePercentage(m_objLogger, new ProgressUpdateHandler(OnProgressUpdate));
            // Each split worker gets only the progress callback, plus the license flag read from
            // the options object.
            m_objSplitByRow = new CSplitByRow(m_objLogger, new ProgressUpdateHandler(OnProgressUpdate), m_objCalculatePercentage, m_objSplitAndMergeOptions.IsLicenseActivated, _cancellationTokenSource);
            m_objSplitBySize = new CSplitBySize(m_objLogger, new ProgressUpdateHandler(OnProgressUpdate), m_objCalculatePercentage, m_objSplitAndMergeOptions.IsLicenseActivated, _cancellationTokenSource);
            m_objSplitBySheet = new CSplitBySheet(m_objLogger, new ProgressUpdateHandler(OnProgressUpdate), m_objCalculatePercentage, m_objSplitAndMergeOptions.IsLicenseActivated, _cancellationTokenSource);
            // Only the two merge workers get the output-path and completion callbacks. For split
            // jobs this class raises those events itself from the file loop.
            m_objMergeIndividualWorksheet = new CMergeIndividualWorksheet(m_objLogger,
                                                                          new ProgressUpdateHandler(OnProgressUpdate),
                                                                          new DestinationOutputPathAddToList(OnProgressAddDestinationPath),
                                                                          new OnProcessComplete(OnProcessCompleteUpdate),
                                                                          m_objCalculatePercentage,
                                                                          m_objSplitAndMergeOptions.IsLicenseActivated,
                                                                          _cancellationTokenSource);

            m_objMergeSingleWrokSheet = new CMergeSingleWrokSheet(m_objLogger,
                                                                  new ProgressUpdateHandler(OnProgressUpdate),
                                                                  new DestinationOutputPathAddToList(OnProgressAddDestinationPath),
                                                                  new OnProcessComplete(OnProcessCompleteUpdate),
                                                                  m_objCalculatePercentage,
                                                                  m_objSplitAndMergeOptions.IsLicenseActivated,
                                                                  _cancellationTokenSource);
            m_objLogger.WriteLog("Split excel initialized.");
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to start work.
        /// </summary>
        public void StartWork()
        {
            //split option
            if (m_objSplitAndMergeOptions.SplitOption != 0)
            {
                // Both enums start at 1, so 0 means not chosen. Split wins when both are set. A
                // nonzero SplitOption that matches none of the cases runs nothing and does not
                // fall back to merge.
                if (m_objSplitAndMergeOptions.SplitOption == SplitOption.SplitByRow)
                {
                    m_objLogger.WriteLog("Calling split by row process.");
                    // The job method returns at its first await, so this call comes back before
                    // any file is processed. Exceptions from the worker calls are caught inside
                    // the job and do not reach StartWork's caller.
                    SplitByRow();
                }
                else if (m_objSplitAndMergeOptions.SplitOption == SplitOption.SplitBySize)
                {
                    m_objLogger.WriteLog("Calling split by size process.");
                    SplitBySize();
                }
                else if (m_objSplitAndMergeOptions.SplitOption == SplitOption.SplitBySheet)
                {
                    m_objLogger.WriteLog("Calling split by sheet process.");
                    SplitBySheet();
                }
            }
            else if (m_objSplitAndMergeOptions.MergeOption != 0)//merge option
            {
                // Reached only when SplitOption is 0.
                if (m_objSplitAndMergeOptions.MergeOption == MergeOption.SingleWorkSheet)
                {
                    m_objLogger.WriteLog("Calling merge single worksheet process.");
                    MergeSingleWorkSheet();
                }
                else if (m_objSplitAndMergeOptions.MergeOption == MergeOption.IndividualWorkSheet)
                {
                    m_objLogger.WriteLog("Calling merge individual worksheet process.");
                    MergeIndividualWorksheet();
                }
            }
        }

        /// <summary>
        /// This function is used to split excel file by rows.
        /// </summary>
        private async void SplitByRow()
        {
            // The two counters live across the whole file loop and are passed by ref, so totals
            // build up. If the first file ends with 3 successes, the second file's worker starts
            // from 3.
            int iFailureCount = 0;
            int iSuccessCount = 0;
            // Captured by the lambda and overwritten by each worker call's out value. After the
            // await it holds the flag from the last file that was actually split.
            bool IsProcessComplete = false;
            try
            {
                // Task.Run moves the blocking file work off the caller's thread. Awaiting it
                // rethrows any exception from the lambda into the catch below.
                await Task.Run(() =>
                {
                    IsProcessComplete = false;
                    string strDestinationPath = string.Empty;
                    int iFilesCount = m_objSplitAndMergeOptions.Files.Count;
                    strDestinationPath = m_objSplitAndMergeOptions.DestinationPath ?? "";
                    int iRowIndex = 0;

                    for (int itrCount = 0; itrCount < iFilesCount; itrCount++)
                    {
                        // Cancellation does not break the loop. Each remaining file gets a Stopped
                        // progress report with zero records and the running totals, and the loop
                        // still reaches the last index to raise completion. With 4 files and
                        // cancellation set while index 1 runs, indices 2 and 3 report Stopped and
                        // index 3 raises completion.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            OnProgressUpdate(itrCount, "Stopped", 0, iSuccessCount, iFailureCount);
                            if (itrCount == iFilesCount - 1)
                            {
                                OnProcessCompleteUpdate(itrCount, true);
                            }
                        }
                        else
                        {
                            // The file's position in Files also serves as the row index sent with
                            // every event, so subscribers can match reports to input rows.
                            iRowIndex = itrCount;
                            // The path is read from Files on each pass, by the same index used for
                            // the events.
                            string strInputFilePath = m_objSplitAndMergeOptions.Files[itrCount].FilePath;
                            // The folder is named after the input file without its extension. With
                            // a null DestinationPath, the empty string makes Path.Combine return
                            // just that name, a path relative to the current directory.
                            string strOutputPath = Path.Combine(strDestinationPath, Path.GetFileNameWithoutExtension(strInputFilePath));
                            // The first clash gets suffix (1), so an existing Book folder leads to
                            // Book(1).
                            int iDuplicateCount = 1;

                            //rename folder name  if already exist
                            string strDuplicatePath = RenameFolderIfExists(strOutputPath, iDuplicateCount, strOutputPath);
                            m_objLogger.WriteLog($"Splitting file {strInputFilePath}");
                            m_objLogger.WriteLog($"Splitting file at {strDuplicatePath}");

                            // The folder path is reported before the folder is created and before
                            // splitting starts, so subscribers receive it even when the split
                            // later fails.
                            OnProgressAddDestinationPath(itrCount, strDuplicatePath);
                            //create floder here
                            Directory.CreateDirectory(strDuplicatePath);

                            // True splits every sheet; false limits the split to the StartSheet to
                            // EndSheet range.
                            if (m_objSplitAndMergeOptions.IsAllSheets)
                            {
                                m_objSplitByRow.ExcelRowwiseSplitAllSheet(strInputFilePath,
                                                                           strDuplicatePath,
                                                                           m_objSplitAndMergeOptions.SplitAfter,
                                                                           m_objSplitAndMergeOptions.OutputType,
                                                                           m_objSplitAndMergeOptions.IsKeepTheFirstRowsAsHeading,
                                                                           m_objSplitAndMergeOptions.NumberOfRowHeading,
                                                                           iRowIndex,
                                                                           ref iSuccessCount,
                                                                           ref iFailureCount,
                                                                           out IsProcessComplete);
                            }
                            else
                            {
                                m_objSplitByRow.ExcelRowwiseSplitSheet(strInputFilePath,
                                                                       strDuplicatePath,
                                                                       m_objSplitAndMergeOptions.SplitAfter,
                                                                       m_objSplitAndMergeOptions.OutputType,
                                                                       m_objSplitAndMergeOptions.IsKeepTheFirstRowsAsHeading,
                                                                       m_objSplitAndMergeOptions.NumberOfRowHeading,
                                                                       m_objSplitAndMergeOptions.StartSheet,
                                                                       m_objSplitAndMergeOptions.EndSheet,
                                                                       iRowIndex,
                                                                       ref iSuccessCount,
                                                                       ref iFailureCount,
                                                                       out IsProcessComplete);
                            }
                            // Completion is raised only at the last index. An empty Files list
                            // runs no iterations and raises no completion event.
                            if (itrCount == iFilesCount - 1)
                            {
                                OnProcessCompleteUpdate(itrCount, true);
                            }
                        }
                    }
                });

                // Reached only when the task finished without throwing; a failure skips this and
                // leaves the field as it was.
                m_IsProcessComplete = IsProcessComplete;
            }
            catch (Exception ex)
            {
                // The message joins the outer message with every nested inner message in order,
                // then adds the outer exception's stack trace.
                string strMessage = string.Empty;
                strMessage = ex.Message;
                // Despite its name, this keeps the outermost exception, because ex itself is
                // reassigned while walking the chain.
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
                // Completion is still raised so subscribers can leave the running state after a
                // failure. The index is always Files.Count - 1, whichever file failed.
                OnProcessCompleteUpdate(m_objSplitAndMergeOptions.Files.Count - 1, true);
            }
        }

        /// <summary>
        /// This function is used to split excel file by size.
        /// </summary>
        private async void SplitBySize()
        {
            // Same flow as SplitByRow: shared counters, a cancellation check per file, a fresh
            // folder per file and completion at the last index. Only the worker call differs.
            int iFailureCount = 0;
            int iSuccessCount = 0;
            bool IsProcessComplete = false;
            try
            {
                await Task.Run(() =>
                {
                    IsProcessComplete = false;
                    string strDestinationPath = string.Empty;
                    int iFilesCount = m_objSplitAndMergeOptions.Files.Count;
                    strDestinationPath = m_objSplitAndMergeOptions.DestinationPath ?? "";
                    int iRowIndex = 0;

                    for (int itrCount = 0; itrCount < iFilesCount; itrCount++)
                    {
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            OnProgressUpdate(itrCount, "Stopped", 0, iSuccessCount, iFailureCount);
                            if (itrCount == iFilesCount - 1)
                            {
                                OnProcessCompleteUpdate(itrCount, true);
                            }
                        }
                        else
                        {
                            iRowIndex = itrCount;
                            string strInputFilePath = m_objSplitAndMergeOptions.Files[itrCount].FilePath;
                            string strOutputPath = Path.Combine(strDestinationPath, Path.GetFileNameWithoutExtension(strInputFilePath));
                            int iDuplicateCount = 1;

                            //rename folder name  if already exist
                            string strDuplicatePath = RenameFolderIfExists(strOutputPath, iDuplicateCount, strOutputPath);
                            m_objLogger.WriteLog($"Splitting file {strInputFilePath}");
                            m_objLogger.WriteLog($"Splitting file at {strDuplicatePath}");

                            OnProgressAddDestinationPath(itrCount, strDuplicatePath);
                            //create floder here
                            Directory.CreateDirectory(strDuplicatePath);

                            // The whole file goes to the size worker with the SplitIntoSize value.
                            // No sheet range or IsAllSheets choice is applied here.
                            m_objSplitBySize.SplitBySize(strInputFilePath,
                                                             strDuplicatePath,
                                                             m_objSplitAndMergeOptions.SplitIntoSize,
                                                             m_objSplitAndMergeOptions.OutputType,
                                                             iRowIndex,
                                                             ref iSuccessCount,
                                                             ref iFailureCount,
                                                             out IsProcessComplete);
                            // As in SplitByRow, completion fires only for the last index, after
                            // that file's split returns.
                            if (itrCount == iFilesCount - 1)
                            {
                                OnProcessCompleteUpdate(itrCount, true);
                            }
                        }
                    }
                });
                // Holds only the out flag of the last file processed.
                m_IsProcessComplete = IsProcessComplete;
            }
            catch (Exception ex)
            {
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
                OnProcessCompleteUpdate(m_objSplitAndMergeOptions.Files.Count - 1, true);
            }
        }

        /// <summary>
        /// This function is used to split excel file by sheet.
        /// </summary>
        private async void SplitBySheet()
        {
            // Same per-file flow as SplitByRow, with the sheet worker called once per file.
            int iFailureCount = 0;
            int iSuccessCount = 0;
            bool IsProcessComplete = false;
            try
            {
                await Task.Run(() =>
                {
                    IsProcessComplete = false;
                    string strDestinationPath = string.Empty;
                    int iFilesCount = m_objSplitAndMergeOptions.Files.Count;
                    strDestinationPath = m_objSplitAndMergeOptions.DestinationPath ?? "";
                    int iRowIndex = 0;

                    for (int itrCount = 0; itrCount < iFilesCount; itrCount++)
                    {
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                            OnProgressUpdate(itrCount, "Stopped", 0, iSuccessCount, iFailureCount);
                            if (itrCount == iFilesCount - 1)
                            {
                                OnProcessCompleteUpdate(itrCount, true);
                            }
                        }
                        else
                        {
                            iRowIndex = itrCount;
                            string strInputFilePath = m_objSplitAndMergeOptions.Files[itrCount].FilePath;
                            string strOutputPath = Path.Combine(strDestinationPath, Path.GetFileNameWithoutExtension(strInputFilePath));
                            int iDuplicateCount = 1;

                            //rename folder name  if already exist
                            string strDuplicatePath = RenameFolderIfExists(strOutputPath, iDuplicateCount, strOutputPath);
                            m_objLogger.WriteLog($"Splitting file {strInputFilePath}");
                            m_objLogger.WriteLog($"Splitting file at {strDuplicatePath}");

                            OnProgressAddDestinationPath(itrCount, strDuplicatePath);
                            //create floder here
                            Directory.CreateDirectory(strDuplicatePath);

                            // True hands every sheet to SplitByAllSheet; false passes the
                            // StartSheet and EndSheet range to SplitBySheetIndex.
                            if (m_objSplitAndMergeOptions.IsAllSheets)
                            {
                                m_objSplitBySheet.SplitByAllSheet(strInputFilePath,
                                                                      strDuplicatePath,
                                                                      m_objSplitAndMergeOptions.OutputType,
                                                                      iRowIndex,
                                                                      ref iSuccessCount,
                                                                      ref iFailureCount,
                                                                      out IsProcessComplete);
                            }
                            else
                            {
                                m_objSplitBySheet.SplitBySheetIndex(strInputFilePath,
                                                                       strDuplicatePath,
                                                                       m_objSplitAndMergeOptions.OutputType,
                                                                       m_objSplitAndMergeOptions.StartSheet,
                                                                       m_objSplitAndMergeOptions.EndSheet,
                                                                       iRowIndex,
                                                                       ref iSuccessCount,
                                                                       ref iFailureCount,
                                                                       out IsProcessComplete);
                            }
                            // Completion again fires only after the last file's sheet split
                            // returns.
                            if (itrCount == iFilesCount - 1)
                            {
                                OnProcessCompleteUpdate(itrCount, true);
                            }
                        }
                    }
                });
                m_IsProcessComplete = IsProcessComplete;
            }
            catch (Exception ex)
            {
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
                OnProcessCompleteUpdate(m_objSplitAndMergeOptions.Files.Count - 1, true);
            }
        }

        /// <summary>
        /// This function is used to merge in selected folder.
        /// </summary>
        private async void MergeIndividualWorksheet()
        {
            // Unlike the split jobs, this gathers every input path into one array and makes a
            // single worker call. Output paths and completion reach subscribers only through the
            // callbacks given to that worker.
            int iFailureCount = 0;
            int iSuccessCount = 0;
            bool IsProcessComplete = false;
            try
            {
                await Task.Run(() =>
                {
                    IsProcessComplete = false;
                    string strDestinationPath = string.Empty;
                    int iFilesCount = m_objSplitAndMergeOptions.Files.Count;
                    strDestinationPath = m_objSplitAndMergeOptions.DestinationPath ?? "";
                    // One slot per Files entry, filled in the same order.
                    string[] strArrInputFile = new string[iFilesCount];

                    for (int itrCount = 0; itrCount < iFilesCount; itrCount++)
                    {
                        // Cancellation is only logged here. Every path is still collected and the
                        // worker is still called; the worker holds the same token source.
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                        }
                        strArrInputFile[itrCount] = m_objSplitAndMergeOptions.Files[itrCount].FilePath;
                    }
                    // iFailureCount is passed by value, so failures counted inside the worker
                    // never come back to this method, while iSuccessCount comes back by ref.
                    m_objMergeIndividualWorksheet.MergeIndividualWorksheet(strArrInputFile,
                                                                              strDestinationPath,
                                                                              ref iSuccessCount,
                                                                              iFailureCount,
                                                                              out IsProcessComplete);
                });
                // Set only after the single merge call returns without throwing.
                m_IsProcessComplete = IsProcessComplete;
            }
            catch (Exception ex)
            {
                // No completion event is raised from this catch, unlike the split jobs.
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
            }
        }

        /// <summary>
        /// This function is used to merge in selected folder.
        /// </summary>
        private async void MergeSingleWorkSheet()
        {
            // Same flow as MergeIndividualWorksheet, but the paths go to the single-worksheet
            // merge worker, and the final flag is logged afterwards.
            int iFailureCount = 0;
            int iSuccessCount = 0;
            bool IsProcessComplete = false;
            try
            {
                await Task.Run(() =>
                {
                    IsProcessComplete = false;
                    string strDestinationPath = string.Empty;
                    int iFilesCount = m_objSplitAndMergeOptions.Files.Count;
                    strDestinationPath = m_objSplitAndMergeOptions.DestinationPath ?? "";
                    string[] strArrInputFile = new string[iFilesCount];

                    for (int itrCount = 0; itrCount < iFilesCount; itrCount++)
                    {
                        if (CancellationTokenSource.IsCancellationRequested)
                        {
                            m_objLogger.WriteLog("Cancelling process.");
                        }
                        strArrInputFile[itrCount] = m_objSplitAndMergeOptions.Files[itrCount].FilePath;
                    }
                    // One call covers all files; there is no per-file loop around the worker.
                    m_objMergeSingleWrokSheet.MergeSingleWorkSheet(strArrInputFile,
                                                                       strDestinationPath,
                                                                       ref iSuccessCount,
                                                                       iFailureCount,
                                                                       out IsProcessComplete);
                });
                m_IsProcessComplete = IsProcessComplete;
                m_objLogger.WriteLog($"Process status: {m_IsProcessComplete}");
            }
            catch (Exception ex)
            {
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
            }
        }

        /// <summary>
        /// This function is used to update the progress.
        /// </summary>
        private void OnProgressUpdate(int iRowIndex, string strStatus, int iRecordCount, int iSuccessCount, int iFailureCount)
        {
            // This relay is used by every worker and by the split loops. Calls from the split
            // loops arrive on the Task.Run thread, so subscribers run off the caller's thread.
            try
            {
                // The null check skips the call when nobody has subscribed.
                if (OnProgressUpdated != null)
                {
                    OnProgressUpdated(iRowIndex, strStatus, iRecordCount, iSuccessCount, iFailureCount);
                }
            }
            catch (Exception ex)
            {
                // A subscriber's exception is logged and swallowed, so the calling loop or worker
                // goes on with its next step.
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
            }
        }

        /// <summary>
        /// This function is used to add the split row index in list.
        /// </summary>
        private void OnProgressAddDestinationPath(int iRowIndex, string strDestinationPath)
        {
            // Same relay pattern for output paths: skipped without subscribers, with handler
            // exceptions logged and swallowed.
            try
            {
                if (OnProgressAddOutputPath != null)
                {
                    OnProgressAddOutputPath(iRowIndex, strDestinationPath);
                }
            }
            catch (Exception ex)
            {
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
            }
        }

        /// <summary>
        /// This function is used to process when complete.
        /// </summary>
        private void OnProcessCompleteUpdate(int iRowIndex, bool IsProcessComplete)
        {
            // Same relay pattern for completion. Split jobs call it at the last file index or from
            // their catch blocks; merge jobs reach it only through their workers.
            try
            {
                if (OnProcessCompleted != null)
                {
                    OnProcessCompleted(iRowIndex, IsProcessComplete);
                }
            }
            catch (Exception ex)
            {
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
            }
        }

        /// <summary>
        /// This function used to rename the folder if already exist.
        /// </summary>
        private string RenameFolderIfExists(string strPath, int itr, string strOldPath)
        {
            // Recursively finds the first folder name not yet on disk: the base path itself, or
            // else the base with (itr), then (itr+1), and so on. Suffixes are built from
            // strOldPath, not from the previous candidate, so they do not pile up. If Book and
            // Book(1) exist, the result is Book(2). Recursion depth grows with the number of
            // existing folders.
            string strNewPath = strPath;
            try
            {
                // If this check throws, the catch logs it and the candidate at that depth is
                // returned unchecked.
                if (Directory.Exists(strNewPath))
                {
                    strNewPath = $"{strOldPath}({itr})";
                    itr++;
                    // The raised counter is passed on so the next attempt tries the next suffix;
                    // the deepest result is returned up the chain.
                    strNewPath = RenameFolderIfExists(strNewPath, itr, strOldPath);
                }
            }
            catch (Exception ex)
            {
                string strMessage = string.Empty;
                strMessage = ex.Message;
                Exception innerException = ex;
                while (ex.InnerException != null)
                {
                    strMessage += " " + ex.InnerException.Message;
                    ex = ex.InnerException;
                }
                strMessage = strMessage + " Stack Trace: " + innerException.StackTrace;
                m_objLogger.WriteLog(strMessage);
            }
            // The returned path did not exist when checked; the callers create it right after.
            return strNewPath;
        }
        #endregion
    }
}
