// Stand-in for Aspose.Cells (a paid library, not used here): reading and writing .xlsx and .xls,
// handed on to NPOI. Cells carry their values (text, number, boolean, date) and sheets their pictures; styles are not carried.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Cells.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    /// <summary>
    /// This class is used to read and write a workbook as .xlsx or .xls through NPOI.
    /// </summary>
    internal class CNpoiFile
    {
        #region Function(s)
        /// <summary>
        /// This function is used to load the sheets, values and pictures of an .xlsx or .xls file.
        /// </summary>
        public static void Read(Workbook objWorkbook, string strFileName)
        {
            IWorkbook objNpoiWorkbook;
            using (FileStream objStream = File.OpenRead(strFileName))
            {
                objNpoiWorkbook = WorkbookFactory.Create(objStream);
            }
            for (int iSheet = 0; iSheet < objNpoiWorkbook.NumberOfSheets; iSheet++)
            {
                ISheet objNpoiSheet = objNpoiWorkbook.GetSheetAt(iSheet);
                Worksheet objSheet = objWorkbook.Worksheets.Add(objNpoiSheet.SheetName);
                foreach (IRow objRow in objNpoiSheet)
                {
                    foreach (ICell objCell in objRow.Cells)
                    {
                        objSheet.Cells.SetValue(objCell.RowIndex, objCell.ColumnIndex, GetValue(objCell));
                    }
                }
                foreach (IPicture objPicture in GetPictures(objNpoiSheet))
                {
                    objSheet.Pictures.Add(new Picture(objPicture.PictureData.Data, objPicture.ClientAnchor.Row1, objPicture.ClientAnchor.Col1));
                }
            }
        }

        /// <summary>
        /// This function is used to write the sheets, values and pictures of a workbook as .xlsx or .xls.
        /// </summary>
        public static void Write(Workbook objWorkbook, Stream objStream, bool isXls)
        {
            IWorkbook objNpoiWorkbook = isXls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            ICellStyle objDateStyle = objNpoiWorkbook.CreateCellStyle();
            objDateStyle.DataFormat = objNpoiWorkbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
            foreach (Worksheet objSheet in objWorkbook.Worksheets)
            {
                ISheet objNpoiSheet = objNpoiWorkbook.CreateSheet(objSheet.Name);
                int iMaxColumn = objSheet.Cells.MaxDataColumn;
                for (int iRow = 0; iRow <= objSheet.Cells.MaxDataRow; iRow++)
                {
                    IRow objRow = objNpoiSheet.CreateRow(iRow);
                    for (int iColumn = 0; iColumn <= iMaxColumn; iColumn++)
                    {
                        object objValue = objSheet.Cells.GetValue(iRow, iColumn);
                        if (objValue != null)
                        {
                            SetValue(objRow.CreateCell(iColumn), objValue, objDateStyle);
                        }
                    }
                }
                if (objSheet.Pictures.Count > 0)
                {
                    IDrawing objDrawing = objNpoiSheet.CreateDrawingPatriarch();
                    foreach (Picture objPicture in objSheet.Pictures)
                    {
                        int iPictureIndex = objNpoiWorkbook.AddPicture(objPicture.Data, objPicture.Data[0] == 0xFF ? PictureType.JPEG : PictureType.PNG);
                        IClientAnchor objAnchor = objNpoiWorkbook.GetCreationHelper().CreateClientAnchor();
                        objAnchor.Row1 = objPicture.UpperLeftRow;
                        objAnchor.Col1 = objPicture.UpperLeftColumn;
                        objDrawing.CreatePicture(objAnchor, iPictureIndex).Resize();
                    }
                }
            }
            objNpoiWorkbook.Write(objStream, true);
        }

        /// <summary>
        /// This function is used to get the value of an NPOI cell, or of its formula's result.
        /// </summary>
        private static object GetValue(ICell objCell)
        {
            switch (objCell.CellType == CellType.Formula ? objCell.CachedFormulaResultType : objCell.CellType)
            {
                case CellType.Numeric:
                    return DateUtil.IsCellDateFormatted(objCell) ? (object)objCell.DateCellValue : objCell.NumericCellValue;
                case CellType.String:
                    return objCell.StringCellValue;
                case CellType.Boolean:
                    return objCell.BooleanCellValue;
                default:
                    return null;
            }
        }

        /// <summary>
        /// This function is used to set a value into an NPOI cell.
        /// </summary>
        private static void SetValue(ICell objCell, object objValue, ICellStyle objDateStyle)
        {
            if (objValue is double)
            {
                objCell.SetCellValue((double)objValue);
            }
            else if (objValue is bool)
            {
                objCell.SetCellValue((bool)objValue);
            }
            else if (objValue is DateTime)
            {
                objCell.SetCellValue((DateTime)objValue);
                objCell.CellStyle = objDateStyle;
            }
            else
            {
                objCell.SetCellValue((string)objValue);
            }
        }

        /// <summary>
        /// This function is used to get the pictures of an NPOI sheet from its drawing patriarch.
        /// </summary>
        private static IEnumerable<IPicture> GetPictures(ISheet objSheet)
        {
            XSSFDrawing objXssfDrawing = (objSheet as XSSFSheet)?.GetDrawingPatriarch();
            if (objXssfDrawing != null)
            {
                return objXssfDrawing.GetShapes().OfType<IPicture>();
            }
            HSSFPatriarch objHssfPatriarch = (objSheet as HSSFSheet)?.DrawingPatriarch as HSSFPatriarch;
            return objHssfPatriarch == null ? Enumerable.Empty<IPicture>() : objHssfPatriarch.Children.OfType<IPicture>();
        }
        #endregion
    }
}
