// Stand-in for the maker's logging assembly AssemblyLogs (not part of this code):
// only the interface the library calls; its caller hands the implementation in.
namespace AssemblyLogs
{
    /// <summary>
    /// This interface is used to write the log of the library.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// This function is used to write one line of the log.
        /// </summary>
        void WriteLog(string strMessage);
    }
}
