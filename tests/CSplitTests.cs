/*
 * Runs the splits by row, by size and by sheet over workbooks and a .csv made by CTestBase, and
 * checks the files written into a folder named after each input, their first columns, and the
 * progress, output-path and completion events. A second group checks the rules around these jobs:
 * a reversed sheet range, an unreadable input followed by a good one, a cancel before start, a
 * destination that is a file, and an output folder that already exists. Throughout, only rows 0 to
 * 24 of a sheet are expected in the outputs.
 */
using System.IO;
using System.Linq;
using ExcelSplitAndMergePackage.Data;
using Xunit;

namespace ExcelSplitAndMergePackage.Tests
{
    /// <summary>
    /// This class is used to test the splits (jobs 1 to 5) and the rules they rest on, in the unactivated (trial) mode.
    /// </summary>
    public class CSplitTests : CTestBase
    {
        #region Jobs
        [Fact]
        public void SplitByRowAllSheetsRepeatsTheHeadingAndSplitsOnlyTheTrialRowsOfTheFirstSheet()
        {
            // Data has 31 rows but only rows 0-24 are split: heading row 0 plus 24 data rows in
            // parts of 10 gives rows 1-10, 11-20 and 21-24, each part opening with the heading.
            // The Other sheet gives no file even though all sheets are chosen.
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("book.xlsx", ("Data", 31), ("Other", 5)));
            objOptions.SplitOption = SplitOption.SplitByRow;
            objOptions.SplitAfter = 10;
            objOptions.IsKeepTheFirstRowsAsHeading = true;
            objOptions.NumberOfRowHeading = 1;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            // One output-path event is expected, for the input's folder rather than for each part.
            Assert.Equal(new[] { Path.Combine(objOptions.DestinationPath, "book") }, m_objOutputPaths);
            Assert.Equal(new[] { "book_Data_Part1.xlsx", "book_Data_Part2.xlsx", "book_Data_Part3.xlsx" }, FileNames(strOutput));
            Assert.Equal(HeadingAndRows("Data", 1, 10), ReadFirstColumn(Path.Combine(strOutput, "book_Data_Part1.xlsx")));
            Assert.Equal(HeadingAndRows("Data", 11, 20), ReadFirstColumn(Path.Combine(strOutput, "book_Data_Part2.xlsx")));
            Assert.Equal(HeadingAndRows("Data", 21, 24), ReadFirstColumn(Path.Combine(strOutput, "book_Data_Part3.xlsx")));
            Assert.Equal("Success", LastProgress(0).Status);
            Assert.Equal(1, m_iCompletionCount);
        }

        [Fact]
        public void SplitByRowSheetRangeSplitsTheFirstSheetOfTheRange()
        {
            // Second has rows 0-12, so after the heading its 12 data rows in parts of 5 give 1-5,
            // 6-10 and 11-12. Third, though inside the range, gives no file, and the csv parts are
            // named with a lowercase part.
            CSplitAndMergeOptions objOptions = Options("csv", MakeWorkbook("book.xlsx", ("First", 8), ("Second", 13), ("Third", 4)));
            objOptions.SplitOption = SplitOption.SplitByRow;
            objOptions.IsAllSheets = false;
            objOptions.StartSheet = 2;
            objOptions.EndSheet = 3;
            objOptions.SplitAfter = 5;
            objOptions.IsKeepTheFirstRowsAsHeading = true;
            objOptions.NumberOfRowHeading = 1;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            Assert.Equal(new[] { "book_Second_part1.csv", "book_Second_part2.csv", "book_Second_part3.csv" }, FileNames(strOutput));
            Assert.Equal(HeadingAndRows("Second", 1, 5), ReadFirstColumn(Path.Combine(strOutput, "book_Second_part1.csv")));
            Assert.Equal(HeadingAndRows("Second", 11, 12), ReadFirstColumn(Path.Combine(strOutput, "book_Second_part3.csv")));
            Assert.Equal("Success", LastProgress(0).Status);
        }

        [Fact]
        public void SplitBySizeStartsANewCsvPartWhenThePartPassesTheSize()
        {
            // Thirty lines, data0,0 to data29,29; the parts come out as .csv although the output
            // type is xlsx.
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeCsv("data.csv", Enumerable.Range(0, 30).Select(iRow => "data" + iRow + "," + iRow).ToArray()));
            objOptions.SplitOption = SplitOption.SplitBySize;
            objOptions.SplitIntoSize = 1000;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "data");
            Assert.Equal(new[] { "data_Split_part1.csv", "data_Split_part2.csv" }, FileNames(strOutput));
            // The first part is expected to hold data0 alone and the second data1 to data24, the
            // rest of the 25 rows read.
            Assert.Equal(Rows("data", 0), ReadFirstColumn(Path.Combine(strOutput, "data_Split_part1.csv")));
            Assert.Equal(Rows("data", Enumerable.Range(1, 24).ToArray()), ReadFirstColumn(Path.Combine(strOutput, "data_Split_part2.csv")));
            Assert.Equal("Success", LastProgress(0).Status);
        }

        [Fact]
        public void SplitBySheetAllSheetsWritesEverySheetWithItsTrialRows()
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("book.xlsx", ("First", 30), ("Second", 3)));
            objOptions.SplitOption = SplitOption.SplitBySheet;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            Assert.Equal(new[] { "book_First.xlsx", "book_Second.xlsx" }, FileNames(strOutput));
            // First is cut from 30 rows to rows 0-24, while the 3 rows of Second pass whole.
            Assert.Equal(Rows("First", Enumerable.Range(0, 25).ToArray()), ReadFirstColumn(Path.Combine(strOutput, "book_First.xlsx")));
            Assert.Equal(Rows("Second", 0, 1, 2), ReadFirstColumn(Path.Combine(strOutput, "book_Second.xlsx")));
            Assert.Equal("Success", LastProgress(0).Status);
        }

        [Fact]
        public void SplitBySheetRangeWritesOnlyTheSheetsOfTheRange()
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("book.xlsx", ("A", 2), ("B", 3), ("C", 4)));
            objOptions.SplitOption = SplitOption.SplitBySheet;
            objOptions.IsAllSheets = false;
            objOptions.StartSheet = 2;
            // The end sheet 5 lies beyond the 3 sheets; the range is expected to stop at the last
            // sheet, which gives B and C.
            objOptions.EndSheet = 5;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            Assert.Equal(new[] { "book_B.xlsx", "book_C.xlsx" }, FileNames(strOutput));
            Assert.Equal(Rows("C", 0, 1, 2, 3), ReadFirstColumn(Path.Combine(strOutput, "book_C.xlsx")));
            Assert.Equal("Success", LastProgress(0).Status);
        }
        #endregion

        #region Rules
        [Theory]
        [InlineData(SplitOption.SplitByRow)]
        [InlineData(SplitOption.SplitBySheet)]
        public void SheetRangeWithTheStartAboveTheEndIsReportedFailed(SplitOption enSplitOption)
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("book.xlsx", ("A", 2), ("B", 2)));
            objOptions.SplitOption = enSplitOption;
            objOptions.IsAllSheets = false;
            objOptions.StartSheet = 2;
            // A start of 2 above an end of 1 fails the file for both split kinds.
            objOptions.EndSheet = 1;
            objOptions.SplitAfter = 1;

            Run(objOptions);

            Assert.Equal("Failed", LastProgress(0).Status);
            Assert.Equal(1, LastProgress(0).FailureCount);
            // Directory.GetFiles throws on a missing folder, so this also requires the book folder
            // to be made before the range fails, and to stay empty.
            Assert.Empty(Directory.GetFiles(Path.Combine(objOptions.DestinationPath, "book")));
        }

        [Fact]
        public void UnreadableInputIsReportedFailedAndTheNextFileStillSucceeds()
        {
            string strBroken = Path.Combine(m_strFolder, "broken.xlsx");
            // Plain text under an .xlsx name, so reading it as a workbook fails.
            File.WriteAllText(strBroken, "this is not a workbook");
            CSplitAndMergeOptions objOptions = Options("csv", strBroken, MakeWorkbook("book.xlsx", ("A", 2)));
            objOptions.SplitOption = SplitOption.SplitBySheet;

            Run(objOptions);

            Assert.Equal("Failed", LastProgress(0).Status);
            Assert.Equal(1, LastProgress(0).FailureCount);
            CProgress objLast = LastProgress(1);
            Assert.Equal("Success", objLast.Status);
            // Counts are running totals over the files, so the second file's event carries the
            // first file's failure too.
            Assert.Equal(1, objLast.SuccessCount);
            Assert.Equal(1, objLast.FailureCount);
            Assert.True(File.Exists(Path.Combine(objOptions.DestinationPath, "book", "book_A.csv")));
        }

        [Fact]
        public void CancelBeforeStartReportsEveryFileStoppedAndStillCompletes()
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("one.xlsx", ("A", 2)), MakeWorkbook("two.xlsx", ("A", 2)));
            objOptions.SplitOption = SplitOption.SplitByRow;
            objOptions.SplitAfter = 1;

            // The token is cancelled before StartWork: each file is expected to be reported
            // Stopped, completion is still raised once, and nothing is made in the destination.
            Run(objOptions, true);

            Assert.Equal("Stopped", LastProgress(0).Status);
            Assert.Equal("Stopped", LastProgress(1).Status);
            Assert.Equal(1, m_iCompletionCount);
            Assert.Empty(Directory.GetFileSystemEntries(objOptions.DestinationPath));
        }

        [Fact]
        public void OutputFolderThatCannotBeMadeStillCompletes()
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("book.xlsx", ("A", 2)));
            objOptions.SplitOption = SplitOption.SplitBySheet;
            // The destination is an existing file, so no output folder can be made under it; only
            // the single completion event is checked, which Run also needs before its wait runs
            // out.
            objOptions.DestinationPath = MakeCsv("destination.csv", "not a folder");

            Run(objOptions);

            Assert.Equal(1, m_iCompletionCount);
        }

        [Fact]
        public void ExistingOutputFolderGetsANumberAppended()
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbook("book.xlsx", ("A", 2)));
            objOptions.SplitOption = SplitOption.SplitBySheet;
            // A book folder already in place makes the job write to book(1) instead, and the
            // output-path event reports that folder.
            Directory.CreateDirectory(Path.Combine(objOptions.DestinationPath, "book"));

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book(1)");
            Assert.Equal(new[] { strOutput }, m_objOutputPaths);
            Assert.Equal(new[] { "book_A.xlsx" }, FileNames(strOutput));
        }
        #endregion
    }
}
