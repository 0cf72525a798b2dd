using BrideBex.Helpers;
using System;
using System.Collections.Generic;

// Records built from the data sets of dbo.CaseViewerV2_LoadCaseData (DbAccessor.ParseRecord).
// The set names are the procedure's; the column names are guesses after the suite's AIMS_ tables.
namespace BrideBex.CaseViewerV2.Model
{
    internal static class Sets
    {
        public const string Notes = "AIMS_IntraopNotes";
        public const string NoteDetails = "AIMS_IntraopNoteDetails";
        public const string Preop = "AIMS_Preop";
        public const string PreopDetails = "AIMS_PreopDetails";
        public const string Outcomes = "AIMS_Outcomes";
        public const string Labs = "AIMS_LabValues";
        public const string Physio = "AIMS_IntraopPhysiologic";
        public const string Staff = "AIMS_IntraopStaff";
        public const string IO = "AIMS_IntraopInputOutputs";
        public const string Meds = "AIMS_IntraopMedications";
        public const string UncatObs = "AIMS_UncategorizedObservations";
        public const string UncatObsDetails = "AIMS_UncategorizedObservationDetails";
        public const string UncatMeds = "AIMS_UncategorizedAdministrations";
        public const string Diagnoses = "AIMS_BillingDiagnoses";
        public const string Procedures = "AIMS_BillingProcedures";
        public const string Mortality = "AIMS_HospitalMortality";
        public const string Micro = "AIMS_MicrobiologyLabs";
        public const string MicroDetails = "AIMS_MicrobiologyLabSensitivities";
    }

    /// <summary>
    /// One observation of a case. Lists of records sort by Time, undated first, and a DateRecord
    /// header goes before the records of the same time.
    /// </summary>
    public class GenericRecord : NotificationObject, IComparable<GenericRecord>
    {
        [ColumnMapping("AIMS_Value_Observation_DT", Sets.Notes), ColumnMapping("AIMS_Value_Observation_DT", Sets.Preop)]
        [ColumnMapping("AIMS_Value_Observation_DT", Sets.Outcomes), ColumnMapping("AIMS_Lab_Observation_DT", Sets.Labs)]
        [ColumnMapping("AIMS_Value_Observation_DT", Sets.Physio), ColumnMapping("AIMS_Start_DT", Sets.Staff)]
        [ColumnMapping("AIMS_Start_DT", Sets.IO), ColumnMapping("AIMS_Start_DT", Sets.Meds)]
        [ColumnMapping("AIMS_Value_Observation_DT", Sets.UncatObs), ColumnMapping("AIMS_Start_DT", Sets.UncatMeds)]
        [ColumnMapping("AIMS_Service_DT", Sets.Diagnoses), ColumnMapping("AIMS_Service_DT", Sets.Procedures)]
        [ColumnMapping("AIMS_Death_DT", Sets.Mortality), ColumnMapping("AIMS_Collection_DT", Sets.Micro)]
        [ColumnMapping("AIMS_Value_Observation_DT", Sets.MicroDetails)]
        public DateTime? Time { get; set; }

        public DateTime? ListingTime => Time;

        [ColumnMapping("AIMS_Value_Text", Sets.Notes), ColumnMapping("AIMS_Value_Text", Sets.NoteDetails)]
        [ColumnMapping("AIMS_Value_Text", Sets.Preop), ColumnMapping("AIMS_Value_Numeric", Sets.Preop)]
        [ColumnMapping("AIMS_Value_Text", Sets.PreopDetails), ColumnMapping("AIMS_Value_Numeric", Sets.PreopDetails)]
        [ColumnMapping("AIMS_Value_Text", Sets.Outcomes), ColumnMapping("AIMS_Value_Numeric", Sets.Outcomes)]
        [ColumnMapping("AIMS_Value_Text", Sets.Labs), ColumnMapping("AIMS_Value_Numeric", Sets.Labs)]
        [ColumnMapping("AIMS_Value_Text", Sets.Physio), ColumnMapping("AIMS_Value_Numeric", Sets.Physio)]
        [ColumnMapping("AIMS_Value_Text", Sets.Staff), ColumnMapping("AIMS_Value_Numeric", Sets.IO)]
        [ColumnMapping("AIMS_Value_Numeric", Sets.Meds), ColumnMapping("AIMS_Value_Text", Sets.UncatObs)]
        [ColumnMapping("AIMS_Value_Numeric", Sets.UncatObs), ColumnMapping("AIMS_Value_Text", Sets.UncatObsDetails)]
        [ColumnMapping("AIMS_Value_Text", Sets.UncatMeds), ColumnMapping("AIMS_Value_Numeric", Sets.UncatMeds)]
        [ColumnMapping("AIMS_ICD_Code", Sets.Diagnoses), ColumnMapping("AIMS_CPT_Code", Sets.Procedures)]
        [ColumnMapping("AIMS_Value_Text", Sets.Mortality), ColumnMapping("AIMS_Value_Text", Sets.Micro)]
        [ColumnMapping("AIMS_Value_Text", Sets.MicroDetails)]
        public string Value { get; set; }

        [ColumnMapping("AIMS_Value_Code", Sets.Preop), ColumnMapping("AIMS_Value_Code", Sets.PreopDetails)]
        [ColumnMapping("AIMS_Value_Code", Sets.Outcomes), ColumnMapping("AIMS_Value_Code", Sets.Labs)]
        [ColumnMapping("AIMS_Value_Code", Sets.Physio), ColumnMapping("AIMS_Value_Code", Sets.UncatObs)]
        public string ValueCode { get; set; }

        [ColumnMapping("AIMS_Value_Numeric", Sets.Preop), ColumnMapping("AIMS_Value_Numeric", Sets.PreopDetails)]
        [ColumnMapping("AIMS_Value_Numeric", Sets.Outcomes), ColumnMapping("AIMS_Value_Numeric", Sets.Labs)]
        [ColumnMapping("AIMS_Value_Numeric", Sets.Physio), ColumnMapping("AIMS_Value_Numeric", Sets.IO)]
        [ColumnMapping("AIMS_Value_Numeric", Sets.Meds), ColumnMapping("AIMS_Value_Numeric", Sets.UncatObs)]
        [ColumnMapping("AIMS_Value_Numeric", Sets.UncatMeds)]
        public double? NumericValue { get; set; }

        public string ConvertedValue { get; set; }

        [ColumnMapping("CYVAVIK_Deleted", Sets.Notes), ColumnMapping("CYVAVIK_Deleted", Sets.NoteDetails)]
        [ColumnMapping("CYVAVIK_Deleted", Sets.Preop), ColumnMapping("CYVAVIK_Deleted", Sets.PreopDetails)]
        [ColumnMapping("CYVAVIK_Deleted", Sets.Outcomes), ColumnMapping("CYVAVIK_Deleted", Sets.Labs)]
        [ColumnMapping("CYVAVIK_Deleted", Sets.Physio), ColumnMapping("CYVAVIK_Deleted", Sets.Staff)]
        [ColumnMapping("CYVAVIK_Deleted", Sets.IO), ColumnMapping("CYVAVIK_Deleted", Sets.Meds)]
        [ColumnMapping("CYVAVIK_Deleted", Sets.UncatObs), ColumnMapping("CYVAVIK_Deleted", Sets.UncatObsDetails)]
        [ColumnMapping("CYVAVIK_Deleted", Sets.UncatMeds)]
        public int? Deleted { get; set; }

        [ColumnMapping("AIMS_User_Comment", Sets.Notes), ColumnMapping("AIMS_User_Comment", Sets.Preop)]
        [ColumnMapping("AIMS_User_Comment", Sets.Outcomes), ColumnMapping("AIMS_Comment", Sets.Labs)]
        [ColumnMapping("AIMS_User_Comment", Sets.Physio), ColumnMapping("AIMS_IO_Comment", Sets.IO)]
        [ColumnMapping("AIMS_Med_Comment", Sets.Meds), ColumnMapping("AIMS_User_Comment", Sets.UncatObs)]
        [ColumnMapping("AIMS_User_Comment", Sets.UncatMeds), ColumnMapping("AIMS_Comment", Sets.Micro)]
        public string Comment { get; set; }

        /// <summary>
        /// The rows this record shows as in a date-grouped list: itself.
        /// </summary>
        public virtual List<GenericRecord> ConvertRecordForDisplay()
        {
            return new List<GenericRecord> { this };
        }

        public int CompareTo(GenericRecord other)
        {
            int result = Nullable.Compare(Time, other.Time);
            if (result != 0) return result;
            if (this is DateRecord && !(other is DateRecord)) return -1;
            if (other is DateRecord && !(this is DateRecord)) return 1;
            return 0;
        }
    }

    public class ConceptMetadata
    {
        public string TypeLabel { get; set; }

        public CyvavikConcept MappedAs { get; set; }

        public string OriginalVariableId { get; set; }

        public string OriginalVariableName { get; set; }
    }

    /// <summary>
    /// A record mapped to CYVAVIK concepts. Concepts[0] is the observed concept; medications and
    /// inputs/outputs carry their unit as Concepts[1].
    /// </summary>
    public class MappedGenericRecord : GenericRecord
    {
        [ConceptColumn(Sets.Notes, "CYVAVIK_Concept_ID", "AIMS_Concept_ID", "AIMS_Concept_Desc", "Note")]
        [ConceptColumn(Sets.NoteDetails, "CYVAVIK_Component_Concept_ID", "AIMS_Component_Concept_ID", "AIMS_Component_Concept_Desc", "Note detail")]
        [ConceptColumn(Sets.Preop, "CYVAVIK_Concept_ID", "AIMS_Concept_ID", "AIMS_Concept_Desc", "Preop")]
        [ConceptColumn(Sets.PreopDetails, "CYVAVIK_Detail_Concept_ID", "AIMS_Preop_Detail_Concept_ID", "AIMS_Preop_Detail_Concept_Desc", "Preop detail")]
        [ConceptColumn(Sets.Outcomes, "CYVAVIK_Concept_ID", "AIMS_Concept_ID", "AIMS_Concept_Desc", "Outcome")]
        [ConceptColumn(Sets.Labs, "CYVAVIK_Concept_ID", "AIMS_Lab_Concept_ID", "AIMS_Lab_Concept_Desc", "Lab")]
        [ConceptColumn(Sets.Physio, "CYVAVIK_Concept_ID", "AIMS_Physiologic_Concept_ID", "AIMS_Physiologic_Concept_Desc", "Physiologic")]
        [ConceptColumn(Sets.Staff, "CYVAVIK_Concept_ID", "AIMS_Role_Concept_ID", "AIMS_Role_Concept_Desc", "Staff role")]
        [ConceptColumn(Sets.IO, "CYVAVIK_Concept_ID", "AIMS_IO_Concept_ID", "AIMS_IO_Concept_Desc", "Input/output")]
        [ConceptColumn(Sets.IO, "CYVAVIK_Unit_Concept_ID", "AIMS_Unit_ID", "AIMS_Unit_Desc", "Unit")]
        [ConceptColumn(Sets.Meds, "CYVAVIK_Concept_ID", "AIMS_Med_Concept_ID", "AIMS_Med_Concept_Desc", "Medication")]
        [ConceptColumn(Sets.Meds, "CYVAVIK_Unit_Concept_ID", "AIMS_Unit_ID", "AIMS_Unit_Desc", "Unit")]
        [ConceptColumn(Sets.UncatObs, "CYVAVIK_Concept_ID", "AIMS_Concept_ID", "AIMS_Concept_Desc", "Observation")]
        [ConceptColumn(Sets.UncatObsDetails, "CYVAVIK_Detail_Concept_ID", "AIMS_Detail_Concept_ID", "AIMS_Detail_Concept_Desc", "Observation detail")]
        [ConceptColumn(Sets.UncatMeds, "CYVAVIK_Concept_ID", "AIMS_Med_Concept_ID", "AIMS_Med_Concept_Desc", "Administration")]
        public List<ConceptMetadata> Concepts { get; set; } = new List<ConceptMetadata>();
    }

    public class NoteRecord : MappedGenericRecord
    {
        [ColumnMapping("CYVAVIK_Note_ID", Sets.Notes)]
        public Guid CyvavikNoteId { get; set; }

        public List<NoteDetailRecord> Details { get; set; } = new List<NoteDetailRecord>();

        public bool HasDetails { get; set; }
    }

    public class NoteDetailRecord : MappedGenericRecord
    {
        [ColumnMapping("CYVAVIK_Note_ID", Sets.NoteDetails)]
        public Guid CyvavikNoteId { get; set; }

        public NoteRecord Parent { get; set; }
    }

    public class PreopRecord : MappedGenericRecord
    {
        [ColumnMapping("CYVAVIK_Preop_Note_ID", Sets.Preop)]
        public Guid CyvavikPreopNoteId { get; set; }

        public List<PreopDetailRecord> Details { get; set; } = new List<PreopDetailRecord>();

        public bool HasDetails { get; set; }
    }

    public class PreopDetailRecord : MappedGenericRecord
    {
        [ColumnMapping("CYVAVIK_Preop_Note_ID", Sets.PreopDetails)]
        public Guid CyvavikPreopNoteId { get; set; }

        public PreopRecord Parent { get; set; }
    }

    public class UncategorizedObsRecord : MappedGenericRecord
    {
        [ColumnMapping("CYVAVIK_Observation_ID", Sets.UncatObs)]
        public Guid CyvavikObservationId { get; set; }

        public List<UncategorizedObsDetailRecord> Details { get; set; } = new List<UncategorizedObsDetailRecord>();

        public bool HasDetails { get; set; }
    }

    public class UncategorizedObsDetailRecord : MappedGenericRecord
    {
        [ColumnMapping("CYVAVIK_Observation_ID", Sets.UncatObsDetails)]
        public Guid CyvavikObservationId { get; set; }

        public UncategorizedObsRecord Parent { get; set; }
    }

    public class MicrobiologyLabRecord : GenericRecord
    {
        [ColumnMapping("CYVAVIK_Micro_Lab_ID", Sets.Micro)]
        public Guid CYVAVIK_Micro_Lab_ID { get; set; }

        public List<MicrobiologyLabDetailRecord> Details { get; set; } = new List<MicrobiologyLabDetailRecord>();

        public bool HasDetails { get; set; }
    }

    public class MicrobiologyLabDetailRecord : GenericRecord
    {
        [ColumnMapping("CYVAVIK_Micro_Lab_ID", Sets.MicroDetails)]
        public Guid CYVAVIK_Micro_Lab_ID { get; set; }

        public MicrobiologyLabRecord Parent { get; set; }
    }

    public class MedRecord : MappedGenericRecord
    {
    }

    public class IORecord : MappedGenericRecord
    {
    }

    public class LabRecord : MappedGenericRecord
    {
    }

    public class PhysioRecord : MappedGenericRecord
    {
    }

    public class StaffRecord : MappedGenericRecord
    {
    }

    public class OutcomeRecord : MappedGenericRecord
    {
    }

    public class UncategorizedMedRecord : MappedGenericRecord
    {
    }

    public class MortalityRecord : GenericRecord
    {
    }

    public class DiagnosisRecord : GenericRecord
    {
        [ColumnMapping("Billing_Source_Type", Sets.Diagnoses)]
        public int BillingSourceType { get; set; }

        public string IcdDescription { get; set; }

        [ColumnMapping("CYVAVIK_Case_ID", Sets.Diagnoses)]
        public Guid? CyvavikCaseId { get; set; }

        public string IsCaseLinked { get; set; }
    }

    public class ProcedureRecord : GenericRecord
    {
        [ColumnMapping("Billing_Source_Type", Sets.Procedures)]
        public int BillingSourceType { get; set; }

        public string CptDescription { get; set; }

        [ColumnMapping("CYVAVIK_Case_ID", Sets.Procedures)]
        public Guid? CyvavikCaseId { get; set; }

        public string IsCaseLinked { get; set; }
    }

    // Registry placeholders: a registry holds data for the case, which is not shown.
    public class MsqcRecord : GenericRecord
    {
    }

    public class NsqipRecord : GenericRecord
    {
    }

    public class StsCardiacRecord : GenericRecord
    {
    }

    public class StsHeartRecord : GenericRecord
    {
    }

    public class StsThoracicRecord : GenericRecord
    {
    }

    /// <summary>
    /// A day header in a date-grouped list; SurgeryOffset is the day relative to surgery.
    /// </summary>
    public class DateRecord : GenericRecord
    {
        public int SurgeryOffset { get; set; }
    }

    /// <summary>
    /// A span built from other records, which are shown in its place when it is opened.
    /// </summary>
    public class DerivedDuration : GenericRecord, IDurationRecord
    {
        public DateTime? EndTime { get; set; }

        public List<GenericRecord> OriginalValues { get; set; } = new List<GenericRecord>();
    }
}
