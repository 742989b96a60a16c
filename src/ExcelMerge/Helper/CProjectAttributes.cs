/*
 * Fixes which build variant the package runs as. GetTool returns one hard-coded ENTool value, and
 * the other methods derive from it, so changing that line switches the icon set and the output
 * format together. GetToolName supplies the prefix of merged output file names.
 */
using ExcelSplitAndMergePackage.Properties;

namespace ExcelSplitAndMergePackage
{
    public class CProjectAttribute
    {
        /// <summary>
        /// Maps the twelve listed tool values to three icon kinds, in groups of four. Unlisted
        /// values fall back to the first kind.
        /// </summary>
        public static ENCompanyIcon GetCompanyIconType()
        {
            switch (GetTool())
            {
                case ENTool.KERNEL_EXCEL_SPLITTER:
                case ENTool.KERNEL_EXCEL_MERGE:
                case ENTool.KERNEL_CSV_MERGE:
                case ENTool.KERNEL_CSV_SPLITTER:
                    return ENCompanyIcon.KERNEL;
                case ENTool.EXCEL_SPLITTER_TOOL:
                case ENTool.EXCEL_MERGE_TOOL:
                case ENTool.CSV_MERGE_TOOL:
                case ENTool.CSV_SPLITTER_TOOL:
                    return ENCompanyIcon.JALRATIA;
                case ENTool.OBVEZA_EXCEL_SPLITTER:
                case ENTool.OBVEZA_EXCEL_MERGE:
                case ENTool.OBVEZA_CSV_SPLITTER:
                case ENTool.OBVEZA_CSV_MERGE:
                    return ENCompanyIcon.OBVEZA;
                default:
                    return ENCompanyIcon.KERNEL;
            }
        }


        /// <summary>
        /// Splits the same values into Excel and CSV tools by name group. The single-sheet merge
        /// saves as CSV when this returns CSV, and unlisted values count as Excel.
        /// </summary>
        public static ENExcelAndCSV GetToolType()
        {
            switch (GetTool())
            {
                
                case ENTool.KERNEL_EXCEL_SPLITTER:
                case ENTool.KERNEL_EXCEL_MERGE:
                case ENTool.EXCEL_SPLITTER_TOOL:
                case ENTool.EXCEL_MERGE_TOOL:
                case ENTool.OBVEZA_EXCEL_SPLITTER:
                case ENTool.OBVEZA_EXCEL_MERGE:
                    return ENExcelAndCSV.EXCEL;
                case ENTool.KERNEL_CSV_SPLITTER:
                case ENTool.KERNEL_CSV_MERGE:
                case ENTool.CSV_SPLITTER_TOOL:
                case ENTool.CSV_MERGE_TOOL:
                case ENTool.OBVEZA_CSV_SPLITTER:
                case ENTool.OBVEZA_CSV_MERGE:
                    return ENExcelAndCSV.CSV;
                default:
                    return ENExcelAndCSV.EXCEL;
            }
        }

        /// <summary>
        /// Hard-coded, so GetToolType currently yields CSV.
        /// </summary>
        public static ENTool GetTool()
        {

            return  ENTool.OBVEZA_CSV_SPLITTER;
           
        }

        public static string GetToolName()
        {
            return "Obveza CSV Splitter";
        }

    }
}
