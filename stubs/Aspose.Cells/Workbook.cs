// Stand-in for Aspose.Cells (a paid library, not used here): a small working replacement with only the
// members that ExcelSplitAndMergePackage calls. Reading and writing .xlsx and .xls is handed on to NPOI.
using System;
using System.IO;
using System.Text;

namespace Aspose.Cells
{
    /// <summary>
    /// This enum is used to name the formats a workbook is saved in.
    /// </summary>
    public enum SaveFormat
    {
        Xlsx = 1,
        Excel97To2003,
        Csv,
        CSV = Csv,
        Ods,
        SpreadsheetML
    }

    /// <summary>
    /// This class is used to apply a licence; the stand-in has none to apply.
    /// </summary>
    public class License
    {
        /// <summary>
        /// This function is used to set the licence; the stand-in applies none and stays unlicensed.
        /// </summary>
        public void SetLicense(Stream objStream)
        {
        }
    }

    /// <summary>
    /// This class is used to represent the options of a save.
    /// </summary>
    public abstract class SaveOptions
    {
        /// <summary>
        /// This property is used to fetch the format of the save.
        /// </summary>
        public SaveFormat SaveFormat { get; protected set; }
    }

    /// <summary>
    /// This class is used to represent the options of a save as text (CSV).
    /// </summary>
    public class TxtSaveOptions : SaveOptions
    {
        /// <summary>
        /// Constructor is used to initialize the options of the given format.
        /// </summary>
        public TxtSaveOptions(SaveFormat enSaveFormat)
        {
            SaveFormat = enSaveFormat;
        }

        /// <summary>
        /// This property is used to fetch / define the separator of the fields.
        /// </summary>
        public char Separator { get; set; } = ',';

        /// <summary>
        /// This property is used to fetch / define the encoding of the text.
        /// </summary>
        public Encoding Encoding { get; set; } = Encoding.UTF8;
    }

    /// <summary>
    /// This class is used to represent a workbook of worksheets.
    /// </summary>
    public class Workbook : IDisposable
    {
        #region Properties
        /// <summary>
        /// This property is used to fetch the worksheets of the workbook.
        /// </summary>
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor is used to initialize an empty workbook of one sheet.
        /// </summary>
        public Workbook()
        {
            Worksheets.Add();
        }

        /// <summary>
        /// Constructor is used to load a workbook from a .csv, .xlsx or .xls file.
        /// </summary>
        public Workbook(string strFileName)
        {
            if (Path.GetExtension(strFileName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            {
                CCsvFile.Read(this, strFileName);
            }
            else
            {
                CNpoiFile.Read(this, strFileName);
            }
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to save the workbook to a file in the given format.
        /// </summary>
        public void Save(string strFileName, SaveFormat enSaveFormat)
        {
            Save(strFileName, new TxtSaveOptions(enSaveFormat));
        }

        /// <summary>
        /// This function is used to save the workbook to a file with the given options.
        /// </summary>
        public void Save(string strFileName, SaveOptions objSaveOptions)
        {
            using (FileStream objStream = File.Create(strFileName))
            {
                Save(objStream, objSaveOptions);
            }
        }

        /// <summary>
        /// This function is used to save the workbook to a stream in the given format.
        /// </summary>
        public void Save(Stream objStream, SaveFormat enSaveFormat)
        {
            Save(objStream, new TxtSaveOptions(enSaveFormat));
        }

        /// <summary>
        /// This function is used to write the workbook to a stream by its format.
        /// </summary>
        private void Save(Stream objStream, SaveOptions objSaveOptions)
        {
            switch (objSaveOptions.SaveFormat)
            {
                case SaveFormat.Csv:
                    CCsvFile.Write(this, objStream, (TxtSaveOptions)objSaveOptions);
                    break;
                case SaveFormat.Ods:
                    COdsFile.Write(this, objStream);
                    break;
                case SaveFormat.SpreadsheetML:
                    CSpreadsheetMLFile.Write(this, objStream);
                    break;
                default:
                    CNpoiFile.Write(this, objStream, objSaveOptions.SaveFormat == SaveFormat.Excel97To2003);
                    break;
            }
        }

        /// <summary>
        /// This function is used to release the workbook; the stand-in holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
