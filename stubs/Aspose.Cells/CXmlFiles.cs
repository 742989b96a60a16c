// Stand-in for Aspose.Cells (a paid library, not used here): writing the OpenDocument spreadsheet (.ods)
// and the XML Spreadsheet 2003 (SpreadsheetML) formats by hand, in their plainest form (the .ods zip through SharpZipLib,
// which NPOI brings, so that mimetype is stored first as OpenDocument asks). They carry no pictures.
using System.IO;
using System.Text;
using System.Xml;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace Aspose.Cells
{
    /// <summary>
    /// This class is used to write a workbook as an OpenDocument spreadsheet: one table per sheet, text and number cells.
    /// </summary>
    internal class COdsFile
    {
        #region Constant(s)
        private const string strOfficeNamespace = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        private const string strTableNamespace = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
        private const string strTextNamespace = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        private const string strManifest =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\">\n" +
            " <manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"application/vnd.oasis.opendocument.spreadsheet\"/>\n" +
            " <manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/>\n" +
            "</manifest:manifest>\n";
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to write the workbook as a zip of mimetype (stored first), manifest and content.
        /// </summary>
        public static void Write(Workbook objWorkbook, Stream objStream)
        {
            using (ZipOutputStream objZip = new ZipOutputStream(objStream) { IsStreamOwner = false, UseZip64 = UseZip64.Off })
            {
                byte[] objMimeType = Encoding.ASCII.GetBytes("application/vnd.oasis.opendocument.spreadsheet");
                Crc32 objCrc = new Crc32();
                objCrc.Update(objMimeType);
                objZip.PutNextEntry(new ZipEntry("mimetype") { CompressionMethod = CompressionMethod.Stored, Size = objMimeType.Length, Crc = objCrc.Value });
                objZip.Write(objMimeType, 0, objMimeType.Length);
                objZip.PutNextEntry(new ZipEntry("META-INF/manifest.xml"));
                byte[] objManifest = Encoding.UTF8.GetBytes(strManifest);
                objZip.Write(objManifest, 0, objManifest.Length);
                objZip.PutNextEntry(new ZipEntry("content.xml"));
                using (XmlWriter objWriter = XmlWriter.Create(objZip, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
                {
                    objWriter.WriteStartElement("office", "document-content", strOfficeNamespace);
                    objWriter.WriteAttributeString("xmlns", "table", null, strTableNamespace);
                    objWriter.WriteAttributeString("xmlns", "text", null, strTextNamespace);
                    objWriter.WriteAttributeString("version", strOfficeNamespace, "1.2");
                    objWriter.WriteStartElement("body", strOfficeNamespace);
                    objWriter.WriteStartElement("spreadsheet", strOfficeNamespace);
                    foreach (Worksheet objSheet in objWorkbook.Worksheets)
                    {
                        objWriter.WriteStartElement("table", strTableNamespace);
                        objWriter.WriteAttributeString("name", strTableNamespace, objSheet.Name);
                        int iMaxColumn = objSheet.Cells.MaxDataColumn;
                        for (int iRow = 0; iRow <= objSheet.Cells.MaxDataRow; iRow++)
                        {
                            objWriter.WriteStartElement("table-row", strTableNamespace);
                            for (int iColumn = 0; iColumn <= iMaxColumn; iColumn++)
                            {
                                Cell objCell = objSheet.Cells[iRow, iColumn];
                                objWriter.WriteStartElement("table-cell", strTableNamespace);
                                if (objCell.Type != CellValueType.IsNull)
                                {
                                    bool isNumber = objCell.Type == CellValueType.IsNumeric;
                                    // In this stub, every value that is not a number, including
                                    // booleans and dates, is written as a string cell with its
                                    // text form, whereas Aspose.Cells writes them to .ods with
                                    // their boolean or date type.
                                    objWriter.WriteAttributeString("value-type", strOfficeNamespace, isNumber ? "float" : "string");
                                    if (isNumber)
                                    {
                                        objWriter.WriteAttributeString("value", strOfficeNamespace, objCell.StringValue);
                                    }
                                    objWriter.WriteElementString("p", strTextNamespace, objCell.StringValue);
                                }
                                objWriter.WriteEndElement();
                            }
                            objWriter.WriteEndElement();
                        }
                        objWriter.WriteEndElement();
                    }
                    objWriter.WriteEndDocument();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// This class is used to write a workbook as XML Spreadsheet 2003: a Worksheet with a Table of rows and cells per sheet.
    /// </summary>
    internal class CSpreadsheetMLFile
    {
        #region Constant(s)
        private const string strNamespace = "urn:schemas-microsoft-com:office:spreadsheet";
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to write the workbook as XML Spreadsheet 2003.
        /// </summary>
        public static void Write(Workbook objWorkbook, Stream objStream)
        {
            using (XmlWriter objWriter = XmlWriter.Create(objStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false }))
            {
                objWriter.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                objWriter.WriteStartElement("Workbook", strNamespace);
                objWriter.WriteAttributeString("xmlns", "ss", null, strNamespace);
                foreach (Worksheet objSheet in objWorkbook.Worksheets)
                {
                    objWriter.WriteStartElement("Worksheet", strNamespace);
                    objWriter.WriteAttributeString("Name", strNamespace, objSheet.Name);
                    objWriter.WriteStartElement("Table", strNamespace);
                    int iMaxColumn = objSheet.Cells.MaxDataColumn;
                    for (int iRow = 0; iRow <= objSheet.Cells.MaxDataRow; iRow++)
                    {
                        objWriter.WriteStartElement("Row", strNamespace);
                        for (int iColumn = 0; iColumn <= iMaxColumn; iColumn++)
                        {
                            Cell objCell = objSheet.Cells[iRow, iColumn];
                            objWriter.WriteStartElement("Cell", strNamespace);
                            if (objCell.Type != CellValueType.IsNull)
                            {
                                objWriter.WriteStartElement("Data", strNamespace);
                                // As in the .ods writer, booleans and dates get the String type
                                // here with their text from StringValue, such as "2024-01-05" for
                                // a date at midnight, whereas Aspose.Cells writes them with their
                                // own Boolean or DateTime type.
                                objWriter.WriteAttributeString("Type", strNamespace, objCell.Type == CellValueType.IsNumeric ? "Number" : "String");
                                objWriter.WriteString(objCell.StringValue);
                                objWriter.WriteEndElement();
                            }
                            objWriter.WriteEndElement();
                        }
                        objWriter.WriteEndElement();
                    }
                    objWriter.WriteEndElement();
                    objWriter.WriteEndElement();
                }
                objWriter.WriteEndDocument();
            }
        }
        #endregion
    }
}
