// Stand-in for Aspose.Cells (a paid library, not used here): the cells of a worksheet, their values and ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aspose.Cells
{
    /// <summary>
    /// This enum is used to name the type of a cell's value.
    /// </summary>
    public enum CellValueType
    {
        IsNull,
        IsString,
        IsNumeric,
        IsBool,
        IsDateTime
    }

    /// <summary>
    /// This class is used to represent the cells of a worksheet: rows of values (text, number, boolean, date).
    /// </summary>
    public class Cells
    {
        #region Private Members
        private readonly List<List<object>> m_objRows = new List<List<object>>();
        #endregion

        #region Properties
        /// <summary>
        /// This property is used to fetch the index of the last row holding a value, -1 when empty.
        /// </summary>
        public int MaxDataRow
        {
            get { return m_objRows.FindLastIndex(objRow => objRow.Any(objValue => objValue != null)); }
        }

        /// <summary>
        /// This property is used to fetch the index of the last row in use, -1 when empty.
        /// </summary>
        public int MaxRow
        {
            get { return MaxDataRow; }
        }

        /// <summary>
        /// This property is used to fetch the index of the last column holding a value, -1 when empty.
        /// </summary>
        public int MaxDataColumn
        {
            get { return m_objRows.Select(objRow => objRow.FindLastIndex(objValue => objValue != null)).DefaultIfEmpty(-1).Max(); }
        }

        /// <summary>
        /// This property is used to fetch a cell by its row and column.
        /// </summary>
        public Cell this[int iRow, int iColumn]
        {
            get { return new Cell(GetValue(iRow, iColumn)); }
        }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to get the value of a cell, null when it holds none.
        /// </summary>
        internal object GetValue(int iRow, int iColumn)
        {
            return iRow < m_objRows.Count && iColumn < m_objRows[iRow].Count ? m_objRows[iRow][iColumn] : null;
        }

        /// <summary>
        /// This function is used to set the value of a cell.
        /// </summary>
        internal void SetValue(int iRow, int iColumn, object objValue)
        {
            if (objValue == null && GetValue(iRow, iColumn) == null)
            {
                return;
            }
            while (m_objRows.Count <= iRow)
            {
                m_objRows.Add(new List<object>());
            }
            List<object> objRow = m_objRows[iRow];
            while (objRow.Count <= iColumn)
            {
                objRow.Add(null);
            }
            objRow[iColumn] = objValue;
        }

        /// <summary>
        /// This function is used to copy a row of another cells into a row of these.
        /// </summary>
        public void CopyRow(Cells objSource, int iSourceRow, int iDestinationRow)
        {
            CopyRows(objSource, iSourceRow, iDestinationRow, 1);
        }

        /// <summary>
        /// This function is used to copy a number of rows of another cells into these.
        /// </summary>
        public void CopyRows(Cells objSource, int iSourceRow, int iDestinationRow, int iRowNumber)
        {
            for (int iRow = 0; iRow < iRowNumber; iRow++)
            {
                int iColumnCount = Math.Max(objSource.ColumnCount(iSourceRow + iRow), ColumnCount(iDestinationRow + iRow));
                for (int iColumn = 0; iColumn < iColumnCount; iColumn++)
                {
                    SetValue(iDestinationRow + iRow, iColumn, objSource.GetValue(iSourceRow + iRow, iColumn));
                }
            }
        }

        /// <summary>
        /// This function is used to delete a row; the rows below move up.
        /// </summary>
        public void DeleteRow(int iRow)
        {
            if (iRow < m_objRows.Count)
            {
                m_objRows.RemoveAt(iRow);
            }
        }

        /// <summary>
        /// This function is used to create a range of cells.
        /// </summary>
        public Range CreateRange(int iFirstRow, int iFirstColumn, int iRowCount, int iColumnCount)
        {
            return new Range(this, iFirstRow, iFirstColumn, iRowCount, iColumnCount);
        }

        /// <summary>
        /// This function is used to get the number of columns a row holds.
        /// </summary>
        private int ColumnCount(int iRow)
        {
            return iRow < m_objRows.Count ? m_objRows[iRow].Count : 0;
        }
        #endregion
    }

    /// <summary>
    /// This class is used to represent one cell's value.
    /// </summary>
    public class Cell
    {
        #region Constructor
        /// <summary>
        /// Constructor is used to initialize the cell with its value.
        /// </summary>
        internal Cell(object objValue)
        {
            Value = objValue;
        }
        #endregion

        #region Properties
        /// <summary>
        /// This property is used to fetch the value of the cell, null when it holds none.
        /// </summary>
        internal object Value { get; }

        /// <summary>
        /// This property is used to fetch the type of the cell's value.
        /// </summary>
        public CellValueType Type
        {
            get
            {
                if (Value is string) return CellValueType.IsString;
                if (Value is double) return CellValueType.IsNumeric;
                if (Value is bool) return CellValueType.IsBool;
                if (Value is DateTime) return CellValueType.IsDateTime;
                return CellValueType.IsNull;
            }
        }

        /// <summary>
        /// This property is used to fetch the value of the cell as text.
        /// </summary>
        public string StringValue
        {
            get
            {
                if (Value is DateTime)
                {
                    DateTime dtValue = (DateTime)Value;
                    return dtValue.ToString(dtValue.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                return Convert.ToString(Value, CultureInfo.InvariantCulture) ?? string.Empty;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class is used to represent a rectangle of cells.
    /// </summary>
    public class Range
    {
        #region Private Members
        private readonly Cells m_objCells;
        private readonly int m_iFirstRow;
        private readonly int m_iFirstColumn;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor is used to initialize the range over the given cells.
        /// </summary>
        internal Range(Cells objCells, int iFirstRow, int iFirstColumn, int iRowCount, int iColumnCount)
        {
            m_objCells = objCells;
            m_iFirstRow = iFirstRow;
            m_iFirstColumn = iFirstColumn;
            RowCount = iRowCount;
            ColumnCount = iColumnCount;
        }
        #endregion

        #region Properties
        /// <summary>
        /// This property is used to fetch the number of rows of the range.
        /// </summary>
        public int RowCount { get; }

        /// <summary>
        /// This property is used to fetch the number of columns of the range.
        /// </summary>
        public int ColumnCount { get; }
        #endregion

        #region Function(s)
        /// <summary>
        /// This function is used to copy the values of another range into this one.
        /// </summary>
        public void Copy(Range objSource)
        {
            for (int iRow = 0; iRow < Math.Min(RowCount, objSource.RowCount); iRow++)
            {
                for (int iColumn = 0; iColumn < Math.Min(ColumnCount, objSource.ColumnCount); iColumn++)
                {
                    m_objCells.SetValue(m_iFirstRow + iRow, m_iFirstColumn + iColumn,
                        objSource.m_objCells.GetValue(objSource.m_iFirstRow + iRow, objSource.m_iFirstColumn + iColumn));
                }
            }
        }
        #endregion
    }
}
