using System.Collections.Generic;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// One lab category of the lab grid and its shown labs.
    /// </summary>
    public class LabGridGroup
    {
        public string GroupName { get; set; }

        public List<LabGridSubgroup> Labs { get; set; }

        public bool UseAlternateRowColor { get; set; }

        public LabGridGroup(string name)
        {
            GroupName = name;
            Labs = new List<LabGridSubgroup>();
        }
    }
}
