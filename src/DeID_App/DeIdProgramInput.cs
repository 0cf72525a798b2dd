/*
 * Carries the scrub settings to the background worker as values fixed by the constructor: an
 * optional date range, the case selection number and a case ID string.
 */
using System;

namespace DeID_App
{
    /// <summary>
    /// The scrub settings handed to the background worker.
    /// </summary>
    public class DeIdProgramInput
    {
        public DateTime? DateFrom { get; private set; }
        public DateTime? DateTo { get; private set; }
        public int CaseSelection { get; private set; }
        public string CyvavikCaseID { get; private set; }

        public DeIdProgramInput(DateTime? dateFrom, DateTime? dateTo, int caseSelection, string cyvavikCaseID)
        {
            DateFrom = dateFrom;
            DateTo = dateTo;
            CaseSelection = caseSelection;
            CyvavikCaseID = cyvavikCaseID;
        }
    }
}
