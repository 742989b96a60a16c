// Stand-in for Aspose.Cells (a paid library, not used here): worksheets and their collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells.Drawing;

namespace Aspose.Cells
{
    /// <summary>
    /// This class is used to represent the worksheets of a workbook.
    /// </summary>
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        #region Private Members
        private readonly List<Worksheet> m_objWorksheets = new List<Worksheet>();
        #endregion

        #region Properties
        /// <summary>
        /// This property is used to fetch the number of worksheets.
        /// </summary>
        public int Count
        {
            get { return m_objWorksheets.Count; }
        }

        /// <summary>
        /// This property is used to fetch a worksheet by its index.
        /// </summary>
        public Worksheet this[int iIndex]
        {
            get { return m_objWorksheets[iIndex]; }
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to add a worksheet named Sheet&lt;n&gt; and return its index.
        /// </summary>
        public int Add()
        {
            int iNumber = Count + 1;
            while (this.Any(objSheet => objSheet.Name == "Sheet" + iNumber))
            {
                iNumber++;
            }
            Add("Sheet" + iNumber);
            return Count - 1;
        }

        /// <summary>
        /// This function is used to add a worksheet of the given name.
        /// </summary>
        public Worksheet Add(string strName)
        {
            Worksheet objWorksheet = new Worksheet { Name = strName };
            m_objWorksheets.Add(objWorksheet);
            return objWorksheet;
        }

        /// <summary>
        /// This function is used to remove every worksheet.
        /// </summary>
        public void Clear()
        {
            m_objWorksheets.Clear();
        }

        /// <summary>
        /// This function is used to enumerate the worksheets.
        /// </summary>
        public IEnumerator<Worksheet> GetEnumerator()
        {
            return m_objWorksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }

    /// <summary>
    /// This class is used to represent a worksheet: its cells and its pictures.
    /// </summary>
    public class Worksheet : IDisposable
    {
        #region Properties
        /// <summary>
        /// This property is used to fetch / define the name of the worksheet.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// This property is used to fetch the cells of the worksheet.
        /// </summary>
        public Cells Cells { get; } = new Cells();

        /// <summary>
        /// This property is used to fetch the pictures of the worksheet.
        /// </summary>
        public PictureCollection Pictures { get; } = new PictureCollection();

        /// <summary>
        /// This property is used to fetch the shapes of the worksheet; the stand-in's shapes are its pictures.
        /// </summary>
        public ShapeCollection Shapes
        {
            get { return new ShapeCollection(Pictures); }
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to copy the contents and the pictures of another worksheet into this one.
        /// </summary>
        public void Copy(Worksheet objSource)
        {
            Cells.CopyRows(objSource.Cells, 0, 0, objSource.Cells.MaxDataRow + 1);
            foreach (Picture objPicture in objSource.Pictures)
            {
                Shapes.AddCopy(objPicture, objPicture.UpperLeftRow, objPicture.Top, objPicture.UpperLeftColumn, objPicture.Left);
            }
        }

        /// <summary>
        /// This function is used to release the worksheet; the stand-in holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
