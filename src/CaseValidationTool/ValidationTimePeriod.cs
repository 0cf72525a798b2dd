using System;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// One month open for validation with its reviewed and required case counts.
    /// </summary>
    public class ValidationTimePeriod
    {
        public DateTime Month { get; set; }
        public int CasesReviewed { get; set; }
        public int CasesRequired { get; set; }

        public override string ToString()
        {
            return String.Format("{0:MMMM yyyy} ({1}/{2} reviewed)", Month, CasesReviewed, CasesRequired);
        }
    }
}
