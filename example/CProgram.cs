/*
 * Runs the split and merge library from the command line. ParseArguments turns the arguments into
 * options, and Main then creates the destination folder. Main wires a file logger and console
 * printers to a CSplitExcel, starts it, and blocks until its completion event fires. Ctrl+C
 * cancels the shared token source instead of ending the process. CFileLogger appends timestamped
 * lines under a lock, so concurrent calls write one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AssemblyLogs;
using ExcelSplitAndMergePackage.Data;

namespace ExcelSplitAndMergePackage.Example
{
    /// <summary>
    /// This class is used to write the library's log into a file of the destination folder.
    /// </summary>
    internal class CFileLogger : ILogger
    {
        private readonly string m_strLogPath;
        private readonly object m_objLock = new object();

        public CFileLogger(string strLogPath)
        {
            m_strLogPath = strLogPath;
        }

        public void WriteLog(string strMessage)
        {
            lock (m_objLock)
            {
                // Each line gets a local-time prefix. AppendAllText creates the log file if it
                // does not exist yet.
                File.AppendAllText(m_strLogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {strMessage}{Environment.NewLine}");
            }
        }
    }

    /// <summary>
    /// This class is used to do the caller's part: fill the options from the command line, start the work and print its events.
    /// </summary>
    internal class CProgram
    {
        private const string strUsage =
            "usage: ExcelSplitAndMergePackage.Example.exe <SplitByRow|SplitBySize|SplitBySheet|SingleWorkSheet|IndividualWorkSheet> <destination> <input>...\n" +
            "       [--split-after ROWS] [--heading ROWS] [--start-sheet N --end-sheet N] [--size BYTES] [--output-type xlsx|xls|csv|ods|xml]";

        private static int Main(string[] strArgs)
        {
            Console.WriteLine(CProjectAttribute.GetToolName());
            CSplitAndMergeOptions objOptions = ParseArguments(strArgs);
            if (objOptions == null)
            {
                Console.Error.WriteLine(strUsage);
                return 1;
            }
            // The log file is created inside this folder, so the folder must exist first. The call
            // does nothing if the folder is already there.
            Directory.CreateDirectory(objOptions.DestinationPath);

            CancellationTokenSource objCancellationTokenSource = new CancellationTokenSource();
            Console.CancelKeyPress += (objSender, objEventArgs) =>
            {
                // Setting Cancel keeps the process running, so the library can see the cancelled
                // token and still raise its completion event.
                objEventArgs.Cancel = true;
                objCancellationTokenSource.Cancel();
            };
            using (ManualResetEventSlim objCompleted = new ManualResetEventSlim())
            {
                CSplitExcel objSplitExcel = new CSplitExcel(new CFileLogger(Path.Combine(objOptions.DestinationPath, "ExcelSplitAndMergePackage.log")),
                                                            objOptions, false, objCancellationTokenSource);
                objSplitExcel.OnProgressUpdated += (iRowIndex, strStatus, iRecordCount, iSuccessCount, iFailureCount) =>
                    Console.WriteLine($"file {iRowIndex}: {strStatus}, records {iRecordCount}, success {iSuccessCount}, failure {iFailureCount}");
                objSplitExcel.OnProgressAddOutputPath += (iRowIndex, strPath) => Console.WriteLine($"file {iRowIndex}: output {strPath}");
                objSplitExcel.OnProcessCompleted += (iRowIndex, isProcessComplete) => objCompleted.Set();
                objSplitExcel.StartWork();
                // Wait has no timeout, so Main goes on only after OnProcessCompleted has called
                // Set.
                objCompleted.Wait();
            }
            Console.WriteLine("Completed.");
            // Exit code 0 is returned whether or not the work was cancelled.
            return 0;
        }

        /// <summary>
        /// This function is used to fill the options from the command line, null when it is not understood.
        /// </summary>
        private static CSplitAndMergeOptions ParseArguments(string[] strArgs)
        {
            if (strArgs.Length < 3)
            {
                return null;
            }
            // strArgs[1] is the destination. By default every sheet is used and the output is
            // xlsx.
            CSplitAndMergeOptions objOptions = new CSplitAndMergeOptions { DestinationPath = strArgs[1], IsAllSheets = true, OutputType = "xlsx" };
            // The first argument is matched case-sensitively, first against SplitOption names and
            // then against MergeOption names. For example, "splitbyrow" matches neither, so the
            // result is null.
            if (Enum.GetNames(typeof(SplitOption)).Contains(strArgs[0]))
            {
                objOptions.SplitOption = (SplitOption)Enum.Parse(typeof(SplitOption), strArgs[0]);
            }
            else if (Enum.GetNames(typeof(MergeOption)).Contains(strArgs[0]))
            {
                objOptions.MergeOption = (MergeOption)Enum.Parse(typeof(MergeOption), strArgs[0]);
            }
            else
            {
                return null;
            }
            int iArg = 2;
            // Advances past the input paths to the first argument starting with "--". For example,
            // "SplitByRow out a.xlsx b.xlsx --size 100" stops at iArg 4, giving the input files
            // a.xlsx and b.xlsx.
            for (; iArg < strArgs.Length && !strArgs[iArg].StartsWith("--"); iArg++)
            {
            }
            objOptions.Files = strArgs.Skip(2).Take(iArg - 2).Select(strFile => new CFileCollection { FilePath = Path.GetFullPath(strFile), IsFileSelected = true }).ToList();
            // Flags are read as flag-value pairs. A trailing flag with no value ends the loop with
            // iArg still below the length.
            for (; iArg + 1 < strArgs.Length; iArg += 2)
            {
                string strValue = strArgs[iArg + 1];
                try
                {
                    switch (strArgs[iArg])
                    {
                        case "--split-after": objOptions.SplitAfter = int.Parse(strValue); break;
                        // --heading also turns on keeping heading rows. Either sheet bound turns
                        // off IsAllSheets.
                        case "--heading": objOptions.IsKeepTheFirstRowsAsHeading = true; objOptions.NumberOfRowHeading = int.Parse(strValue); break;
                        case "--start-sheet": objOptions.IsAllSheets = false; objOptions.StartSheet = int.Parse(strValue); break;
                        case "--end-sheet": objOptions.IsAllSheets = false; objOptions.EndSheet = int.Parse(strValue); break;
                        case "--size": objOptions.SplitIntoSize = long.Parse(strValue); break;
                        case "--output-type": objOptions.OutputType = strValue; break;
                        default: return null;
                    }
                }
                catch (Exception objException) when (objException is FormatException || objException is OverflowException)
                {
                    // Only number parse failures are turned into null. Any other exception
                    // propagates.
                    return null;
                }
            }
            // Returns null when no input file was given, as in "SplitByRow out --size 5", or when
            // a flag was left without its value.
            return objOptions.Files.Count == 0 || iArg < strArgs.Length ? null : objOptions;
        }
    }
}
