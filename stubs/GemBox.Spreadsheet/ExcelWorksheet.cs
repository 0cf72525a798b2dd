// Replacement for GemBox.Spreadsheet's worksheets (not the original library).
// Each wrapper addresses an EPPlus 4.5.3.3 worksheet; indexes here are 0-based, EPPlus's are 1-based.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml;

namespace GemBox.Spreadsheet
{
    public sealed class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly ExcelWorksheets sheets;

        internal ExcelWorksheetCollection(ExcelWorksheets sheets)
        {
            this.sheets = sheets;
        }

        /// <summary>The sheet of that name, or null when there is none.</summary>
        public ExcelWorksheet this[string name]
        {
            get
            {
                OfficeOpenXml.ExcelWorksheet sheet = sheets[name];
                return sheet == null ? null : new ExcelWorksheet(sheet);
            }
        }

        public ExcelWorksheet Add(string name)
        {
            return new ExcelWorksheet(sheets.Add(name));
        }

        public bool Contains(string name)
        {
            return sheets[name] != null;
        }

        public void Remove(string name)
        {
            sheets.Delete(name);
        }

        /// <summary>
        /// Walks a list of the sheets taken when the loop starts, so sheets may be renamed inside it.
        /// </summary>
        public IEnumerator<ExcelWorksheet> GetEnumerator()
        {
            return sheets.Select(s => new ExcelWorksheet(s)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ExcelWorksheet
    {
        internal readonly OfficeOpenXml.ExcelWorksheet Sheet;

        internal ExcelWorksheet(OfficeOpenXml.ExcelWorksheet sheet)
        {
            Sheet = sheet;
        }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        /// <summary>All the cells of the sheet.</summary>
        public CellRange Cells
        {
            get { return new CellRange(Sheet, 0, 0, ExcelPackage.MaxRows - 1, ExcelPackage.MaxColumns - 1); }
        }

        public ExcelRowCollection Rows
        {
            get { return new ExcelRowCollection(Sheet); }
        }

        public ExcelColumnCollection Columns
        {
            get { return new ExcelColumnCollection(Sheet); }
        }

        public WorksheetPanes Panes
        {
            set
            {
                // Frozen panes: xSplit columns and ySplit rows stay in view; the first scrolling cell
                // is the one just past them.
                Sheet.View.FreezePanes(value.RowSplit + 1, value.ColumnSplit + 1);
            }
        }

        /// <summary>
        /// The rectangle from the first to the last used row and column, or null on an empty sheet.
        /// With ignoreCellsWithoutValue, cells that hold only formatting do not count as used.
        /// </summary>
        public CellRange GetUsedCellRange(bool ignoreCellsWithoutValue)
        {
            if (!ignoreCellsWithoutValue)
            {
                ExcelAddressBase dimension = Sheet.Dimension;
                return dimension == null
                    ? null
                    : new CellRange(Sheet, dimension.Start.Row - 1, dimension.Start.Column - 1, dimension.End.Row - 1, dimension.End.Column - 1);
            }

            List<ExcelCell> used = Cells.ToList();
            if (used.Count == 0)
            {
                return null;
            }
            return new CellRange(Sheet,
                used.Min(c => c.Row.Index), used.Min(c => c.Column.Index),
                used.Max(c => c.Row.Index), used.Max(c => c.Column.Index));
        }
    }

    public sealed class WorksheetPanes
    {
        /// <param name="state">Only Frozen is used.</param>
        /// <param name="xSplit">Number of columns kept in view.</param>
        /// <param name="ySplit">Number of rows kept in view.</param>
        /// <param name="topLeftCell">First cell of the scrolling pane; EPPlus derives it from the splits.</param>
        /// <param name="activePane">Pane with the focus; EPPlus derives it from the splits.</param>
        public WorksheetPanes(PanesState state, int xSplit, int ySplit, string topLeftCell, PanePosition activePane)
        {
            ColumnSplit = xSplit;
            RowSplit = ySplit;
        }

        internal int ColumnSplit { get; }

        internal int RowSplit { get; }
    }
}
