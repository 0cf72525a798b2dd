/*
 * Holds one destination database's handoff settings for editing. Each property setter writes the
 * new value straight to the database through DBAccessor.UpdateHandoffSetting, while the
 * constructor fills the backing fields directly, so building an object from loaded data writes
 * nothing back.
 */
namespace BrideBex.ImportManagerDashboard
{
    class HandoffConfiguration
    {
        public string DestinationDatabase { get; set; }
        private LabLinkingType labLinking;
        public LabLinkingType LabLinking
        {
            get { return this.labLinking; }
            set
            {
                labLinking = value;
                string valueToPass;
                //Pass the new value to the SQL config retainer.  Used in the parameter flyout.
                if (labLinking == LabLinkingType.CaseLinked) { valueToPass = "True"; }
                else { valueToPass = "False"; }
                // CaseLinked is sent as the string "True" and any other value as "False".
                DBAccessor.UpdateHandoffSetting(DestinationDatabase, "Labs - Case Linked Extract", valueToPass);
            }
        }
        private int? billingTolerance;
        public int? BillingTolerance 
        {
            get { return this.billingTolerance; }
            set
            {
                this.billingTolerance = value;
                //Pass the new value to the SQL config retainer.  Used in the parameter flyout.
                DBAccessor.UpdateHandoffSetting(DestinationDatabase, "Billing - Case Matching Minute Tolerance", this.billingTolerance);
            }
        }
        public HandoffConfiguration(string destinationDatabase, bool labLinking, int? billingTolerance)
        {
            DestinationDatabase = destinationDatabase;
            // true maps to CaseLinked and false, including a NULL read through
            // GetNullableColumn<bool>, maps to DateLinked.
            if (labLinking) { this.labLinking = LabLinkingType.CaseLinked; }
            else { this.labLinking = LabLinkingType.DateLinked; }
            this.billingTolerance = billingTolerance;
        }
    }
}
