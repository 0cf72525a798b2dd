/*
 * Exercises the batch MRN lookup view model's private workbook helpers through reflection. An
 * in-memory GemBox sheet with a header row and a case-ID column is searched by header to find the
 * column, then the IDs under that header are collected into the view model's own table.
 */
using BrideBex.BatchMRNLookup;
using BrideBex.ConnectionManagement;
using GemBox.Spreadsheet;
using System;
using System.Data;
using System.Reflection;
using Xunit;

namespace BrideBex.Tests
{
    public class BatchMRNLookupTests
    {
        static MainWindow_ViewModel NewViewModel()
        {
            return new MainWindow_ViewModel(new CyvavikConnection { Server = "localhost", Database = "CYVAVIK" });
        }

        /// <summary>
        /// Rethrowing the inner exception lets a failure inside the invoked method surface as its
        /// own exception type, not as TargetInvocationException.
        /// </summary>
        static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void WorkbookCaseIdsAreFoundUnderTheirHeaderAndFoldedWhateverTheirCase()
        {
            Guid id = Guid.NewGuid();
            ExcelFile file = new ExcelFile();
            ExcelWorksheet sheet = file.Worksheets.Add("Sheet1");
            sheet.Cells[0, 0].Value = "Name";
            sheet.Cells[0, 1].Value = "CYVAVIK_Case_ID";
            sheet.Cells[1, 1].Value = id.ToString().ToLower();
            sheet.Cells[2, 1].Value = id.ToString().ToUpper();
            sheet.Cells[3, 1].Value = "not an id";
            sheet.Cells[4, 1].Value = Guid.NewGuid().ToString();

            MainWindow_ViewModel vm = NewViewModel();
            int column = (int)Call(vm, "GetColumnIndex", sheet, "CYVAVIK_Case_ID");
            Assert.Equal(1, column);
            // The header search is case-sensitive, so the lower-cased header finds no column.
            Assert.Equal(-1, (int)Call(vm, "GetColumnIndex", sheet, "cyvavik_case_id"));

            DataTable ids = (DataTable)Call(vm, "CreateDataTable");
            Call(vm, "GetCaseIDs", sheet, column, ids);
            // There are two rows because the lower- and upper-case forms of one Guid fold to a
            // single key, the non-GUID text is left out, and the other Guid is kept.
            Assert.Equal(2, ids.Rows.Count);
            Assert.True(ids.Rows.Contains(id));
        }
    }
}
