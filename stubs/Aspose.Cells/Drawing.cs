// Stand-in for Aspose.Cells (a paid library, not used here): the drawings of a worksheet.
// The stand-in's drawings are pictures: a sheet's shapes are its pictures.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Cells.Drawing
{
    /// <summary>
    /// This enum is used to name the type of a drawing.
    /// </summary>
    public enum MsoDrawingType
    {
        Picture
    }

    /// <summary>
    /// This class is used to represent a drawing placed at a cell.
    /// </summary>
    public class Shape
    {
        #region Properties
        /// <summary>
        /// This property is used to fetch the type of the drawing.
        /// </summary>
        public MsoDrawingType MsoDrawingType { get; protected set; }

        /// <summary>
        /// This property is used to fetch / define the row of the drawing's top-left corner.
        /// </summary>
        public int UpperLeftRow { get; set; }

        /// <summary>
        /// This property is used to fetch / define the column of the drawing's top-left corner.
        /// </summary>
        public int UpperLeftColumn { get; set; }

        /// <summary>
        /// This property is used to fetch / define the top of the drawing in pixels.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// This property is used to fetch / define the left of the drawing in pixels.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// This property is used to fetch / define the width of the drawing in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// This property is used to fetch / define the height of the drawing in pixels.
        /// </summary>
        public int Height { get; set; }
        #endregion
    }

    /// <summary>
    /// This class is used to represent a picture: its image bytes at a cell.
    /// </summary>
    public class Picture : Shape
    {
        /// <summary>
        /// Constructor is used to initialize the picture of the given image at the given cell.
        /// </summary>
        internal Picture(byte[] objData, int iUpperLeftRow, int iUpperLeftColumn)
        {
            MsoDrawingType = MsoDrawingType.Picture;
            Data = objData;
            UpperLeftRow = iUpperLeftRow;
            UpperLeftColumn = iUpperLeftColumn;
        }

        /// <summary>
        /// This property is used to fetch the image bytes of the picture.
        /// </summary>
        public byte[] Data { get; }
    }

    /// <summary>
    /// This class is used to represent the pictures of a worksheet.
    /// </summary>
    public class PictureCollection : IEnumerable<Picture>
    {
        #region Private Members
        private readonly List<Picture> m_objPictures = new List<Picture>();
        #endregion

        #region Properties
        /// <summary>
        /// This property is used to fetch the number of pictures.
        /// </summary>
        public int Count
        {
            get { return m_objPictures.Count; }
        }

        /// <summary>
        /// This property is used to fetch a picture by its index.
        /// </summary>
        public Picture this[int iIndex]
        {
            get { return m_objPictures[iIndex]; }
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to add the image of a stream at a cell and return its index.
        /// </summary>
        public int Add(int iUpperLeftRow, int iUpperLeftColumn, Stream objStream)
        {
            using (MemoryStream objMemoryStream = new MemoryStream())
            {
                objStream.CopyTo(objMemoryStream);
                return Add(new Picture(objMemoryStream.ToArray(), iUpperLeftRow, iUpperLeftColumn));
            }
        }

        /// <summary>
        /// This function is used to add a picture and return its index.
        /// </summary>
        internal int Add(Picture objPicture)
        {
            m_objPictures.Add(objPicture);
            return m_objPictures.Count - 1;
        }

        /// <summary>
        /// This function is used to remove a picture by its index.
        /// </summary>
        public void RemoveAt(int iIndex)
        {
            m_objPictures.RemoveAt(iIndex);
        }

        /// <summary>
        /// This function is used to enumerate the pictures.
        /// </summary>
        public IEnumerator<Picture> GetEnumerator()
        {
            return m_objPictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }

    /// <summary>
    /// This class is used to represent the shapes of a worksheet, which in the stand-in are its pictures.
    /// </summary>
    public class ShapeCollection : IEnumerable<Shape>
    {
        #region Private Members
        private readonly PictureCollection m_objPictures;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor is used to initialize the shapes over the pictures of a worksheet.
        /// </summary>
        internal ShapeCollection(PictureCollection objPictures)
        {
            m_objPictures = objPictures;
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to add a copy of a shape at the given place and return the copy.
        /// </summary>
        public Shape AddCopy(Shape objSource, int iUpperLeftRow, int iTop, int iUpperLeftColumn, int iLeft)
        {
            Picture objCopy = new Picture(((Picture)objSource).Data, iUpperLeftRow, iUpperLeftColumn)
            {
                Top = iTop,
                Left = iLeft,
                Width = objSource.Width,
                Height = objSource.Height
            };
            m_objPictures.Add(objCopy);
            return objCopy;
        }

        /// <summary>
        /// This function is used to enumerate the shapes.
        /// </summary>
        public IEnumerator<Shape> GetEnumerator()
        {
            return m_objPictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
