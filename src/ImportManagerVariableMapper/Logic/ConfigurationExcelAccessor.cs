using ImportManagerVariableMapper.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using GemBox.Spreadsheet;
using System.Data;
using System.Windows;
using System.ServiceModel;

namespace ImportManagerVariableMapper.Logic
{
    /// <summary>
    /// Implementation of IConfigurationAccessor that uses a spreadsheet to store the configuration data.
    /// Connection information for the importmanager database is still required, so that variables can be
    /// validated before applying them.
    /// </summary>
    public partial class ConfigurationExcelAccessor : BaseConfigurationAccessor
    {
        // private member variables
        #region Private Member Variables
        private string _filepath;
        /// <summary>
        /// Held open for the accessor's lifetime. PersistMappings writes its edits into this
        /// in-memory workbook and saves it back to _filepath.
        /// </summary>
        private ExcelFile _file;
        private ExcelWorksheet _sheet;
        #endregion

        // public interface
        #region Public Interface

        public ConfigurationExcelAccessor(string dbConnectionString, string spreadsheetFilepath) : base(dbConnectionString)
        {
            // this should be updated annually, as GemBox is licensed by year
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            // load the spreadsheet
            _filepath = spreadsheetFilepath;
            // The workbook is loaded once here, so a missing or unreadable file fails construction
            // rather than a later call.
            _file = ExcelFile.Load(_filepath);
            // Must match the tab name SaveToNewSpreadsheet creates, so a file exported by that
            // method can be opened by this accessor.
            _sheet = _file.Worksheets["Variables"];
        }

        /// <summary>
        /// Writes each variable's row into the loaded sheet, then saves the whole workbook to the
        /// same path it was loaded from.
        /// </summary>
        public override void PersistMappings(List<SourceVariable> variables)
        {
            // start by expanding any merged variables, so that they are stored separately within the spreadsheet
            List<SourceVariable> expanded = ExpandMergedVariables(variables);

            foreach (SourceVariable variable in expanded)
            {
                var matchingRow = FindMappingRow(variable);
                if (matchingRow < 0)
                {
                    // not yet in the sheet, so append it after the last used row
                    matchingRow = _sheet.GetUsedCellRange(true).Height;
                }
                // Every row written here is flagged "True" in the Was Modified column, whether or
                // not its values differ from what was there.
                SetRowValue(variable, _sheet, matchingRow, true);
            }

            // A failed save is shown to the user instead of thrown. The edits stay in the
            // in-memory workbook, so a later successful save includes them.
            try
            {
                _file.Save(_filepath);
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not save changes. Make sure you do not have the spreadsheet open in another program." + Environment.NewLine + e.Message);
            }
        }

        public override List<SourceVariablePremappingConflict> LoadPremappingConflicts()
        {
            throw new NotSupportedException();
        }
        #endregion

        // private methods
        #region Private Methods
        
        /// <summary>
        /// Searches the configuration spreadsheet for the row with the specified combination of Variable Id and Source System.
        /// If the variable is not found, -1 is returned.
        /// </summary>
        /// <param name="input">SourceVariable we want to find.</param>
        private int FindMappingRow(SourceVariable input)
        {
            // Row 0 holds the headers, so scanning starts at 1. With a header and three data rows
            // the used range height is 4, and rows 1 to 3 are checked.
            int rowTotal = _sheet.GetUsedCellRange(true).Height;
            for (int rowIndex = 1; rowIndex < rowTotal; rowIndex++)
            {
                // Cells are compared by their string forms, so the numeric instance id in column 1
                // is matched through ToString. All five key columns must agree, and the first
                // matching row wins.
                if (_sheet.Cells[rowIndex, 0].Value.ToString() == input.Type.Name &&
                    _sheet.Cells[rowIndex, 1].Value.ToString() == input.Organization.Instance.Id.ToString() &&
                    _sheet.Cells[rowIndex, 2].Value.ToString() == input.SourceSystem &&
                    _sheet.Cells[rowIndex, 3].Value.ToString() == input.Organization.Name &&
                    _sheet.Cells[rowIndex, 4].Value.ToString() == input.Id)
                {
                    return rowIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Saves the given variable information to the specified row in the given worksheet
        /// </summary>
        /// <param name="input">Variable to save</param>
        /// <param name="sheet">Worksheet to save to</param>
        /// <param name="rowIndex">Row to save at</param>
        /// <param name="wasModified">If true, the variable will be marked as new or changed when the worksheet is saved.</param>
        private static void SetRowValue(SourceVariable input, ExcelWorksheet sheet, int rowIndex, bool wasModified = false)
        {
            // Column order must stay in step with the headers in SaveToNewSpreadsheet and with the
            // five key columns FindMappingRow compares.
            sheet.Cells[rowIndex, 0].Value = input.Type.Name;
            sheet.Cells[rowIndex, 1].Value = input.Organization.Instance.Id;
            sheet.Cells[rowIndex, 2].Value = input.SourceSystem;
            sheet.Cells[rowIndex, 3].Value = input.Organization.Name;
            sheet.Cells[rowIndex, 4].Value = input.Id;
            sheet.Cells[rowIndex, 5].Value = input.Name;
            sheet.Cells[rowIndex, 6].Value = input.Count;
            sheet.Cells[rowIndex, 7].Value = input.MappedAs.Id;
            sheet.Cells[rowIndex, 8].Value = input.MappedAs.Name;
            // Stored as the text "True" or "False".
            sheet.Cells[rowIndex, 9].Value = wasModified.ToString();
        }

        /// <summary>
        /// Saves the given list of variables to a new Excel spreadsheet at the specified filepath.
        /// Overwrites any file that already exists at that location.
        /// </summary>
        /// <param name="variablesToExport">Variables to save.</param>
        /// <param name="filepath">Location of the spreadsheet.</param>
        public static void SaveToNewSpreadsheet(List<SourceVariable> variablesToExport, string filepath)
        {
            // make sure the license is set before we attempt to create the file or we'll get an exception
            GemBox.Spreadsheet.SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            // create a new single-tab spreadsheet
            ExcelFile workbook = new ExcelFile();
            workbook.Worksheets.Add("Variables");
            ExcelWorksheet sheet = workbook.Worksheets["Variables"];

            // add in headers
            sheet.Cells[0, 0].Value = "Mapping Type Name";
            sheet.Cells[0, 1].Value = "Instance Id";
            sheet.Cells[0, 2].Value = "Source System";
            sheet.Cells[0, 3].Value = "Organization";
            sheet.Cells[0, 4].Value = "Variable Id";
            sheet.Cells[0, 5].Value = "Variable Name";
            sheet.Cells[0, 6].Value = "Row Count";
            sheet.Cells[0, 7].Value = "CYVAVIK Concept ID";
            sheet.Cells[0, 8].Value = "CYVAVIK Concept Name";
            sheet.Cells[0, 9].Value = "Was Modified";

            // expand any merged variables
            List<SourceVariable> expanded = ExpandMergedVariables(variablesToExport);

            for (int i = 0; i < expanded.Count; i++)
            {
                // Data starts at row 1 because row 0 holds the headers.
                SetRowValue(expanded[i], sheet, i + 1, false);
            }

            // format columns
            sheet.Columns[0].Width = 9216; // type
            sheet.Columns[1].Width = 3584; // instance id
            sheet.Columns[2].Width = 3584; // source system
            sheet.Columns[3].Width = 8960; // org name
            sheet.Columns[4].Width = 7680; // variable id
            sheet.Columns[5].Width = 15360; // variable name
            sheet.Columns[6].Width = 2560; // row count
            sheet.Columns[7].Width = 4608; // CYVAVIK concept id
            sheet.Columns[8].Width = 15360; // CYVAVIK concept name
            sheet.Columns[9].Width = 4608; // Was modified

            // set header row to be bold
            CellRange headerRange = sheet.Cells.GetSubrangeAbsolute(0, 0, 0, 9);
            headerRange.Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Thin);
            headerRange.Style.Font.Weight = ExcelFont.BoldWeight;

            // sort to ensure consistency
            sheet.Cells.GetSubrangeAbsolute(1, 0, expanded.Count, 9).Sort(true).By(0).By(1).By(5, true).Apply();

            // save the resulting spreadsheet
            workbook.Save(filepath);
        }

        /// <summary>
        /// Saves the given datatble to a new Excel spreadsheet at the spreadsheet, and adds formatting so that it is human-readable.
        /// </summary>
        /// <param name="input">Table to save.</param>
        /// <param name="filepath">Location of the spreadsheet</param>
        public static void SaveToNewSpreadsheet(DataTable input, string filepath)
        {
            // make sure the license is set before we attempt to create the file or we'll get an exception
            GemBox.Spreadsheet.SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            // create a new single-tab spreadsheet
            ExcelFile workbook = new ExcelFile();
            workbook.Worksheets.Add("Variables");
            ExcelWorksheet sheet = workbook.Worksheets["Variables"];

            // add in headers
            for (int i = 0; i < input.Columns.Count; i++)
            {
                // Underscores become spaces, so a column named Row_Count is headed "Row Count".
                sheet.Cells[0, i].Value = input.Columns[i].ColumnName.Replace('_', ' ');
            }

            // load the cells
            for (int row = 0; row < input.Rows.Count; row++)
            {
                for (int column = 0; column < input.Columns.Count; column++)
                {
                    // Date columns keep a typed value so the cell stays a date. A DBNull value
                    // fails the as-cast and leaves the cell empty. Every other type is written as
                    // text.
                    if (input.Columns[column].DataType == typeof(DateTime))
                    {
                        // this handles dates with no time
                        sheet.Cells[row + 1, column].Value = input.Rows[row][column] as DateTime?;
                    }
                    else
                    {
                        sheet.Cells[row + 1, column].Value = input.Rows[row][column].ToString();
                    }
                }
            }

            // widen the first ten columns so we have something readable
            for (int i = 0; i < 10; i++)
            {
                // Always ten columns, whatever the table's width. 5120 is about 20 characters.
                sheet.Columns[i].Width = 5120;
            }

            // set header row to be bold
            CellRange headerRange = sheet.Cells.GetSubrangeAbsolute(0, 0, 0, input.Columns.Count);
            headerRange.Style.Borders.SetBorders(MultipleBorders.Bottom, SpreadsheetColor.FromArgb(0, 0, 0), LineStyle.Thin);
            headerRange.Style.Font.Weight = ExcelFont.BoldWeight;

            // save the resulting spreadsheet
            workbook.Save(filepath);
        }

        /// <summary>
        /// Builds one organization per name, ignoring case, and rebuilds _organizationCache from
        /// scratch on every call. The instance id cell must parse as an integer, or int.Parse
        /// throws.
        /// </summary>
        public override List<SourceOrganization> GetAvailableOrganizations()
        {
            List<SourceOrganization> orgs = new List<SourceOrganization>();
            List<SourceInstance> instances = new List<SourceInstance>();

            _organizationCache = new Dictionary<string, SourceOrganization>();

            int rowTotal = _sheet.GetUsedCellRange(true).Height;
            for (int rowIndex = 1; rowIndex < rowTotal; rowIndex++)
            {
                string orgName = _sheet.Cells[rowIndex, 3].Value.ToString();
                int InstanceId = int.Parse(_sheet.Cells[rowIndex, 1].Value.ToString());

                // The lowered name is the key, so "North" and "north" become one organization
                // named after the first row seen. Later rows for that name are skipped even if
                // their instance id differs.
                if (!_organizationCache.ContainsKey(orgName.ToLower()))
                {
                    SourceOrganization org = new SourceOrganization();
                    org.Id = orgName.ToLower();
                    org.Name = orgName;
                    string InstanceName = InstanceId.ToString();
                    // Organizations with different names but the same instance id share one
                    // SourceInstance object.
                    SourceInstance instance = instances.Find(x => x.Id == InstanceId);
                    if (instance == null)
                    {
                        instance = new SourceInstance();
                        instance.Id = InstanceId;
                        instance.Name = InstanceName;
                        instances.Add(instance);
                    }
                    org.Instance = instance;
                    orgs.Add(org);
                    _organizationCache.Add(org.Id, org);
                }
            }

            return orgs;
        }

        /// <summary>
        /// One entry per sheet row after the header, in sheet order.
        /// </summary>
        public override List<SourceVariable> GetSourceVariables()
        {
            List<SourceVariable> returnValue = new List<SourceVariable>();

            int rowTotal = _sheet.GetUsedCellRange(true).Height;
            for (int rowIndex = 1; rowIndex < rowTotal; rowIndex++)
            {
                SourceVariable row = ReadRowValue(_sheet, rowIndex);
                returnValue.Add(row);
            }

            return returnValue;
        }

        public override DataTable LoadSampleData(SourceVariable input, bool fastMode)
        {
            return null;
        }

        public override DataTable LoadMappingHistory(SourceInstance instance)
        {
            return null;
        }
        #endregion
    }
}
