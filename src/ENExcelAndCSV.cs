/*
 * Choice between Excel and CSV formats, numbered 0 and 1.
 */
namespace ExcelSplitAndMergePackage
{
    public enum ENExcelAndCSV
    {
        EXCEL,
        CSV
    }
}
