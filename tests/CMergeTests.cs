/*
 * Runs merge jobs over mixed .csv, .xlsx and .xls inputs made by CTestBase, and checks the one
 * merged file each job writes straight into the destination folder: its name, its rows or sheet
 * names, and the progress and completion events. A last test checks the tool identity that
 * CProjectAttribute reports. Both merge tests expect each source sheet to give at most its first
 * 25 rows, rows 0 to 24.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelSplitAndMergePackage.Data;
using NPOI.SS.UserModel;
using Xunit;

namespace ExcelSplitAndMergePackage.Tests
{
    /// <summary>
    /// This class is used to test the merges (jobs 6 and 7) and the tool identity (job 12), in the unactivated (trial) mode.
    /// </summary>
    public class CMergeTests : CTestBase
    {
        [Fact]
        public void MergeSingleWorkSheetPutsTheRowsOfEverySheetOfEveryFileOneBelowTheOther()
        {
            // Inputs are a two-line .csv and a workbook of sheets B1 (2 rows) and B2 (30 rows), so
            // the expected column is a0, a1, B10, B11, then B20 to B224, with B2 cut to 25 rows.
            CSplitAndMergeOptions objOptions = Options(null, MakeCsv("a.csv", "a0,x", "a1,y"), MakeWorkbook("b.xlsx", ("B1", 2), ("B2", 30)));
            objOptions.MergeOption = MergeOption.SingleWorkSheet;

            Run(objOptions);

            string strOutput = Directory.GetFiles(objOptions.DestinationPath).Single();
            // The merged file takes the tool name with underscores for spaces, then a group of
            // eight digits and a group of six, and is a .csv although no output type is set.
            Assert.Matches(new Regex(@"^Obveza_CSV_Splitter_\d{8}_\d{6}\.csv$"), Path.GetFileName(strOutput));
            Assert.Equal(Rows("a", 0, 1).Concat(Rows("B1", 0, 1)).Concat(Rows("B2", Enumerable.Range(0, 25).ToArray())), ReadFirstColumn(strOutput));
            Assert.Equal("Success", LastProgress(1).Status);
            // Counts run across files, so the event for the second input reports both successes.
            Assert.Equal(2, LastProgress(1).SuccessCount);
            Assert.Equal(1, m_iCompletionCount);
        }

        [Fact]
        public void MergeIndividualWorkSheetGivesEverySourceSheetItsOwnSheetAndRenamesAClash()
        {
            CSplitAndMergeOptions objOptions = Options(null, MakeWorkbook("first.xlsx", ("Sheet1", 2)), MakeWorkbook("second.xls", ("Sheet1", 30), ("Extra", 1)));
            objOptions.MergeOption = MergeOption.IndividualWorkSheet;

            Run(objOptions);

            string strOutput = Directory.GetFiles(objOptions.DestinationPath).Single();
            Assert.Matches(new Regex(@"^Obveza_CSV_Splitter_\d{8}_\d{6}\.xlsx$"), Path.GetFileName(strOutput));
            IWorkbook objWorkbook = ReadWorkbook(strOutput);
            // Both inputs hold a Sheet1, so the second one is renamed from its file name, its
            // sheet name and _1, while Extra keeps its name.
            Assert.Equal(new[] { "Sheet1", "second_Sheet1_1", "Extra" }, Enumerable.Range(0, objWorkbook.NumberOfSheets).Select(objWorkbook.GetSheetName));
            Assert.Equal(Rows("Sheet1", Enumerable.Range(0, 25).ToArray()), ReadFirstColumn(strOutput, 1));
            Assert.Equal("Success", LastProgress(1).Status);
            Assert.Equal(1, m_iCompletionCount);
        }

        [Fact]
        public void ToolIdentityIsTheObvezaCsvSplitter()
        {
            Assert.Equal(ENTool.OBVEZA_CSV_SPLITTER, CProjectAttribute.GetTool());
            Assert.Equal(ENExcelAndCSV.CSV, CProjectAttribute.GetToolType());
            Assert.Equal(ENCompanyIcon.OBVEZA, CProjectAttribute.GetCompanyIconType());
            Assert.Equal("Obveza CSV Splitter", CProjectAttribute.GetToolName());
        }
    }
}
