/*
 * Split and merge job choices, numbered from 1 so 0 means none chosen.
 */
namespace ExcelSplitAndMergePackage.Data
{
    public enum SplitOption
    {
        SplitByRow = 1,
        SplitBySize,
        SplitBySheet
    }

    public enum MergeOption
    {
        SingleWorkSheet = 1,
        IndividualWorkSheet
    }
}
