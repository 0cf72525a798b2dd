// Replacement for GemBox.Spreadsheet's rows and columns (not the original library).
// Wrappers over an EPPlus 4.5.3.3 worksheet; indexes here are 0-based, EPPlus's are 1-based.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;

namespace GemBox.Spreadsheet
{
    public sealed class ExcelRowCollection : IEnumerable<ExcelRow>
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;

        internal ExcelRowCollection(OfficeOpenXml.ExcelWorksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Any row, used or not.</summary>
        public ExcelRow this[int index]
        {
            get { return new ExcelRow(sheet, index); }
        }

        /// <summary>Deletes count rows from rowIndex on; the rows below move up.</summary>
        public void Remove(int rowIndex, int count)
        {
            sheet.DeleteRow(rowIndex + 1, count);
        }

        /// <summary>
        /// Rows 0 to the last used one, taken when the loop starts, so cells may be written inside it.
        /// </summary>
        public IEnumerator<ExcelRow> GetEnumerator()
        {
            int count = sheet.Dimension == null ? 0 : sheet.Dimension.End.Row;
            return Enumerable.Range(0, count).Select(i => new ExcelRow(sheet, i)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ExcelRow
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;

        internal ExcelRow(OfficeOpenXml.ExcelWorksheet sheet, int index)
        {
            this.sheet = sheet;
            Index = index;
        }

        public int Index { get; }

        /// <summary>The row's cells; enumerating it yields the cells that hold a value.</summary>
        public CellRange Cells
        {
            get { return new CellRange(sheet, Index, 0, Index, ExcelPackage.MaxColumns - 1); }
        }

        /// <summary>
        /// The cells the worksheet stores in this row (with a value or with formatting only), left
        /// to right, taken when read.
        /// </summary>
        public IReadOnlyList<ExcelCell> AllocatedCells
        {
            get
            {
                List<ExcelCell> cells = new List<ExcelCell>();
                foreach (ExcelRangeBase cell in sheet.Cells[Index + 1, 1, Index + 1, ExcelPackage.MaxColumns])
                {
                    cells.Add(new ExcelCell(sheet, cell.Start.Row - 1, cell.Start.Column - 1));
                }
                return cells.OrderBy(c => c.Column.Index).ToList();
            }
        }
    }

    public sealed class ExcelColumnCollection
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;

        internal ExcelColumnCollection(OfficeOpenXml.ExcelWorksheet sheet)
        {
            this.sheet = sheet;
        }

        public ExcelColumn this[int index]
        {
            get { return new ExcelColumn(sheet, index); }
        }

        /// <summary>Inserts an empty column at columnIndex; that column and those after it move right.</summary>
        public void InsertEmpty(int columnIndex)
        {
            sheet.InsertColumn(columnIndex + 1, 1);
        }
    }

    public sealed class ExcelColumn
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;

        internal ExcelColumn(OfficeOpenXml.ExcelWorksheet sheet, int index)
        {
            this.sheet = sheet;
            Index = index;
        }

        public int Index { get; }

        /// <summary>The column's cells; enumerating it yields the cells that hold a value.</summary>
        public CellRange Cells
        {
            get { return new CellRange(sheet, 0, Index, ExcelPackage.MaxRows - 1, Index); }
        }

        /// <summary>Width in 1/256 of a character (5120 is 20 characters).</summary>
        public int Width
        {
            set { sheet.Column(Index + 1).Width = value / 256.0; }
        }

        /// <summary>Widens or narrows the column to fit its contents.</summary>
        public void AutoFit()
        {
            sheet.Column(Index + 1).AutoFit();
        }
    }
}
