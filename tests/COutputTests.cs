/*
 * Checks that split jobs write .xls, .ods and .xml outputs whose first columns hold the expected
 * rows. It also checks that a picture anchored in a source sheet moves with its row: into the
 * right split-by-row part at its shifted row, into the sizing of split-by-size parts, and into the
 * workbook of a merge. Inputs with a picture are built by MakeWorkbookWithPicture on top of
 * CTestBase's NewWorkbook, and .xls outputs are inspected through PictureRows.
 */
using System;
using System.IO;
using System.Linq;
using ExcelSplitAndMergePackage.Data;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ExcelSplitAndMergePackage.Tests
{
    /// <summary>
    /// This class is used to test the output types (job 8) and that pictures travel (job 9).
    /// </summary>
    public class COutputTests : CTestBase
    {
        /// <summary>
        /// Image bytes added to inputs as a PNG picture and compared byte for byte with the picture
        /// found in a merged output.
        /// </summary>
        private static readonly byte[] objPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        [Theory]
        [InlineData("xls")]
        [InlineData("ods")]
        [InlineData("xml")]
        public void SplitBySheetWritesEachOutputTypeWithTheSheetsRows(string strOutputType)
        {
            CSplitAndMergeOptions objOptions = Options(strOutputType, MakeWorkbook("book.xlsx", ("A", 3), ("B", 2)));
            objOptions.SplitOption = SplitOption.SplitBySheet;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            // SplitBySheet names each file <input>_<sheet> with the chosen extension, inside a
            // folder named after the input.
            Assert.Equal(new[] { "book_A." + strOutputType, "book_B." + strOutputType }, FileNames(strOutput));
            Assert.Equal(Rows("A", 0, 1, 2), ReadFirstColumn(Path.Combine(strOutput, "book_A." + strOutputType)));
            Assert.Equal(Rows("B", 0, 1), ReadFirstColumn(Path.Combine(strOutput, "book_B." + strOutputType)));
        }

        [Theory]
        [InlineData(true, "Part")]
        [InlineData(false, "part")]
        public void PictureOfADataRowLandsInTheSplitPartThatHoldsItsRowAtTheRowOfItsData(bool isAllSheets, string strPart)
        {
            // 31 rows with a picture at row 12 (0-based), heading row 0 and parts of 10: only rows
            // 0 to 24 are read, so part 1 holds rows 1-10, part 2 rows 11-20 and part 3 rows
            // 21-24. Row 12 is the second data row of part 2, after the repeated heading, so it
            // lands at output row 2 and the other parts have no picture.
            CSplitAndMergeOptions objOptions = Options("xls", MakeWorkbookWithPicture("book.xlsx", 12));
            objOptions.SplitOption = SplitOption.SplitByRow;
            objOptions.IsAllSheets = isAllSheets;
            objOptions.StartSheet = 1;
            objOptions.EndSheet = 1;
            objOptions.SplitAfter = 10;
            objOptions.IsKeepTheFirstRowsAsHeading = true;
            objOptions.NumberOfRowHeading = 1;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            // Part files are named with Part when all sheets are chosen and with part for a sheet
            // range, as the inline data gives.
            Assert.Equal(new[] { "", "2", "" }, new[] { 1, 2, 3 }.Select(iPart => PictureRows(Path.Combine(strOutput, $"book_Data_{strPart}{iPart}.xls"))));
        }

        [Fact]
        public void PictureOfADataRowCountsInTheSizeOfItsSplitBySizePart()
        {
            CSplitAndMergeOptions objOptions = Options("xlsx", MakeWorkbookWithPicture("book.xlsx", 12));
            objOptions.SplitOption = SplitOption.SplitBySize;
            objOptions.SplitIntoSize = 1;

            Run(objOptions);

            string strOutput = Path.Combine(objOptions.DestinationPath, "book");
            // The output type is xlsx but the parts are expected as .csv, and part 3 starting at
            // row 13 means the part that takes the picture's row 12 ends on that row.
            Assert.Equal(new[] { "book_Split_part1.csv", "book_Split_part2.csv", "book_Split_part3.csv" }, FileNames(strOutput));
            Assert.Equal(Rows("Data", Enumerable.Range(13, 12).ToArray()), ReadFirstColumn(Path.Combine(strOutput, "book_Split_part3.csv")));
        }

        [Fact]
        public void PictureTravelsIntoTheWorkbookOfAMergeIntoIndividualWorkSheets()
        {
            CSplitAndMergeOptions objOptions = Options(null, MakeWorkbook("first.xlsx", ("First", 2)), MakeWorkbookWithPicture("second.xls", 3));
            objOptions.MergeOption = MergeOption.IndividualWorkSheet;

            Run(objOptions);

            IPictureData objPicture = ReadWorkbook(Directory.GetFiles(objOptions.DestinationPath).Single()).GetAllPictures().Cast<IPictureData>().Single();
            Assert.Equal(objPng, objPicture.Data);
        }

        /// <summary>
        /// This function is used to make an input of one sheet "Data" of 31 rows with a picture at the given row.
        /// </summary>
        private string MakeWorkbookWithPicture(string strFileName, int iPictureRow)
        {
            IWorkbook objWorkbook = NewWorkbook(strFileName, ("Data", 31));
            IClientAnchor objAnchor = objWorkbook.GetCreationHelper().CreateClientAnchor();
            // The anchor covers one row, from the picture row to the next, and columns 2 to 3, so
            // the picture sits over the third cell of that row.
            objAnchor.Row1 = iPictureRow;
            objAnchor.Col1 = 2;
            objAnchor.Row2 = iPictureRow + 1;
            objAnchor.Col2 = 3;
            objWorkbook.GetSheetAt(0).CreateDrawingPatriarch().CreatePicture(objAnchor, objWorkbook.AddPicture(objPng, PictureType.PNG));
            return SaveInput(objWorkbook, strFileName);
        }

        /// <summary>
        /// This function is used to list the rows of the pictures of the first sheet of an .xls output.
        /// </summary>
        private static string PictureRows(string strPath)
        {
            HSSFPatriarch objPatriarch = (HSSFPatriarch)ReadWorkbook(strPath).GetSheetAt(0).DrawingPatriarch;
            // Only .xls outputs can be read here, as the patriarch is cast to HSSFPatriarch; a
            // sheet with no drawing gives an empty string, otherwise the 0-based anchor rows
            // joined by commas.
            return objPatriarch == null ? "" : string.Join(",", objPatriarch.Children.OfType<IPicture>().Select(objPicture => objPicture.ClientAnchor.Row1));
        }
    }
}
