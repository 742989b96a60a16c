using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using AssemblyLogs;
using ExcelSplitAndMergePackage.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ExcelSplitAndMergePackage.Tests
{
    /// <summary>
    /// This class is used to drop the log of the library during the tests.
    /// </summary>
    internal class CTestLogger : ILogger
    {
        public void WriteLog(string strMessage)
        {
        }
    }

    /// <summary>
    /// This class is used to hold one progress event of a run.
    /// </summary>
    public class CProgress
    {
        public int RowIndex;
        public string Status;
        public int SuccessCount;
        public int FailureCount;
    }

    /// <summary>
    /// This class is used to give each test its own folder, inputs made in it, a run of CSplitExcel as its caller joins it, and readers of the outputs.
    /// </summary>
    public abstract class CTestBase : IDisposable
    {
        #region Members
        /// <summary>
        /// xUnit makes a new instance for each test, so the Guid gives every test its own folder
        /// and tests cannot see each other's files.
        /// </summary>
        protected readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "ExcelSplitAndMergeTests", Guid.NewGuid().ToString("N"));
        protected readonly List<CProgress> m_objProgress = new List<CProgress>();
        protected readonly List<string> m_objOutputPaths = new List<string>();
        protected int m_iCompletionCount;
        #endregion

        protected CTestBase()
        {
            Directory.CreateDirectory(m_strFolder);
        }

        public void Dispose()
        {
            // Deleting recursively removes inputs and outputs together; it throws if a file in the
            // folder is still open.
            Directory.Delete(m_strFolder, true);
        }

        #region Run
        /// <summary>
        /// This function is used to run the job of the options through CSplitExcel and wait for its completion.
        /// </summary>
        protected void Run(CSplitAndMergeOptions objOptions, bool isCancelledBeforeStart = false)
        {
            CancellationTokenSource objCancellationTokenSource = new CancellationTokenSource();
            // The source is cancelled before StartWork, so the run sees the cancellation from its
            // very start.
            if (isCancelledBeforeStart)
            {
                objCancellationTokenSource.Cancel();
            }
            using (ManualResetEventSlim objCompleted = new ManualResetEventSlim())
            {
                CSplitExcel objSplitExcel = new CSplitExcel(new CTestLogger(), objOptions, false, objCancellationTokenSource);
                objSplitExcel.OnProgressUpdated += (iRowIndex, strStatus, iRecordCount, iSuccessCount, iFailureCount) =>
                {
                    // Progress may be raised on another thread, and LastProgress reads the same
                    // list, so both take this lock.
                    lock (m_objProgress)
                    {
                        m_objProgress.Add(new CProgress { RowIndex = iRowIndex, Status = strStatus, SuccessCount = iSuccessCount, FailureCount = iFailureCount });
                    }
                };
                objSplitExcel.OnProgressAddOutputPath += (iRowIndex, strPath) => m_objOutputPaths.Add(strPath);
                objSplitExcel.OnProcessCompleted += (iRowIndex, isComplete) =>
                {
                    // The count lets a test check that completion was raised exactly once, not
                    // merely that the wait ended.
                    Interlocked.Increment(ref m_iCompletionCount);
                    objCompleted.Set();
                };
                objSplitExcel.StartWork();
                // A run that never completes fails here after two minutes instead of hanging the
                // test run.
                Assert.True(objCompleted.Wait(TimeSpan.FromMinutes(2)), "OnProcessCompleted was not raised");
            }
        }

        /// <summary>
        /// This function is used to get the last progress event of an input file.
        /// </summary>
        protected CProgress LastProgress(int iRowIndex)
        {
            lock (m_objProgress)
            {
                // Last throws if no event was raised for this input, which fails the test.
                return m_objProgress.Last(objProgress => objProgress.RowIndex == iRowIndex);
            }
        }

        /// <summary>
        /// This function is used to build the options of a job over the given input files.
        /// </summary>
        protected CSplitAndMergeOptions Options(string strOutputType, params string[] strFiles)
        {
            // Every job of a test writes to the same "out" folder; CreateDirectory does nothing if
            // it already exists.
            return new CSplitAndMergeOptions
            {
                Files = strFiles.Select(strFile => new CFileCollection { FilePath = strFile, IsFileSelected = true }).ToList(),
                DestinationPath = Directory.CreateDirectory(Path.Combine(m_strFolder, "out")).FullName,
                OutputType = strOutputType,
                IsAllSheets = true
            };
        }
        #endregion

        #region Inputs
        /// <summary>
        /// This function is used to make an .xlsx or .xls input; each row holds "&lt;sheet&gt;&lt;row&gt;" and the row number.
        /// </summary>
        protected string MakeWorkbook(string strFileName, params (string Name, int Rows)[] objSheets)
        {
            return SaveInput(NewWorkbook(strFileName, objSheets), strFileName);
        }

        /// <summary>
        /// This function is used to make the workbook of an input before it is saved.
        /// </summary>
        protected static IWorkbook NewWorkbook(string strFileName, params (string Name, int Rows)[] objSheets)
        {
            // The extension picks the format, so any name not ending in ".xls", including ".xlsx",
            // gives an XSSF workbook.
            IWorkbook objWorkbook = strFileName.EndsWith(".xls") ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            foreach ((string Name, int Rows) objSheet in objSheets)
            {
                ISheet objNpoiSheet = objWorkbook.CreateSheet(objSheet.Name);
                for (int iRow = 0; iRow < objSheet.Rows; iRow++)
                {
                    IRow objRow = objNpoiSheet.CreateRow(iRow);
                    // Row 0 acts as the heading. Sheet "A" with 3 rows gives "A0", "A1", "A2" here
                    // and 0, 1, 2 in the second column.
                    objRow.CreateCell(0).SetCellValue(objSheet.Name + iRow);
                    objRow.CreateCell(1).SetCellValue(iRow);
                }
            }
            return objWorkbook;
        }

        /// <summary>
        /// This function is used to save an input workbook made by the test.
        /// </summary>
        protected string SaveInput(IWorkbook objWorkbook, string strFileName)
        {
            string strPath = Path.Combine(m_strFolder, strFileName);
            using (FileStream objStream = File.Create(strPath))
            {
                objWorkbook.Write(objStream);
            }
            return strPath;
        }

        /// <summary>
        /// This function is used to make a .csv input of the given lines.
        /// </summary>
        protected string MakeCsv(string strFileName, params string[] strLines)
        {
            string strPath = Path.Combine(m_strFolder, strFileName);
            File.WriteAllLines(strPath, strLines);
            return strPath;
        }
        #endregion

        #region Outputs
        /// <summary>
        /// This function is used to read the first column of a sheet of an output (.csv, .xlsx, .xls, .ods or .xml).
        /// </summary>
        protected static List<string> ReadFirstColumn(string strPath, int iSheet = 0)
        {
            switch (Path.GetExtension(strPath))
            {
                case ".csv":
                    // Only the text before the first comma is kept, so any quotes in the field
                    // stay in the value.
                    return File.ReadAllLines(strPath).Select(strLine => strLine.Split(',')[0]).ToList();
                case ".xml":
                    XNamespace objSs = "urn:schemas-microsoft-com:office:spreadsheet";
                    // Every Row must hold a Cell element, or reading its value fails.
                    return XDocument.Load(strPath).Root.Elements(objSs + "Worksheet").ElementAt(iSheet).Descendants(objSs + "Row")
                        .Select(objRow => objRow.Element(objSs + "Cell").Value).ToList();
                case ".ods":
                    XNamespace objTable = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
                    using (ZipArchive objZip = ZipFile.OpenRead(strPath))
                    {
                        return XDocument.Load(objZip.GetEntry("content.xml").Open()).Descendants(objTable + "table").ElementAt(iSheet)
                            .Elements(objTable + "table-row").Select(objRow => objRow.Element(objTable + "table-cell").Value).ToList();
                    }
                default:
                    ISheet objSheet = ReadWorkbook(strPath).GetSheetAt(iSheet);
                    // Missing rows or cells give null, so the other values keep their row
                    // positions.
                    return Enumerable.Range(0, objSheet.LastRowNum + 1).Select(iRow => objSheet.GetRow(iRow)?.GetCell(0)?.ToString()).ToList();
            }
        }

        /// <summary>
        /// This function is used to read an .xlsx or .xls output with NPOI.
        /// </summary>
        protected static IWorkbook ReadWorkbook(string strPath)
        {
            using (FileStream objStream = File.OpenRead(strPath))
            {
                // The file is closed once the workbook is returned, so the workbook must not read
                // from the stream later.
                return WorkbookFactory.Create(objStream);
            }
        }

        /// <summary>
        /// This function is used to list the names of the files a folder holds, in order.
        /// </summary>
        protected static string[] FileNames(string strFolder)
        {
            // Sorting gives a stable order, since Directory.GetFiles does not promise one.
            return Directory.GetFiles(strFolder).Select(Path.GetFileName).OrderBy(strName => strName).ToArray();
        }

        /// <summary>
        /// This function is used to make the expected first column: "&lt;sheet&gt;&lt;row&gt;" for the given rows.
        /// </summary>
        protected static List<string> Rows(string strSheet, params int[] iRows)
        {
            return iRows.Select(iRow => strSheet + iRow).ToList();
        }

        /// <summary>
        /// This function is used to make the expected first column: the heading row, then the rows from one row to another.
        /// </summary>
        protected static List<string> HeadingAndRows(string strSheet, int iFirstRow, int iLastRow)
        {
            // For example, ("A", 3, 5) gives "A0", "A3", "A4", "A5". A last row one below the
            // first gives only the heading.
            return Rows(strSheet, new[] { 0 }.Concat(Enumerable.Range(iFirstRow, iLastRow - iFirstRow + 1)).ToArray());
        }
        #endregion
    }
}
