// Replacement for GemBox.Spreadsheet's cells, cell ranges and range sorting (not the original library).
// Wrappers over an EPPlus 4.5.3.3 worksheet; indexes here are 0-based, EPPlus's are 1-based.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// A rectangle of cells. Enumerating it yields only the cells that hold a value, row by row,
    /// from a list taken when the loop starts, so cells may be written inside the loop.
    /// </summary>
    public sealed class CellRange : IEnumerable<ExcelCell>
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;
        private readonly int firstRow;
        private readonly int firstColumn;
        private readonly int lastRow;
        private readonly int lastColumn;

        internal CellRange(OfficeOpenXml.ExcelWorksheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        /// <summary>The cell at that row and column, counted from the range's top left cell.</summary>
        public ExcelCell this[int row, int column]
        {
            get { return new ExcelCell(sheet, firstRow + row, firstColumn + column); }
        }

        /// <summary>Number of rows in the range.</summary>
        public int Height
        {
            get { return lastRow - firstRow + 1; }
        }

        public CellStyle Style
        {
            get { return new CellStyle(sheet.Cells[firstRow + 1, firstColumn + 1, lastRow + 1, lastColumn + 1].Style); }
        }

        /// <summary>The range between those sheet (not range-relative) row and column indexes.</summary>
        public CellRange GetSubrangeAbsolute(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            return new CellRange(sheet, firstRow, firstColumn, lastRow, lastColumn);
        }

        /// <summary>
        /// Finds the first cell, row by row, whose whole text equals text, ignoring case, and gives
        /// its sheet row and column index; both are -1 and the result false when there is none.
        /// </summary>
        public bool FindText(string text, out int row, out int column)
        {
            foreach (ExcelCell cell in this)
            {
                if (string.Equals(cell.StringValue, text, StringComparison.OrdinalIgnoreCase))
                {
                    row = cell.Row.Index;
                    column = cell.Column.Index;
                    return true;
                }
            }
            row = -1;
            column = -1;
            return false;
        }

        /// <summary>
        /// Starts a sort of the range: of its rows when topToBottom is true, else of its columns.
        /// Keys are added with By and the sort is done by Apply.
        /// </summary>
        public RangeSort Sort(bool topToBottom)
        {
            return new RangeSort(sheet, firstRow, firstColumn, lastRow, lastColumn, topToBottom);
        }

        public IEnumerator<ExcelCell> GetEnumerator()
        {
            List<ExcelCell> cells = new List<ExcelCell>();
            if (lastRow >= firstRow && lastColumn >= firstColumn)
            {
                foreach (ExcelRangeBase cell in sheet.Cells[firstRow + 1, firstColumn + 1, lastRow + 1, lastColumn + 1])
                {
                    if (sheet.GetValue(cell.Start.Row, cell.Start.Column) != null)
                    {
                        cells.Add(new ExcelCell(sheet, cell.Start.Row - 1, cell.Start.Column - 1));
                    }
                }
            }
            return cells.OrderBy(c => c.Row.Index).ThenBy(c => c.Column.Index).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ExcelCell
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;
        private readonly int row;
        private readonly int column;

        internal ExcelCell(OfficeOpenXml.ExcelWorksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// The cell's value (null when empty). A DateTime written to a cell with no number format
        /// gets a date format (with the time when it has one), so it shows as a date.
        /// </summary>
        public object Value
        {
            get { return sheet.GetValue(row + 1, column + 1); }
            set
            {
                sheet.SetValue(row + 1, column + 1, value);
                if (value is DateTime)
                {
                    OfficeOpenXml.Style.ExcelNumberFormat format = sheet.Cells[row + 1, column + 1].Style.Numberformat;
                    if (format.NumFmtID == 0)
                    {
                        format.Format = ((DateTime)value).TimeOfDay == TimeSpan.Zero ? "mm-dd-yy" : "m/d/yy h:mm";
                    }
                }
            }
        }

        /// <summary>The value as text; empty for an empty cell.</summary>
        public string StringValue
        {
            get { return Convert.ToString(Value); }
        }

        public CellValueType ValueType
        {
            get
            {
                object value = Value;
                if (value == null) return CellValueType.Null;
                if (value is int) return CellValueType.Int;
                if (value is double || value is float || value is decimal) return CellValueType.Double;
                if (value is string) return CellValueType.String;
                if (value is DateTime) return CellValueType.DateTime;
                if (value is bool) return CellValueType.Bool;
                return CellValueType.Other;
            }
        }

        public ExcelRow Row
        {
            get { return new ExcelRow(sheet, row); }
        }

        public ExcelColumn Column
        {
            get { return new ExcelColumn(sheet, column); }
        }
    }

    /// <summary>
    /// A sort of a cell range under way: By adds keys in order of precedence, Apply reorders the
    /// range. Values and their formatting move together; equal keys keep their order. Numbers and
    /// dates come before text, text (ignoring case) before true/false, and empty cells come last in
    /// either direction.
    /// </summary>
    public sealed class RangeSort
    {
        private readonly OfficeOpenXml.ExcelWorksheet sheet;
        private readonly int firstRow;
        private readonly int firstColumn;
        private readonly int lastRow;
        private readonly int lastColumn;
        private readonly bool topToBottom;
        private readonly List<Tuple<int, bool>> keys = new List<Tuple<int, bool>>();

        internal RangeSort(OfficeOpenXml.ExcelWorksheet sheet, int firstRow, int firstColumn, int lastRow, int lastColumn, bool topToBottom)
        {
            this.sheet = sheet;
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
            this.topToBottom = topToBottom;
        }

        /// <summary>Adds an ascending key: a column (rows sorted) or row (columns sorted) of the range, counted from its start.</summary>
        public RangeSort By(int index)
        {
            return By(index, false);
        }

        /// <summary>Adds a key: a column (rows sorted) or row (columns sorted) of the range, counted from its start.</summary>
        public RangeSort By(int index, bool descending)
        {
            keys.Add(Tuple.Create(index, descending));
            return this;
        }

        public void Apply()
        {
            // A line is one row of the range (topToBottom) or one column; the lines are reordered.
            int lineCount = topToBottom ? lastRow - firstRow + 1 : lastColumn - firstColumn + 1;
            int lineLength = topToBottom ? lastColumn - firstColumn + 1 : lastRow - firstRow + 1;
            if (lineCount <= 0 || lineLength <= 0)
            {
                return;
            }

            object[][] values = new object[lineCount][];
            int[][] styles = new int[lineCount][];
            for (int line = 0; line < lineCount; line++)
            {
                values[line] = new object[lineLength];
                styles[line] = new int[lineLength];
                for (int i = 0; i < lineLength; i++)
                {
                    ExcelRange cell = CellAt(line, i);
                    values[line][i] = cell.Value;
                    styles[line][i] = cell.StyleID;
                }
            }

            int[] order = Enumerable.Range(0, lineCount).OrderBy(line => line, Comparer<int>.Create((a, b) =>
            {
                foreach (Tuple<int, bool> key in keys)
                {
                    int result = CompareValues(values[a][key.Item1], values[b][key.Item1], key.Item2);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                return 0;
            })).ToArray();

            for (int line = 0; line < lineCount; line++)
            {
                for (int i = 0; i < lineLength; i++)
                {
                    ExcelRange cell = CellAt(line, i);
                    cell.Value = values[order[line]][i];
                    cell.StyleID = styles[order[line]][i];
                }
            }
        }

        private ExcelRange CellAt(int line, int i)
        {
            return topToBottom
                ? sheet.Cells[firstRow + line + 1, firstColumn + i + 1]
                : sheet.Cells[firstRow + i + 1, firstColumn + line + 1];
        }

        private static int CompareValues(object a, object b, bool descending)
        {
            int rankA = Rank(a);
            int rankB = Rank(b);
            if (rankA != rankB)
            {
                return rankA.CompareTo(rankB);
            }
            int result;
            switch (rankA)
            {
                case 0:
                    result = ToNumber(a).CompareTo(ToNumber(b));
                    break;
                case 1:
                    result = StringComparer.CurrentCultureIgnoreCase.Compare(a.ToString(), b.ToString());
                    break;
                case 2:
                    result = ((bool)a).CompareTo((bool)b);
                    break;
                default:
                    result = 0;
                    break;
            }
            return descending ? -result : result;
        }

        private static int Rank(object value)
        {
            if (value == null) return 3;
            if (value is bool) return 2;
            if (value is DateTime || (value is IConvertible && !(value is string) && !(value is char))) return 0;
            return 1;
        }

        private static double ToNumber(object value)
        {
            return value is DateTime ? ((DateTime)value).ToOADate() : Convert.ToDouble(value);
        }
    }
}
