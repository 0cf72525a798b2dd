using GemBox.Spreadsheet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace BrideBex.NSQIP
{
  /// <summary>
  /// The ViewModel for the Progress Window.
  /// </summary>
  class ProgressWindow_ViewModel:INotifyPropertyChanged
  {
    private BackgroundWorker FileProcessor;
    private Dictionary<string, RegistryDocument> Documents;
    private ExcelFile Workbook;
    private int currentRow;
    private int totalRows;
    private string currentStep;
    private bool cancel = false;
    private bool currentlyProcessing;
    private bool isSynchronizing;
    private string workbookLocation;
    private bool importFailed;

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This property gets or sets the number of lines that have been read.
    /// </summary>
    public int CurrentRow
    {
      get
      {
        return this.currentRow;
      }
      set
      {
        if (this.currentRow != value)
        {
          this.currentRow = value;
          this.RaisePropertyChanged("CurrentRow");
        }
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This property gets or sets the total number of rows contained in the in the process file.
    /// </summary>
    public int TotalRows
    {
      get
      {
        return this.totalRows;
      }
      set
      {
        if (this.totalRows != value)
        {
          this.totalRows = value;
          this.RaisePropertyChanged("TotalRows");
        }
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This property contains the description of the current step of processing.
    /// </summary>
    public string CurrentStep
    {
      get
      {
        return this.currentStep;
      }
      set
      {
        if (this.currentStep != value)
        {
          this.currentStep = value;
          this.RaisePropertyChanged("CurrentStep");
        }
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This property determines whether the processor is still performing logical tasks.
    /// </summary>
    public bool CurrentlyProcessing
    {
      get
      {
        return this.currentlyProcessing;
      }
      set
      {
        if (this.currentlyProcessing != value)
        {
          this.currentlyProcessing = value;
          this.RaisePropertyChanged("CurrentlyProcessing");
          // ProcessingFinished is derived from currentlyProcessing and has no setter of its own,
          // so its change is raised here.
          RaisePropertyChanged("ProcessingFinished");
        }
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This property determines whether the processor has finished performing logical tasks.
    /// </summary>
    public bool ProcessingFinished
    {
      get
      {
        return !currentlyProcessing;
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This property determines whether the document and column definitions are being synchronized.
    /// </summary>
    public bool IsSynchronizing
    {
      get
      {
        return isSynchronizing;
      }
      set
      {
        if (this.isSynchronizing != value)
        {
          this.isSynchronizing = value;
          this.RaisePropertyChanged("IsSynchronizing");
        }
      }
    }

    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// This function creates an instance of the ViewModel for the Progress Window.
    /// </summary>
    public ProgressWindow_ViewModel(string fileLocation)
    {
      // Set first so ProcessingFinished reads false while the workbook loads and the workers run.
      CurrentlyProcessing = true;
      CurrentStep = "Initializing...";
      this.CurrentRow = 0;
      // Starts nonzero before the real size is known. contentSync_RunWorkerCompleted adds every
      // allocated cell to it, so two sheets of 100 and 40 cells give 141.
      this.TotalRows = 1;

      SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

      workbookLocation = fileLocation;

      // If loading fails, the failure is logged and the constructor returns, so neither background
      // worker is ever started.
      try
      {
        this.Workbook = ExcelFile.Load(fileLocation);
      }
      catch (Exception ex)
      {
        CyvavikLogging.LogEvent("An error occurred while trying to load " + fileLocation, LogEventSeverity.Error, ex, "NSQIP");
        DBAccessor.Log(fileLocation, null, Guid.NewGuid(), true, ex.Message);
        CurrentStep = "A fatal error occurred.";
        CurrentlyProcessing = false;
        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      //Get rid of the "Text Area" sheet, if it exists.
      StandardizeWorkbook(fileLocation);

      // StandardizeWorkbook has already renamed the sheets by this point. The later Documents
      // lookups are keyed by those normalized names.
      CurrentStep = "Synchronizing document and column definitions";
      BackgroundWorker contentSync = new BackgroundWorker();
      contentSync.DoWork += new DoWorkEventHandler(contentSync_DoWork);
      contentSync.RunWorkerCompleted += new RunWorkerCompletedEventHandler(contentSync_RunWorkerCompleted);
      this.IsSynchronizing = true;
      // Any exception thrown in contentSync_DoWork arrives as e.Error in
      // contentSync_RunWorkerCompleted.
      contentSync.RunWorkerAsync();          
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// Standardize sheet names and remove any unused sheets/rows.
    /// </summary>
    /// <param name="fileLocation">The file location.</param>
    private void StandardizeWorkbook(string fileLocation)
    {
      // Rewrites the workbook in place and saves it back over the source file. Sheet renaming and
      // header rewriting both depend on the row removal done first.
      if (Workbook.Worksheets.Contains("Text Area"))
      {
        Workbook.Worksheets.Remove("Text Area");
      }
      foreach (ExcelWorksheet worksheet in Workbook.Worksheets)
      {
        if (worksheet.Name.ToLower() == ("Main Data").ToLower())
        {
          int firstUsefulRow = 0;
          // Scans rows 0 through 50, which is 51 rows. The first row with at least five cells is
          // taken as the header. If none qualifies, firstUsefulRow stays 0 and nothing is removed.
          for (int i = 0; i <= 50; i++)
          {
            if (worksheet.Rows[i].Cells.Count() >= 5)
            {
              firstUsefulRow = i;
              break;
            }
          }
          // If the header is found at row 3, rows 0 to 2 are removed, so the header becomes row 0.
          if (firstUsefulRow > 0)
          {
            worksheet.Rows.Remove(0, firstUsefulRow);
          }
        }
        // Once a sheet is renamed, the later name checks no longer match it. Each sheet is renamed
        // at most once.
        if (worksheet.Name.ToLower() == "Main Data".ToLower() || 
          worksheet.Name.ToLower() == "Form Details".ToLower())
        {
          worksheet.Name = "formdetails";
        }
        if (worksheet.Name.ToLower() == "Patient Contact Management Repe".ToLower())
        {
          worksheet.Name = "Patient_Contact_Management.csv";
        }
        if (worksheet.Name.ToLower() == "Other Procedures Repeat Group".ToLower())
        {
          worksheet.Name = "otherproceduresrepeatgroup";
        }
        if (worksheet.Name.ToLower() == "Postoperative Occurrence repeat".ToLower())
        {
          worksheet.Name = "postoperativeoccurrencerepeat";
        }
        if (worksheet.Name.ToLower() == "Concurrent Procedures Repeat GR".ToLower())
        {
          worksheet.Name = "concurrentproceduresrepeatgr";
        }
        if (worksheet.Name.ToLower() == "Readmission Repeat Group".ToLower())
        {
          worksheet.Name = "readmissionrepeatgroup";
        }
        if (worksheet.Name.ToLower() == "Unplanned Return to OR Repeat G".ToLower())
        {
          worksheet.Name = "unplannedreturntoorrepeatg";
        }
        // Row 0 is the header row after the trimming above. The identifier columns are searched
        // for by these labels later.
        foreach(var cell in worksheet.Rows[0].AllocatedCells)
        {
          if(cell.Value != null)
          {
            // Folds alternate header spellings into one label per identifier: case, facility, and
            // patient.
            switch(cell.StringValue.ToUpper())
            {
              case "CASE_ID":
                cell.Value = "CASE ID";
                break;
              case "FACILITY_ID":
              case "FACILITY_DISPLAY_ID":
                cell.Value = "FACILITY ID";
                break;
              case "LMRN":
              case "PATIENT_ID":
              case "PATIENTID":
              case "PATIENT ID":              
              case "PATIENT_DISPLAY_ID":
                cell.Value = "MRN/IDN";
                break;
            }
          }
        }
      }      
      // The file on disk is overwritten with the standardized workbook.
      Workbook.Save(fileLocation);
    }   

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This function runs the long-term sync process to update the NSQIP content if necessary.
    /// </summary>
    /// <param name="sender">The background worker sending this message.</param>
    /// <param name="e">The event arguments from the process.</param>
    private void contentSync_DoWork(object sender, DoWorkEventArgs e)
    {
      // Runs on a background thread. The service call and the three merges share one connection,
      // and the connection is disposed when they finish.
      using (var connection = new SqlConnection(DBAccessor.ConnectionString))
      {
        var link = new SqlTableLibrary.SqlLink(connection, null);
        BrideBex.CyvavikWebService.RecordServiceClient client = new CyvavikWebService.RecordServiceClient();
        BrideBex.CyvavikWebService.CyvavikRegistryContent content = client.RetrieveRegistryContent();
        link.MergeTable(content.cyvavikRegistries, false);
        link.MergeTable(content.cyvavikRegistryDocuments, false);
        link.MergeTable(content.cyvavikRegistryColumns, false);
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This function takes the results of the operation and determines whether processing should continue.
    /// </summary>
    /// <param name="sender">The background worker sending this message.</param>
    /// <param name="e">The event arguments from the process.</param>
    private void contentSync_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // If cancel was requested during synchronization, the file worker is never created.
      if (cancel)
      {
        IsSynchronizing = false;
        CurrentlyProcessing = false;
        return;
      }
      // On a sync failure the import stops here, and FileProcessor is not started.
      if (e.Error != null)
      {
        CurrentStep = "Content synchronization failed - Check log file";
        IsSynchronizing = false;
        CurrentlyProcessing = false;
        ErrorReportRequest.AlertUser("Content synchronization failed.", LogEventSeverity.Error, e.Error, "NSQIP");
        return;
      }
      IsSynchronizing = false;
      foreach (ExcelWorksheet worksheet in Workbook.Worksheets)
      {
        foreach (ExcelRow row in worksheet.Rows)
        {
          // This counts cells, not rows, because progress is reported as one unit per non-null
          // cell plus whole-row counts for skipped rows.
          TotalRows = TotalRows + row.AllocatedCells.Count;
        }
      }
      FileProcessor = new BackgroundWorker();
      FileProcessor.WorkerReportsProgress = true;
      FileProcessor.WorkerSupportsCancellation = true;
      FileProcessor.DoWork += new DoWorkEventHandler(FileProcessor_DoWork);
      FileProcessor.ProgressChanged += new ProgressChangedEventHandler(FileProcessor_ProgressChanged);
      FileProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(FileProcessor_RunWorkerCompleted);
      FileProcessor.RunWorkerAsync();
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This function processes the CSV file and inserts data into the database on a 
    /// separate thread.
    /// </summary>
    private void FileProcessor_DoWork(object sender, DoWorkEventArgs e)
    {
      //Get the information about the NSQIP content.
      Documents = DBAccessor.GetMetadata();   
      
      //First, process form details.
      if (!ProcessFormDetails((BackgroundWorker)sender))
      {
        // If formdetails fails, no other sheet is imported and patient matching is not run.
        return;
      }

      //Next, process the rest of the document's worksheets.
      foreach (var sheet in Workbook.Worksheets)
      {
        // formdetails was already handled by ProcessFormDetails, which also requires MRN/IDN.
        if (sheet.Name == "formdetails") //Don't redo the work of processing form details.
        {
          continue;
        }
        // ProcessWorksheet returns true for excluded sheets and for sheets missing ID columns. It
        // returns false only on cancellation or an exception, and only those end the loop.
        if (!ProcessWorksheet(sheet, (BackgroundWorker)sender))
        {
          return;
        }
      }

      //Perform the patient matching step.
      //The patient matching step doesn't take percentage signs, so the percentage might freeze
      //during patient matching step.
      ((BackgroundWorker)sender).ReportProgress(0, "Performing patient matching");
      // Runs only after every sheet has returned true.
      DBAccessor.PerformPatientMatching();
    }

    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// This function processes the "formdetails" worksheet.
    /// </summary>
    /// <param name="worker">The background worker to use to update the UI.</param>
    /// <returns>Returns true or false to indicate success.</returns>
    private bool ProcessFormDetails(BackgroundWorker worker)
    {
      string worksheetName = "formdetails";
      // One import GUID per sheet ties the initial Log entry to every later UpdateLog for this
      // sheet. documentId stays null when the sheet has no synchronized document definition.
      Guid importGuid = Guid.NewGuid();
      decimal? documentId = null;
      try
      {
        if (Documents.ContainsKey(worksheetName))
        {
          documentId = Documents[worksheetName].ID;
        }
        DBAccessor.Log(workbookLocation, documentId, importGuid);
        if (!Workbook.Worksheets.Contains(worksheetName))
        {
          CyvavikLogging.LogEvent("Formdetails sheet is missing from the workbook", LogEventSeverity.Error, null, "NSQIP");
          DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, true, "The " + worksheetName + " sheet is missing from the workbook.");
          var documentNames = Documents.Keys.ToList();
          var docKeys = string.Join(", ", documentNames);
          CyvavikLogging.LogEvent("Available worksheets are: " + docKeys, LogEventSeverity.Information, null, "NSQIP");
          return false;
        }
        int caseIdColumnIndex, facilityIdColumnIndex, patientIdColumnIndex, rowIndex;

        Workbook.Worksheets[worksheetName].Rows[0].Cells.FindText("Case ID", out rowIndex, out caseIdColumnIndex);
        Workbook.Worksheets[worksheetName].Rows[0].Cells.FindText("Facility ID", out rowIndex, out facilityIdColumnIndex);
        Workbook.Worksheets[worksheetName].Rows[0].Cells.FindText("MRN/IDN", out rowIndex, out patientIdColumnIndex);

        //Check for whether we found the columns, and report an error if we didn't.
        if (caseIdColumnIndex == -1 || facilityIdColumnIndex == -1 || patientIdColumnIndex == -1)
        {
          // Example message: "...lacking the following column(s): Case ID, MRN/IDN".
          string errorMessage = "The " + worksheetName + " sheet was not included due to lacking the following column(s): ";
          if (caseIdColumnIndex == -1)
          {
            errorMessage = errorMessage + "Case ID, ";
          }
          if (facilityIdColumnIndex == -1)
          {
            errorMessage = errorMessage + "Facility ID, ";
          }
          if (patientIdColumnIndex == -1)
          {
            errorMessage = errorMessage + "MRN/IDN, ";
          }
          errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);//Trim the last comma and space.
          CyvavikLogging.LogEvent(errorMessage, LogEventSeverity.Error, null, "NSQIP");
          DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, true, errorMessage);
          return false;
        }

        // Row 0 is the header. A data row is imported only when Case ID, Facility ID and MRN/IDN
        // are all non-null. Otherwise its whole allocated cell count is reported and nothing is
        // inserted.
        foreach (var row in Workbook.Worksheets[worksheetName].Rows)
        {
          // Cancellation is checked once per row, so a row already started finishes inserting
          // first.
          if (worker.CancellationPending == true)
          {
            CyvavikLogging.LogEvent("Processing was canceled by the user", LogEventSeverity.Error, null, "NSQIP");
            DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, false, "Process was cancelled while importing the " + worksheetName + " sheet.");
            CurrentStep = "Cancelled";
            CurrentlyProcessing = false;
            return false;
          }

          if (row.Index == 0)
            worker.ReportProgress(row.AllocatedCells.Count);      // skip the first row because we don't bother inserting the column names
          else if (Workbook.Worksheets[worksheetName].Cells[row.Index, caseIdColumnIndex].ValueType == CellValueType.Null ||
                    Workbook.Worksheets[worksheetName].Cells[row.Index, facilityIdColumnIndex].ValueType == CellValueType.Null ||
                    Workbook.Worksheets[worksheetName].Cells[row.Index, patientIdColumnIndex].ValueType == CellValueType.Null)
          {
            worker.ReportProgress(row.AllocatedCells.Count);   // skip because an identifying value is missing in this row 
          }
          else
          {
            // The case record is added before any of its column values are inserted.
            DBAccessor.AddRecord(Workbook.Worksheets[worksheetName].Cells[row.Index, facilityIdColumnIndex].Value.ToString(),
                Workbook.Worksheets[worksheetName].Cells[row.Index, patientIdColumnIndex].Value.ToString(),
                Workbook.Worksheets[worksheetName].Cells[row.Index, caseIdColumnIndex].Value.ToString());

            foreach (var cell in row.AllocatedCells)
            {
              if (cell.ValueType != CellValueType.Null)
              {
                // Without a document definition, every column is inserted; with one, only columns
                // whose header ExtractColumn accepts. Each header must be non-null, or ToString
                // throws and the catch ends the sheet.
                if (!Documents.ContainsKey(worksheetName) || Documents[worksheetName].ExtractColumn(Workbook.Worksheets[worksheetName].Cells[0, cell.Column.Index].Value.ToString()))
                {
                  DBAccessor.InsertData(Workbook.Worksheets[worksheetName].Cells[row.Index, facilityIdColumnIndex].Value.ToString(),
                      Workbook.Worksheets[worksheetName].Cells[row.Index, caseIdColumnIndex].Value.ToString(),
                      worksheetName,
                      Workbook.Worksheets[worksheetName].Cells[0, cell.Column.Index].Value.ToString(),
                      null,
                      cell.Value.ToString());
                }
                // One progress unit per non-null cell, whether or not it was inserted, so the
                // count still reaches the total.
                worker.ReportProgress(1);
              }
            }
          }
        }
        DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, false, "The " + worksheetName + " sheet was successfully imported.");
        return true;
      }
      catch (Exception ex)
      {
        // Returning false stops FileProcessor_DoWork before the remaining sheets and patient
        // matching.
        CyvavikLogging.LogEvent("Failed to import formdetails sheet", LogEventSeverity.Error, ex, "NSQIP");
        DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, true, "Failed to import the " + worksheetName + " sheet: " + ex.Message);
        importFailed = true;
        CurrentStep = "Import failed - Check log file";
        return false;
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This function processes an individual worksheet.
    /// </summary>
    /// <param name="worksheet">The worksheet to process.</param>
    /// <param name="worker">The background worker supervising this process.</param>
    /// <returns>Returns true or false depending on success.</returns>
    private bool ProcessWorksheet(ExcelWorksheet worksheet, BackgroundWorker worker)
    {
      // step records the last stage reached, so the catch log names where the failure happened.
      string step = "Beginning";
      Guid importGuid = Guid.NewGuid();
      decimal? documentId = null;
      try
      {
        step = "Finding Sheet";
        if (Documents.ContainsKey(worksheet.Name))
        {
          documentId = Documents[worksheet.Name].ID;
        }
        DBAccessor.Log(workbookLocation, documentId, importGuid);
        step = "Checking for Exclusion";
        int rowIndex, caseIdColumnIndex, facilityIdColumnIndex;
        // A sheet marked for exclusion returns true, so the remaining sheets still import. Its
        // cells are added to progress in one step.
        if (Documents.ContainsKey(worksheet.Name) && !Documents[worksheet.Name].ExtractDocument())
        {
          int lines = 0;
          foreach (var row in worksheet.Rows)
          {
            lines += row.AllocatedCells.Count;
          }
          worker.ReportProgress(lines);//Fast-track the line counter in the UI.
          DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, false, "The " + worksheet.Name + " sheet was not included as it has been marked for exclusion by CYVAVIK.");
          return true;
        }
        step = "Finding Case ID";
        //Search for the Case ID column using the first row. Excludes any sheet that does not have a case ID.
        worksheet.Rows[0].Cells.FindText("Case ID", out rowIndex, out caseIdColumnIndex);
        // Unlike formdetails, these sheets need only Case ID and Facility ID.
        step = "Finding Patient ID";
        //Search for the Facility ID column using the first row. Excludes any sheet that does not have a facility ID.
        worksheet.Rows[0].Cells.FindText("Facility ID", out rowIndex, out facilityIdColumnIndex);
        step = "Missing ID Check";
        //Check for whether we found the columns.
        if (caseIdColumnIndex == -1 || facilityIdColumnIndex == -1)
        {
          // A missing column is logged as an error, but the method still returns true so the other
          // sheets continue.
          string errorMessage = "The " + worksheet.Name + " sheet was not included due to lacking the following column(s): ";
          if (caseIdColumnIndex == -1)
          {
            errorMessage = errorMessage + "Case ID, ";
          }
          if (facilityIdColumnIndex == -1)
          {
            errorMessage = errorMessage + "Facility ID, ";
          }
          errorMessage = errorMessage.Substring(0, errorMessage.Length - 2);//Trim the last comma and space.
          int lines = 0;
          foreach (var row in worksheet.Rows)
          {
            lines += row.AllocatedCells.Count;
          }
          worker.ReportProgress(lines);//Fast-track the line counter in the UI.
          DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, true, errorMessage);
          return true;
        }

        foreach (var row in worksheet.Rows)
        {
          step = "Check for Cancellation";
          if (worker.CancellationPending == true)
          {
            DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, false, "Process was cancelled while importing the " + worksheet.Name + " sheet.");
            CurrentStep = "Cancelled";
            CurrentlyProcessing = false;
            return false;
          }

          step = "First Row Check";
          if (row.Index == 0)
          {
            worker.ReportProgress(row.AllocatedCells.Count);      // skip the first row because we don't bother inserting the column names
            continue;
          }

          // A row is skipped when either its Case ID or its Facility ID is empty.
          step = "Skip Incomplete Row Check";
          //if either the case id or the facility id is empty...skip the row.
          if (worksheet.Cells[row.Index, caseIdColumnIndex].ValueType == CellValueType.Null ||
              worksheet.Cells[row.Index, facilityIdColumnIndex].ValueType == CellValueType.Null)
          {
            worker.ReportProgress(row.AllocatedCells.Count);   // skip because an identifying value is missing in this row 
            continue;
          }

          step = "Entering Main Loop";
          foreach (var cell in row.AllocatedCells)
          {
            if (cell.ValueType != CellValueType.Null)
            {
              step = "Empty Cell Check";
              // Same column filter as formdetails. A missing definition means every column is
              // kept.
              if (!Documents.ContainsKey(worksheet.Name) || Documents[worksheet.Name].ExtractColumn(worksheet.Cells[0, cell.Column.Index].Value.ToString()))
              {
                step = "Row Insertion (" + row.Index + ", " + facilityIdColumnIndex + ", " + caseIdColumnIndex + ", " + cell.Column.Index + ")";
                // The facility value goes first and the case value second, matching the
                // formdetails call. The row index is also passed, which formdetails does not do.
                DBAccessor.InsertData(worksheet.Cells[row.Index, facilityIdColumnIndex].Value.ToString(),
                    worksheet.Cells[row.Index, caseIdColumnIndex].Value.ToString(),
                    worksheet.Name,
                    worksheet.Cells[0, cell.Column.Index].Value.ToString(),
                    null,
                    cell.Value.ToString(),
                    null,
                    row.Index);
              }
              worker.ReportProgress(1);
            }
          }
        }
        DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, false, "The " + worksheet.Name + " sheet was successfully imported.");
        return true;
      }
      catch (Exception ex)
      {
        // Returning false here stops the remaining sheets and patient matching.
        CyvavikLogging.LogEvent("Failed to process worksheet " + worksheet.Name + ", failure during" + step, LogEventSeverity.Error, ex, "NSQIP");
        DBAccessor.UpdateLog(workbookLocation, documentId, importGuid, true, "Failed to import the " + worksheet.Name + " sheet: " + ex.Message);
        importFailed = true;
        CurrentStep = "Import failed - Check log file";
        return false;
      }
    }

    //---------------------------------------------------------------------------------------------
    /// <summary>
    /// This function sends the current row count to the progress report.
    /// </summary>
    /// <param name="sender">The timer sending this signal.</param>
    /// <param name="e">The event arguments from the timer.</param>
    /// <param name="worker">The background worker.</param>
    /// <param name="linesProcessed">The number of lines processed.</param>
    private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e, BackgroundWorker worker, int linesProcessed)
    {
      //Send the current row count to the progress report.
      worker.ReportProgress(linesProcessed);
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This function updates the progress of the upload process.
    /// </summary>
    private void FileProcessor_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      // ProgressPercentage is used as a cell-count increment, not a percentage. A call that
      // carries a message changes only the step text and adds nothing.
      if (e.UserState == null) //Report progress representing row counts as UserState should be null by default.
      {
        CurrentRow = CurrentRow + e.ProgressPercentage; //Add progress to the existing row count
      }
      else //Report progress with a message attached.
      {
        CurrentStep = (string)e.UserState;
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This method cancels the import, halting processing until the user tries to upload again.
    /// </summary>
    public void CancelImport()
    {
      // The flag covers a cancel during synchronization, before FileProcessor exists. CancelAsync
      // only sets CancellationPending, which the import loops poll at each row.
      this.cancel = true;
      if (FileProcessor != null && FileProcessor.IsBusy)
      {
        FileProcessor.CancelAsync();
      }
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This method marks processing as finished.
    /// </summary>
    /// <param name="sender">The BackgroundWorker is sending this message.</param>
    /// <param name="e">The event arguments.</param>
    private void FileProcessor_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // This also runs after a cancel or a failed sheet, because DoWork returns normally in those
      // cases. The counter is snapped to the total only when nothing failed and nothing was
      // cancelled.
      if (e.Error != null)
      {
        CurrentStep = "Import failed - Check log file";
        ErrorReportRequest.AlertUser("NSQIP import failed.", LogEventSeverity.Error, e.Error, "NSQIP");
      }
      else if (!importFailed && !cancel)
      {
        CurrentStep = "Finished";
        CurrentRow = TotalRows;
      }
      CurrentlyProcessing = false;
    }

    //-------------------------------------------------------------------------------------
    /// <summary>
    /// This event is invoked whenever a property changes.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// This function invokes the event handler.
    /// </summary>
    /// <param name="propertyName"></param>
    private void RaisePropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }


  }
}
