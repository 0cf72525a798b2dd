/*
 * Builds one case's lab grid from its lab records. The accessor first makes the time columns from
 * the labs and the case date, then makes the row groups from the same labs against those columns.
 * The columns are then grouped by calendar day to form the date headers.
 */
using BrideBex.CaseViewerV2.Logic;
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// The case's lab grid: one column per distinct lab time, grouped under its date, and one row
    /// per configured lab that has values.
    /// </summary>
    public class LabControlViewmodel : NotificationObject
    {
        public List<LabGridColumnHeader> ColumnHeaders { get; set; }

        public List<LabTimeGroup> TimeGroups { get; set; }

        public List<LabGridGroup> LabGroups { get; set; }

        private LabRecord _selectedRecord;
        public LabRecord SelectedRecord
        {
            get { return _selectedRecord; }
            set { _selectedRecord = value; RaisePropertyChanged(nameof(SelectedRecord)); }
        }

        public LabControlViewmodel(DbAccessor accessor, CaseModel caseData)
        {
            var labs = caseData.CaseRecords.OfType<LabRecord>().ToList();
            // A case with no time passes DateTime.MinValue to both accessor calls.
            var caseDate = caseData.CaseTime ?? DateTime.MinValue;

            ColumnHeaders = accessor.GenerateLabGridColumnHeaders(labs, caseDate);
            LabGroups = accessor.GenerateLabGridRowHeaders(labs, caseDate, ColumnHeaders);

            // Groups keep the column order, one per day in the order first met. Each name is the
            // day in the current culture's short date format.
            TimeGroups = ColumnHeaders.GroupBy(x => x.Time.Date)
                                      .Select(g => new LabTimeGroup { GroupName = g.Key.ToString("d"), Values = g.ToList() })
                                      .ToList();
        }
    }
}
