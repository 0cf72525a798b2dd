/*
 * Adds MRNs to an Excel workbook for a set of case GUIDs and saves it with a password. In new-file
 * mode the GUIDs come from free text in CyvavikCaseIDs and go into a fresh sheet. In existing-file
 * mode each sheet of a loaded workbook is searched for a CYVAVIK_Case_ID header column. Either way
 * the distinct GUIDs are gathered in a keyed DataTable and passed to DBAccessor.GetMRNs, and the
 * returned GUID and MRN pairs are written back. The mode flags choose the branch both when loading
 * and, through fileLocation, when saving.
 */
using GemBox.Spreadsheet;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace BrideBex.BatchMRNLookup
{
    public class MainWindow_ViewModel:INotifyPropertyChanged
    {
        private DBAccessor dbAccessor;

        /// <summary>
        /// Matches the 8-4-4-4-12 hex GUID layout in either letter case. It is unanchored, so GUIDs
        /// are found anywhere inside surrounding text.
        /// </summary>
        public readonly string GuidRegEx = "[a-f0-9A-F]{8}-[a-f0-9A-F]{4}-[a-f0-9A-F]{4}-[a-f0-9A-F]{4}-[a-f0-9A-F]{12}";

        private bool useExistingFile;
        public bool UseExistingFile
        {
            get
            {
                return (useExistingFile);
            }
            set
            {
                if (useExistingFile != value)
                {
                    useExistingFile = value;
                    RaisePropertyChanged("UseExistingFile");
                }
            }
        }

        public bool GenerateNewFile
        {
            get;
            set;
        }

        private string existingFilename;
        public string ExistingFilename
        {
            get
            {
                if (existingFilename == null)
                {
                    existingFilename = "";
                }
                return (existingFilename);
            }
            set
            {
                if (existingFilename != value)
                {
                    existingFilename = value;
                    RaisePropertyChanged("ExistingFilename");
                }
            }
        }

        private string newFilename;
        public string NewFilename
        {
            get
            {
                if (newFilename == null)
                {
                    newFilename = "";
                }
                return (newFilename);
            }
            set
            {
                if (newFilename != value)
                {
                    newFilename = value;
                    RaisePropertyChanged("NewFilename");
                }
            }
        }

        /// <summary>
        /// Save target. GenerateNewFile takes precedence over UseExistingFile, matching the branch
        /// order in GenerateSpreadsheet; with neither set it is null.
        /// </summary>
        private string fileLocation
        {
            get
            {
                if (GenerateNewFile)
                {
                    return (NewFilename);
                }
                else if(UseExistingFile)
                {
                    return (ExistingFilename);
                }
                else
                {
                    return (null);
                }
            }
        }

        private string cyvavikCaseIDs;
        public string CyvavikCaseIDs
        {
            get
            {
                if (cyvavikCaseIDs == null)
                {
                    cyvavikCaseIDs = "";
                }
                return (cyvavikCaseIDs);
            }
            set
            {
                cyvavikCaseIDs = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public MainWindow_ViewModel(ConnectionManagement.CyvavikConnection connection)
        {
            dbAccessor = new DBAccessor(connection);

            // Set through the property so the view is notified; the form starts in existing-file
            // mode.
            UseExistingFile = true;

            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");
        }

        /// <summary>
        /// Loads or creates the workbook, fills it, then saves it to fileLocation with the password
        /// as the xlsx password. A failed load or a failed save is logged, reported in a message
        /// box and ends the method, so no success message follows.
        /// </summary>
        public void GenerateSpreadsheet(SecureString password)
        {
            ExcelFile spreadsheet = null;
            if (GenerateNewFile)
            {
                spreadsheet = new ExcelFile();
            }
            else if (UseExistingFile)
            {
                try
                {
                    spreadsheet = ExcelFile.Load(ExistingFilename);
                }
                catch (Exception e)
                {
                    CyvavikLogging.LogEvent("Error while opening spreadsheet.", LogEventSeverity.Error, e, "BatchMRNLookup");
                    MessageBox.Show("Error while opening spreadsheet. Please ensure that this spreadsheet is not already encrypted (password protected).", "Process Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            if (GenerateNewFile)
            {
                ExcelWorksheet worksheet = spreadsheet.Worksheets.Add("Sheet1");
                ProcessWorksheet(worksheet);
            }
            // Every worksheet is visited. A sheet with no CYVAVIK_Case_ID header is left as it
            // was, because ProcessWorksheet returns early.
            if (UseExistingFile)
            {
                foreach (ExcelWorksheet worksheet in spreadsheet.Worksheets)
                {
                    ProcessWorksheet(worksheet);
                }
            }

            try
            {
                XlsxSaveOptions SaveOptions = new XlsxSaveOptions();
                // The secure password becomes a plain string only here, because the save options
                // take a string.
                SaveOptions.Password = password.ConvertToUnsecureString();
                spreadsheet.Save(fileLocation, SaveOptions);
            }
            catch (Exception e)
            {
                CyvavikLogging.LogEvent("Error while saving spreadsheet.", LogEventSeverity.Error, e, "BatchMRNLookup");
                MessageBox.Show("Error while saving spreadsheet. Please ensure that this spreadsheet is not open in another program and try again.", "Process Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("MRNs added to spreadsheet located at " + fileLocation, "Process Complete");
        }

        /// <summary>
        /// New-file mode writes two columns under a header row: case ID, then MRN. Existing-file
        /// mode inserts an MRN column directly after the CYVAVIK_Case_ID column.
        /// </summary>
        private void ProcessWorksheet(ExcelWorksheet worksheet)
        {
            // The ID column is the primary key, so Rows.Contains can tell whether a GUID is
            // already present, and each GUID is looked up once.
            DataTable cyvavikCaseIDs = CreateDataTable();
            List<Tuple<Guid,string>> MRNs;

            if (GenerateNewFile)
            {
                // Example: text holding GUID A, then B, then A again gives two matches of A; the
                // second is skipped, so the table ends with rows A and B.
                MatchCollection matches = Regex.Matches(CyvavikCaseIDs, GuidRegEx);
                foreach (Match match in matches)
                {
                    if (!cyvavikCaseIDs.Rows.Contains(Guid.Parse(match.Value)))
                    {
                        cyvavikCaseIDs.Rows.Add(Guid.Parse(match.Value));
                    }
                }                
            }
            else if (UseExistingFile)
            {
                // A sheet without the header returns here, before any database call or change.
                int CyvavikCaseIDColumnIndex = GetColumnIndex(worksheet, "CYVAVIK_Case_ID");
                if (CyvavikCaseIDColumnIndex == -1)              
                {
                    return;
                }

                GetCaseIDs(worksheet, CyvavikCaseIDColumnIndex, cyvavikCaseIDs);
            }

            // The new-file rows below follow the order of this list, not the order in which the
            // IDs were typed.
            MRNs = dbAccessor.GetMRNs(cyvavikCaseIDs);

            if (GenerateNewFile)
            {
                // Row 0 holds the headers, so data rows start at 1.
                worksheet.Cells[0, 0].Value = "CYVAVIK_Case_ID";
                worksheet.Cells[0, 1].Value = "MRN";

                int row = 1;
                foreach (Tuple<Guid, string> mrn in MRNs)
                {
                    worksheet.Cells[row, 0].Value = mrn.Item1.ToString();
                    worksheet.Cells[row, 1].Value = mrn.Item2;
                    row++;
                }

                worksheet.Columns[0].AutoFit();
                worksheet.Columns[1].AutoFit();
            }
            else if (UseExistingFile)
            {
                // Found again here. The sheet has not changed since the first lookup, so this is
                // the same column.
                int CyvavikCaseIDColumnIndex = GetColumnIndex(worksheet, "CYVAVIK_Case_ID");

                // The new column goes directly to the right of the case ID column and shifts the
                // later columns one place right. It gets its MRN header in row 0.
                worksheet.Columns.InsertEmpty(CyvavikCaseIDColumnIndex + 1);
                worksheet.Cells[0, CyvavikCaseIDColumnIndex + 1].Value = "MRN";

                // Keys the results by GUID so that each case ID cell can find its MRN directly.
                Dictionary<Guid, string> MRN_Dict = new Dictionary<Guid, string>();

                foreach (Tuple<Guid, string> MRN in MRNs)
                {
                    MRN_Dict.Add(MRN.Item1, MRN.Item2);
                }

                Guid id;
                // The CYVAVIK_Case_ID header cell does not parse as a GUID and is skipped, as are
                // cells holding other text. Every cell that does parse gets its MRN in the same
                // row of the new column.
                foreach (ExcelCell cell in worksheet.Columns[CyvavikCaseIDColumnIndex].Cells)
                {
                    if (Guid.TryParse((string)cell.Value, out id))
                    {
                        worksheet.Cells[cell.Row.Index, CyvavikCaseIDColumnIndex + 1].Value = MRN_Dict[id];
                    }                   
                }

                worksheet.Columns[CyvavikCaseIDColumnIndex + 1].AutoFit();

                // Freezes the first two columns and no rows, with the scrolling pane starting at
                // C1.
                worksheet.Panes = new WorksheetPanes(PanesState.Frozen, 2, 0, "C1", PanePosition.TopRight);
            }
        }

        /// <summary>
        /// Adds each distinct GUID found in the column to the table. The header and non-GUID cells
        /// fail TryParse and are skipped, and repeats are skipped by the key check.
        /// </summary>
        private void GetCaseIDs(ExcelWorksheet worksheet, int CyvavikCaseIDColumnIndex, DataTable cyvavikCaseIDs)
        {
            Guid id;
            foreach (ExcelCell cell in worksheet.Columns[CyvavikCaseIDColumnIndex].Cells)
            {
                if (Guid.TryParse((string)cell.Value, out id) && !cyvavikCaseIDs.Rows.Contains(id))
                {
                    cyvavikCaseIDs.Rows.Add(id);
                }                
            }
        }

        /// <summary>
        /// Scans row 0 from left to right and returns the column of the first exact, case-sensitive
        /// match of the header text, or -1 if there is none.
        /// </summary>
        private int GetColumnIndex(ExcelWorksheet worksheet, String header)
        {
            int index = -1;
            foreach (ExcelCell cell in worksheet.Rows[0].Cells)
            {
                if ((cell.Value as string) == header)
                {
                    index = cell.Column.Index;
                    break;
                }
            }

            return index;
        }

        private DataTable CreateDataTable()
        {
            DataTable cyvavikCaseIDs = new DataTable();
            DataColumn cyvavikIDColumn = new DataColumn("ID", Type.GetType("System.Guid"));
            DataColumn[] PrimaryKeyColumns = new DataColumn[1] { cyvavikIDColumn };

            cyvavikCaseIDs.Columns.Add(cyvavikIDColumn);
            cyvavikCaseIDs.PrimaryKey = PrimaryKeyColumns;

            return cyvavikCaseIDs;
        }
    }

    static class SecureStringHelper
    {
        /// <summary>
        /// Copies the secure string into an unmanaged Unicode buffer and builds a managed string
        /// from it. The finally block zeroes and frees the buffer whether or not the copy succeeds.
        /// </summary>
        public static string ConvertToUnsecureString(this SecureString securePassword)
        {
            IntPtr unmanagedString = IntPtr.Zero;

            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
