using BrideBex.CaseViewerV2.Logic;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrideBex.CaseViewerV2.Model
{
    public class ShowPatientIdsChangedArgs : EventArgs
    {
        public bool ShowIds { get; set; }
    }

    /// <summary>
    /// One loaded case: the raw data sets, the records built from them, and the case fields the
    /// banner and tab show.
    /// </summary>
    public class CaseModel : NotificationObject
    {
        private DbAccessor _accessor;

        public CaseModel(DbAccessor accessor)
        {
            _accessor = accessor;
        }

        public Dictionary<string, DataTable> RawTables { get; set; } = new Dictionary<string, DataTable>();

        public List<GenericRecord> CaseRecords { get; set; } = new List<GenericRecord>();

        public List<DiagnosisRecord> DischargeDiagnoses { get; set; }
        public List<DiagnosisRecord> ProFeeDiagnoses { get; set; }
        public List<ProcedureRecord> DischargeProcedures { get; set; }
        public List<ProcedureRecord> ProFeeProcedures { get; set; }

        public List<DisplayCategory> PreopCategories { get; set; }
        public List<DisplayCategory> OutcomeCategories { get; set; }

        public List<Location> Locations { get; set; }
        public List<string> AllLocationTags { get; set; }

        public List<MicrobiologyLabRecord> MicrobiologyLabs => CaseRecords.OfType<MicrobiologyLabRecord>().OrderBy(x => x.Time).ToList();

        public Guid CyvavikCaseId { get; set; }
        public object MRN { get; set; }
        public string Sex { get; set; }
        public double? AgeInYears { get; set; }
        public DateTime? CaseTime { get; set; }
        public string RoomName { get; set; }
        public string AimsSurgicalService { get; set; }
        public string ProcedureText { get; set; }

        private CyvavikInstitution _institution;
        public CyvavikInstitution Institution
        {
            get { return _institution; }
            set { _institution = value; RaisePropertyChanged(nameof(Institution)); }
        }

        private bool _showPatientIds = true;
        public bool ShowPatientIds
        {
            get { return _showPatientIds; }
            set
            {
                // The guard ends the round trip through MainWindowViewModel.ShowIdSettingChanged.
                if (_showPatientIds == value) return;
                _showPatientIds = value;
                RaisePropertyChanged(nameof(ShowPatientIds));
                ShowPatientIdsChanged?.Invoke(this, new ShowPatientIdsChangedArgs { ShowIds = value });
            }
        }

        public event EventHandler<ShowPatientIdsChangedArgs> ShowPatientIdsChanged;

        /// <summary>
        /// Fills the case fields from the case-information and patient sets (one row each; the
        /// column names are guesses after the AIMS_IntraopCaseInfo and AIMS_Patients tables). The
        /// age is in years at the case time.
        /// </summary>
        public void PopulateProperties(Guid caseId)
        {
            CyvavikCaseId = caseId;

            var caseInfo = RawTables["AIMS_IntraopCaseInfo"].Rows[0];
            CaseTime = caseInfo.Field<DateTime?>("AIMS_Scheduled_DT");
            RoomName = caseInfo.Field<string>("AIMS_Room_Name");
            AimsSurgicalService = caseInfo.Field<string>("AIMS_Surgical_Service");
            ProcedureText = caseInfo.Field<string>("AIMS_Actual_Procedure_Text");
            if (caseInfo["CYVAVIK_Institution_ID"] != DBNull.Value)
            {
                var institutionId = Convert.ToInt32(caseInfo["CYVAVIK_Institution_ID"]);
                Institution = _accessor.InstitutionCache.FirstOrDefault(x => x.ID == institutionId);
            }

            var patient = RawTables["AIMS_Patients"].Rows[0];
            MRN = patient.Field<object>("AIMS_reg_num");
            Sex = patient.Field<string>("AIMS_sex");
            var birth = patient.Field<DateTime?>("AIMS_dob");
            if (birth != null && CaseTime != null)
            {
                AgeInYears = (CaseTime.Value - birth.Value).TotalDays / 365.25;
            }
        }
    }
}
