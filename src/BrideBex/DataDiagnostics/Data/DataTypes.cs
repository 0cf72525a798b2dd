using System;
using System.Collections.Generic;

namespace BrideBex.DataDiagnostics.Data
{
    public class Module
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Ids 1 to 5 are Required, High, Medium, Low and Extraneous.
    /// </summary>
    public class DiagnosticPriority
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Used as the key of Diagnostic.Results, so it is compared by reference.
    /// </summary>
    public class Institution
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class CyvavikLocation
    {
    }

    public class CyvavikConcept
    {
        public int ConceptId { get; set; }
        public string Name { get; set; }
    }

    public class CyvavikConceptSubset
    {
        public string Name { get; set; }
        public List<CyvavikConcept> Concepts { get; set; }
    }

    /// <summary>
    /// One case behind a month of a line chart. IsMatch is null when match highlighting is off.
    /// </summary>
    public class CaseResult
    {
        public Guid CyvavikPatientId { get; set; }
        public Guid CyvavikCaseId { get; set; }
        public string Numerator { get; set; }
        public string Denominator { get; set; }
        public string ProcedureText { get; set; }
        public DateTime CaseTime { get; set; }
        public string Location { get; set; }
        public bool? IsMatch { get; set; }
    }

    /// <summary>
    /// An attestation of one build's result. Attestation holds the title of the option chosen.
    /// </summary>
    public class DiagnosticAttestation
    {
        public DiagnosticAttestation(Guid buildId, string attestation, string username, DateTime timeAttested, string comment)
        {
            BuildId = buildId;
            Attestation = attestation;
            Username = username;
            TimeAttested = timeAttested;
            Comment = comment;
        }

        public Guid BuildId { get; private set; }
        public string Attestation { get; private set; }
        public string Username { get; private set; }
        public DateTime TimeAttested { get; private set; }
        public string Comment { get; private set; }
    }

    public class DiagnosticAttestationOption
    {
        public DiagnosticAttestationOption(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
    }
}
