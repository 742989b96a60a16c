/*
 * Forwards merge progress (status, file index, rows processed so far, success and failure counts)
 * to the progress delegate given at construction, and logs any exception that the delegate throws
 * so it does not reach the merge loop.
 */
using AssemblyLogs;
using System;
namespace ExcelSplitAndMergePackage
{
    public class CCalculatePercentage
    {
        private ILogger m_objLogger;
        private CSplitExcel.ProgressUpdateHandler m_objProgressUpdateHandler;

        public CCalculatePercentage(ILogger objLogger, CSplitExcel.ProgressUpdateHandler objProgressUpdateHandler)
        {
            m_objLogger = objLogger;
            m_objProgressUpdateHandler = objProgressUpdateHandler;
        }
        /// <summary>
        /// iRecordCount becomes the third argument of the delegate call. The merge classes pass the
        /// number of rows copied so far for the current file.
        /// </summary>
        public void CalculatePercentage(string strStatus, int iRowIndex, int iRecordCount, int iSuccessCount, int iFailureCount)
        {
            try
            {
                m_objProgressUpdateHandler.Invoke(iRowIndex, strStatus, iRecordCount, iSuccessCount, iFailureCount);

            }

            catch (Exception objException)
            {
                // Builds one log line from the outer message, then each inner message in turn,
                // then the outer stack trace kept in objInner.
                string strException = string.Empty;
                strException = objException.Message;
                Exception objInner = objException;
                while (objException.InnerException != null)
                {
                    strException += " " + objException.InnerException.Message;
                    objException = objException.InnerException;
                }

                strException = strException + " Stack Trace: " + objInner.StackTrace;
                m_objLogger.WriteLog(strException);
            }
        }
    }
}
