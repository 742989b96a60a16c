/*
 * Twelve tool choices, a split and a merge for Excel and for CSV under three name prefixes,
 * numbered 0 to 11 in order.
 */
namespace ExcelSplitAndMergePackage
{
    public enum ENTool
    {
        KERNEL_EXCEL_SPLITTER,
        KERNEL_EXCEL_MERGE,
        KERNEL_CSV_SPLITTER,
        KERNEL_CSV_MERGE,
        EXCEL_SPLITTER_TOOL,
        EXCEL_MERGE_TOOL,
        CSV_SPLITTER_TOOL,
        CSV_MERGE_TOOL,
        OBVEZA_EXCEL_SPLITTER,
        OBVEZA_EXCEL_MERGE,
        OBVEZA_CSV_SPLITTER,
        OBVEZA_CSV_MERGE,
    }
}
