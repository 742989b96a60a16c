/*
 * Three icon choices, numbered 0 to 2 in declaration order.
 */
namespace ExcelSplitAndMergePackage
{
    public enum ENCompanyIcon
    {
        KERNEL,
        JALRATIA,
        OBVEZA
    }
}
