/*
 * Checks the STS and NSQIP registry import code with neither a database nor a window. New and Call
 * reach types and members of the assembly holding CyvavikConnection by reflection, whatever their
 * visibility, and Get reads fields or properties up the base-class chain. Accessors are built on
 * NoServer, so their buffering into DataTables can be checked and Flush shown to fail. View models
 * are created without their constructors and driven through their methods and event handlers.
 */
using BrideBex.ConnectionManagement;
using BrideBex.NSQIP;
using GemBox.Spreadsheet;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace BrideBex.Tests
{
    public class RegistryImportTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly Suite = typeof(CyvavikConnection).Assembly;
        // Nothing listens here, so SqlClient fails at once.
        private const string NoServer = "Data Source=127.0.0.1,1;Initial Catalog=CYVAVIK;User ID=u;Password=p;Connect Timeout=1";

        private static object New(string type, params object[] args)
        {
            // Looks up the type by full name, throwing if it is absent, and calls the constructor
            // matching args whatever its visibility.
            return Activator.CreateInstance(Suite.GetType(type, true), Any, null, args, null);
        }

        private static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Invoke wraps whatever the method throws in TargetInvocationException; rethrowing
                // the inner exception lets Assert.Throws see ArgumentException or SqlException
                // itself.
                return target.GetType().GetMethod(method, Any).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static T Get<T>(object target, string name)
        {
            // Walks from the runtime type through its bases with DeclaredOnly, because a private
            // member declared on a base class is not found through the derived type. At each level
            // a field is tried before a property; when no level has either, MissingMemberException
            // is thrown.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target);
                PropertyInfo property = t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
                if (property != null)
                    return (T)property.GetValue(target);
            }
            throw new MissingMemberException(name);
        }

        [Fact]
        public void RegistryMetadata_ExtractsDocumentsAndColumnsByTheirFlags()
        {
            foreach (string type in new[] { "BrideBex.RegistryImport.RegistryMetadata", "BrideBex.STS.RegistryMetadata" })
            {
                // Constructor arguments are an id, the document name and two flags. With the first
                // flag false nothing is extracted, not even a column added with true.
                object excluded = New(type, 1m, "Main", false, true);
                Call(excluded, "AddColumn", "RecordID", true);
                Assert.False((bool)Call(excluded, "ExtractDocument"));
                Assert.False((bool)Call(excluded, "ExtractColumn", "RecordID"));

                // With the first flag true a listed column follows its own flag, and an unlisted
                // column is extracted only when the second flag is also true, as the 3m document
                // shows.
                object sent = New(type, 2m, "Main", true, false);
                Call(sent, "AddColumn", "RecordID", true);
                Call(sent, "AddColumn", "SSN", false);
                Assert.True((bool)Call(sent, "ExtractDocument"));
                Assert.True((bool)Call(sent, "ExtractColumn", "RecordID"));
                Assert.False((bool)Call(sent, "ExtractColumn", "SSN"));
                Assert.False((bool)Call(sent, "ExtractColumn", "Unlisted"));
                Assert.True((bool)Call(New(type, 3m, "Main", true, true), "ExtractColumn", "Unlisted"));
                // A column name added twice throws.
                Assert.Throws<ArgumentException>(() => Call(sent, "AddColumn", "SSN", true));
            }

            // The NSQIP document follows the same rules.
            RegistryDocument document = new RegistryDocument(4m, "formdetails", true, false);
            document.AddColumn("Age", true);
            Assert.True(document.ExtractColumn("Age"));
            Assert.False(document.ExtractColumn("Sex"));
            // The first flag false blocks a column here as well, whatever the second flag says.
            Assert.False(new RegistryDocument(5m, "formdetails", false, true).ExtractColumn("Age"));
        }

        [Fact]
        public void StsColumnNamesIgnoreCase_TheBaseMetadataDoesNot()
        {
            // The STS metadata compares column names ignoring case, so SURGDT finds SurgDt and
            // surgdt is a duplicate; the base metadata compares them exactly.
            object sts = New("BrideBex.STS.RegistryMetadata", 1m, "Main", true, false);
            Call(sts, "AddColumn", "SurgDt", true);
            Assert.True((bool)Call(sts, "ExtractColumn", "SURGDT"));
            Assert.Throws<ArgumentException>(() => Call(sts, "AddColumn", "surgdt", false));

            object plain = New("BrideBex.RegistryImport.RegistryMetadata", 1m, "Main", true, false);
            Call(plain, "AddColumn", "SurgDt", true);
            Assert.False((bool)Call(plain, "ExtractColumn", "SURGDT"));
        }

        [Fact]
        public void StsAccessor_PrefixesStoredCasesWithTheSite_AndKnowsRawCaseIds()
        {
            // Arguments are registry id 2, the connection string, the document, the column and
            // "7", which is joined to each stored case id with a dot. Construction and buffering
            // both succeed against NoServer.
            object accessor = New("BrideBex.STS.DBAccessor", 2, NoServer, "Main", "SurgDt", "7");
            // AddRecord takes case id, patient id and identifier type; InsertData takes case id,
            // document, column, description, value, value description and row number.
            Call(accessor, "AddRecord", "123", "000-12-3456", 1);
            Call(accessor, "InsertData", "123", "Main", "SurgDt", null, "2020-01-31", null, null);

            DataRow caseRow = Get<DataTable>(accessor, "casesToInsert").Rows.Cast<DataRow>().Single();
            Assert.Equal("7.123", caseRow["Registry_Case_ID"]);
            Assert.Equal("000-12-3456", caseRow["Registry_Patient_ID"]);
            Assert.Equal(1, caseRow["CYVAVIK_Registry_Identifier_Type"]);
            // The integer registry id is stored as a decimal.
            Assert.Equal(2m, caseRow["CYVAVIK_Registry_ID"]);
            Assert.Equal("7.123", Get<DataTable>(accessor, "dataToInsert").Rows[0]["Registry_Case_ID"]);

            // The external file is filtered on the raw ID, not the stored one.
            Assert.True((bool)Call(accessor, "ContainsCase", "123"));
            Assert.False((bool)Call(accessor, "ContainsCase", "7.123"));
            Assert.False((bool)Call(accessor, "ContainsCase", "124"));
        }

        [Fact]
        public void Accessor_BuffersCasesAndValuesUntilFlush_AndKeepsThemWhenTheWriteFails()
        {
            // The plain accessor takes no prefix, so the case id 55 is stored as given.
            object accessor = New("BrideBex.RegistryImport.DBAccessor", 3, NoServer, "Main", "SurgDt");
            Call(accessor, "AddRecord", "55", "MRN9", 0);
            Call(accessor, "InsertData", "55", "Main", "Age", "Age at surgery", "61", null, null);
            // A value given a row number goes to the details table; a value without one goes to
            // dataToInsert.
            Call(accessor, "InsertData", "55", "External", "Drug", null, "Heparin", "anticoagulant", 4);

            DataTable cases = Get<DataTable>(accessor, "casesToInsert");
            DataTable values = Get<DataTable>(accessor, "dataToInsert");
            DataTable details = Get<DataTable>(accessor, "dataDetailsToInsert");
            // The values table carries its destination table name and these eight columns in this
            // order.
            Assert.Equal("dbo.Registry_CaseInfo", values.TableName);
            Assert.Equal(new[] { "CYVAVIK_Registry_ID", "Registry_Case_ID", "Document_Base_Name", "Column_Name", "Column_Description", "Value_Original", "Value_Scrubbed", "Value_Description" },
                values.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(1, cases.Rows.Count);

            DataRow value = values.Rows.Cast<DataRow>().Single();
            Assert.Equal("61", value["Value_Original"]);
            // The scrubbed column holds the same text as the original.
            Assert.Equal("61", value["Value_Scrubbed"]);
            Assert.Equal("Age at surgery", value["Column_Description"]);

            // A row number sends the value to the details table, stored as text.
            DataRow detail = details.Rows.Cast<DataRow>().Single();
            Assert.Equal("4", detail["Row_Num"]);
            Assert.Equal("anticoagulant", detail["Value_Description"]);

            // Flush fails on NoServer, and afterwards each of the three tables still holds its one
            // buffered row.
            Assert.Throws<SqlException>(() => Call(accessor, "Flush"));
            Assert.Equal(1, cases.Rows.Count);
            Assert.Equal(1, values.Rows.Count);
            Assert.Equal(1, details.Rows.Count);
        }

        [Fact]
        public void NsqipWorkbookIsStandardizedAndSavedOverTheSource()
        {
            // A unique temp file, which the finally block deletes even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                ExcelFile source = new ExcelFile();
                // The source has a text sheet, a main sheet with a title in row 0 and the header
                // in row 2, and two repeat-group sheets; the contact sheet's name is 31
                // characters, Excel's sheet-name limit.
                source.Worksheets.Add("Text Area").Cells[0, 0].Value = "Notes";
                ExcelWorksheet main = source.Worksheets.Add("Main Data");
                main.Cells[0, 0].Value = "NSQIP report";
                string[] header = { "CASE_ID", "Facility_Display_ID", "LMRN", "Age", "Sex" };
                for (int i = 0; i < header.Length; i++)
                {
                    main.Cells[2, i].Value = header[i];
                    main.Cells[3, i].Value = "v" + i;
                }
                ExcelWorksheet contacts = source.Worksheets.Add("Patient Contact Management Repe");
                contacts.Cells[0, 0].Value = "Patient ID";
                source.Worksheets.Add("Other Procedures Repeat Group").Cells[0, 0].Value = "Case_ID";
                source.Save(path);

                // Without the constructor, the Workbook field that StandardizeWorkbook works on is
                // set by hand.
                object viewModel = FormatterServices.GetUninitializedObject(typeof(RegistryDocument).Assembly.GetType("BrideBex.NSQIP.ProgressWindow_ViewModel", true));
                viewModel.GetType().GetField("Workbook", Any).SetValue(viewModel, ExcelFile.Load(path));
                Call(viewModel, "StandardizeWorkbook", path);

                ExcelFile saved = ExcelFile.Load(path);
                // Standardizing drops the text sheet, renames the other three and saves over the
                // source path, so reloading the file shows the result.
                Assert.Equal(new[] { "formdetails", "Patient_Contact_Management.csv", "otherproceduresrepeatgroup" }, saved.Worksheets.Select(w => w.Name));
                ExcelWorksheet details = saved.Worksheets["formdetails"];
                // The header row moves to row 0 and the rows above it are gone; CASE_ID,
                // Facility_Display_ID and LMRN get new names, other headers stay, and the data row
                // follows at once.
                Assert.Equal(new[] { "CASE ID", "FACILITY ID", "MRN/IDN", "Age", "Sex" }, details.Rows[0].AllocatedCells.Select(c => c.StringValue));
                Assert.Equal("v0", details.Cells[1, 0].Value);
                Assert.Equal("MRN/IDN", saved.Worksheets["Patient_Contact_Management.csv"].Cells[0, 0].Value);
                Assert.Equal("CASE ID", saved.Worksheets["otherproceduresrepeatgroup"].Cells[0, 0].Value);

                int row, column;
                // The renamed MRN column keeps its original index 2.
                details.Rows[0].Cells.FindText("MRN/IDN", out row, out column);
                Assert.Equal(2, column);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StsProgress_AddsRowReports_TakesStepTexts_AndEndsCancelledRunsAsCancelled()
        {
            // Only the properties set here have values; the constructor does not run.
            object viewModel = FormatterServices.GetUninitializedObject(Suite.GetType("BrideBex.STS.ProgressWindow_ViewModel", true));
            viewModel.GetType().GetProperty("TotalRows").SetValue(viewModel, 20);
            viewModel.GetType().GetProperty("CurrentlyProcessing").SetValue(viewModel, true);

            // ProgressPercentage is read as a count of rows finished since the last report, not a
            // percentage: 5 then 3 give CurrentRow 8 of 20.
            Call(viewModel, "FileProcessor_ProgressChanged", null, new ProgressChangedEventArgs(5, null));
            Call(viewModel, "FileProcessor_ProgressChanged", null, new ProgressChangedEventArgs(3, null));
            Assert.Equal(8, Get<int>(viewModel, "CurrentRow"));
            // A report of zero rows with a text as user state changes only the step text.
            Call(viewModel, "FileProcessor_ProgressChanged", null, new ProgressChangedEventArgs(0, "Performing patient matching"));
            Assert.Equal(8, Get<int>(viewModel, "CurrentRow"));
            Assert.Equal("Performing patient matching", Get<string>(viewModel, "CurrentStep"));

            // The third argument marks the run cancelled: the step reads Cancelled, the row count
            // stays 8 and the run counts as finished.
            Call(viewModel, "FileProcessor_RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(null, null, true));
            Assert.Equal("Cancelled", Get<string>(viewModel, "CurrentStep"));
            Assert.Equal(8, Get<int>(viewModel, "CurrentRow"));
            Assert.False(Get<bool>(viewModel, "CurrentlyProcessing"));
            Assert.True(Get<bool>(viewModel, "ProcessingFinished"));
        }
    }
}
