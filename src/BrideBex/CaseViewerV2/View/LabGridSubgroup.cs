/*
 * Plain data holders for a lab grid: a named subgroup of lab records with a row-colour flag, and
 * time groups of column headers that carry a timestamp and display flags. Each constructor creates
 * an empty Values list so callers can add to it at once, while OriginalValues and GroupName stay
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using BrideBex.CaseViewerV2.Model;

namespace BrideBex.CaseViewerV2.View
{
    public class LabGridSubgroup
    {
        public string LabName { get; set; }

        public List<LabRecord> OriginalValues { get; set; }

        public List<LabRecord> Values { get; set; }

        public LabGridSubgroup(string name)
        {
            LabName = name;
            Values = new List<LabRecord>();
        }

        public bool UseAlternateRowColor { get; set; }
    }

    public class LabTimeGroup { 
        public string GroupName { get; set; }
        public List<LabGridColumnHeader> Values { get; set; }

        public LabTimeGroup()
        { 
            Values = new List<LabGridColumnHeader>();
        }
    }

    public class LabGridColumnHeader
    {
        public DateTime Time { get; set; }

        public bool IsDateOfSurgery { get; set; }

        public bool DisplayDate { get; set; }
    }
}
