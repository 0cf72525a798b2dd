using ImportManagerVariableMapper.Data;
using GemBox.Spreadsheet;

namespace ImportManagerVariableMapper.Logic
{
    public partial class ConfigurationExcelAccessor
    {
        /// <summary>
        /// Reads a row written by SetRowValue. The organization comes from _organizationCache, so
        /// GetAvailableOrganizations must run first, and the mapping type is matched by name. A "True"
        /// in the Was Modified column enables the row for import.
        /// </summary>
        private SourceVariable ReadRowValue(ExcelWorksheet sheet, int rowIndex)
        {
            string typeName = sheet.Cells[rowIndex, 0].StringValue;
            var variable = new SourceVariable();
            variable.Type = GetMappingTypes().Find(x => x.Name == typeName);
            variable.SourceSystem = sheet.Cells[rowIndex, 2].StringValue;
            variable.Organization = _organizationCache[sheet.Cells[rowIndex, 3].StringValue.ToLower()];
            variable.Id = sheet.Cells[rowIndex, 4].StringValue;
            variable.Name = sheet.Cells[rowIndex, 5].StringValue;
            variable.Count = int.Parse(sheet.Cells[rowIndex, 6].StringValue);
            variable.MappedAs = FindConcept(int.Parse(sheet.Cells[rowIndex, 7].StringValue), sheet.Cells[rowIndex, 8].StringValue);
            variable.ImportEnabled = sheet.Cells[rowIndex, 9].StringValue == "True";
            return variable;
        }
    }
}
