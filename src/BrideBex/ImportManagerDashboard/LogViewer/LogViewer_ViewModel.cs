using System.Collections.Generic;
using System.Reflection;
using GemBox.Spreadsheet;

namespace BrideBex.ImportManagerDashboard.LogViewer
{
    /// <summary>
    /// Logs tab: the filters, and the export of the four logs to one workbook.
    /// </summary>
    class LogViewer_ViewModel
    {
        public LogFilters Filters { get; set; }

        public LogViewer_ViewModel()
        {
            Filters = new LogFilters();
        }

        /// <summary>
        /// Writes the full (not sampled) import, consume, handoff and queue logs under the current
        /// filters, one sheet each, and saves the workbook to fileName.
        /// </summary>
        public void ExportLogs(string fileName)
        {
            ExcelFile workbook = new ExcelFile();
            WriteSheet(workbook, "Import Log", DBAccessor.GetImportLog(Filters, false));
            WriteSheet(workbook, "Consume Log", DBAccessor.GetConsumeLog(Filters, false));
            WriteSheet(workbook, "Handoff Log", DBAccessor.GetHandoffLog(Filters, false));
            WriteSheet(workbook, "Handoff Queue", DBAccessor.GetHandoffQueue(Filters, false));
            workbook.Save(fileName);
        }

        /// <summary>
        /// A header row of the entry's property names, then one row per entry.
        /// </summary>
        static void WriteSheet<T>(ExcelFile workbook, string sheetName, IEnumerable<T> entries)
        {
            ExcelWorksheet sheet = workbook.Worksheets.Add(sheetName);
            PropertyInfo[] properties = typeof(T).GetProperties();
            for (int c = 0; c < properties.Length; c++)
            {
                sheet.Cells[0, c].Value = properties[c].Name;
            }
            int row = 1;
            foreach (T entry in entries)
            {
                for (int c = 0; c < properties.Length; c++)
                {
                    sheet.Cells[row, c].Value = properties[c].GetValue(entry);
                }
                row++;
            }
            for (int c = 0; c < properties.Length; c++)
            {
                sheet.Columns[c].AutoFit();
            }
        }
    }
}
