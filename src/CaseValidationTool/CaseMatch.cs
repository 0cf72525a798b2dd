using System;

namespace CaseValidationTool
{
    /// <summary>
    /// CYVAVIK case reference matching MRN and operation date
    /// </summary>
    public class CaseMatch
    {
        /// <summary>
        /// This holds DateTime.MinValue when a lookup found no start date.
        /// </summary>
        public DateTime OperationDate { get; set; }
        public string OperationText { get; set; }
        public Guid CyvavikCaseId { get; set; }
        public string PatientMrn { get; set; }
    }
}
