using System;
using System.Collections.Generic;

// Column names of the lookup procedures are the server's; those not seen elsewhere in the suite
// are guesses following its CYVAVIK_/AIMS_ naming.
namespace BrideBex.CaseViewerV2.Model
{
    /// <summary>
    /// One CYVAVIK concept. Instances come from DbAccessor.ConceptLookup and are compared by
    /// reference, so each concept exists once.
    /// </summary>
    public class CyvavikConcept
    {
        [ColumnMapping("CYVAVIK_Concept_ID")]
        public int ConceptId { get; set; }

        [ColumnMapping("CYVAVIK_Concept_Name")]
        public string ConceptName { get; set; }

        [ColumnMapping("CYVAVIK_Concept_Alias")]
        public string Alias { get; set; }

        /// <summary>
        /// The concept's name (used as a unit label after medication and input/output values).
        /// </summary>
        public string Name => ConceptName;
    }

    public class CyvavikInstitution
    {
        [ColumnMapping("CYVAVIK_Institution_ID")]
        public int ID { get; set; }

        [ColumnMapping("Institution_Name")]
        public string Name { get; set; }

        [ColumnMapping("Institution_Short_Name")]
        public string ShortName { get; set; }
    }

    public class CyvavikLocation
    {
        public Guid CyvavikLocationId { get; set; }

        public string LocationName { get; set; }
    }

    public class CyvavikLocationTag
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class CyvavikRegistry
    {
        [ColumnMapping("Registry_Name")]
        public string RegistryName { get; set; }
    }

    public class CptCode
    {
        [ColumnMapping("Code")]
        public string Code { get; set; }

        [ColumnMapping("Description")]
        public string Description { get; set; }
    }

    public class IcdCode
    {
        [ColumnMapping("Code")]
        public string Code { get; set; }

        [ColumnMapping("Description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// One row of a case search. SurgicalService and Institution are filled from the caches.
    /// </summary>
    public class CaseSearchResult
    {
        [ColumnMapping("CYVAVIK_Case_ID")]
        public Guid CyvavikCaseId { get; set; }

        [ColumnMapping("CYVAVIK_Service_ID")]
        public int CyvavikServiceId { get; set; }

        [ColumnMapping("CYVAVIK_Institution_ID")]
        public int CyvavikInstitutionId { get; set; }

        [ColumnMapping("AIMS_Scheduled_DT")]
        public DateTime? CaseTime { get; set; }

        [ColumnMapping("AIMS_Actual_Procedure_Text")]
        public string ProcedureText { get; set; }

        [ColumnMapping("Age_In_Years")]
        public double? AgeInYears { get; set; }

        [ColumnMapping("AIMS_Sex")]
        public string Sex { get; set; }

        public CyvavikConcept SurgicalService { get; set; }

        public CyvavikInstitution Institution { get; set; }
    }

    /// <summary>
    /// A place the patient passed through, with its depth in the case's location hierarchy.
    /// </summary>
    public class Location
    {
        public string LocationName { get; set; }

        public int Depth { get; set; }

        public List<string> Tags { get; set; } = new List<string>();
    }
}
