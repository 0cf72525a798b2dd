/*
 * Builds the rows of a case's time chart from its mapped, dated records and keeps the one
 * horizontal range that they all show. The constructor filters the records once and hands each
 * concept's subset to AddChart, which picks a line, note or text series for the row. It then sets
 * each group's open state, the row striping and the time axis, and calls ZoomPreset to pick the
 * first range. ZoomPreset, ZoomIn and ZoomOut act only by replacing SharedXVisibleRange and
 * raising its change notice. The open and closed group names are read back from both group lists,
 * so the same layout can be passed to a later chart.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.Charting;
using BrideBex.Helpers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BrideBex.CaseViewerV2.View.ContentAreas
{
    /// <summary>
    /// The case chart: one group per chart config section, one row per concept that has dated
    /// records, plus a Notes group of all notes. Every row shares one viewport and one time range.
    /// </summary>
    public class CaseChartControlViewModel : NotificationObject
    {
        private readonly CaseModel _caseData;
        /// <summary>
        /// One manager, handed to every ChartItem that AddChart builds.
        /// </summary>
        private readonly DefaultViewportManager _viewManager = new DefaultViewportManager();

        /// <summary>
        /// Listed ahead of ChartGroups whenever the open and closed group names are collected.
        /// </summary>
        public List<ChartGroup> FrozenChartGroups { get; } = new List<ChartGroup>();

        public List<ChartGroup> ChartGroups { get; } = new List<ChartGroup>();

        private object _selectedItem;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set { _selectedItem = value; RaisePropertyChanged(nameof(SelectedItem)); }
        }

        private object _previousSelectedItem;
        public object PreviousSelectedItem
        {
            get { return _previousSelectedItem; }
            set { _previousSelectedItem = value; RaisePropertyChanged(nameof(PreviousSelectedItem)); }
        }

        /// <summary>
        /// Set to a DateRange by ZoomPreset and by Zoom, and Zoom does nothing while it holds any
        /// other kind of range.
        /// </summary>
        private IRange _sharedXVisibleRange;
        public IRange SharedXVisibleRange
        {
            get { return _sharedXVisibleRange; }
            set { _sharedXVisibleRange = value; RaisePropertyChanged(nameof(SharedXVisibleRange)); }
        }

        /// <summary>
        /// Groups named in closedGroups start closed unless also named in expandedGroups.
        /// </summary>
        public CaseChartControlViewModel(CaseModel caseData, List<ChartConfig> config, List<string> expandedGroups, List<string> closedGroups)
        {
            _caseData = caseData;
            // Later steps read Time.Value without a check, and this filter is what keeps it from
            // being null.
            var mapped = caseData.CaseRecords.OfType<MappedGenericRecord>().Where(r => r.Time != null).ToList();

            // A null config yields no config groups, but the Notes group is still built.
            foreach (var section in config ?? new List<ChartConfig>())
            {
                var group = new ChartGroup(section.Name);
                foreach (var concept in section.AllowedConcepts)
                {
                    // Notes are left out here so that they appear only in the Notes group. A
                    // concept listed in two sections gets a row in each.
                    AddChart(group, concept, mapped.Where(r => !(r is NoteRecord) && r.Concepts[0].MappedAs == concept));
                }
                // A section is dropped when none of its concepts has records, because AddChart
                // adds no row for an empty set.
                if (group.Charts.Count > 0) ChartGroups.Add(group);
            }

            var notes = new ChartGroup("Notes");
            // One row per mapped concept among the notes, in the order in which GroupBy first
            // meets each concept.
            foreach (var byConcept in mapped.OfType<NoteRecord>().GroupBy(r => r.Concepts[0].MappedAs))
            {
                AddChart(notes, byConcept.Key, byConcept);
            }
            // Added even when it has no rows.
            ChartGroups.Add(notes);

            var rowCounter = 0;
            foreach (var group in ChartGroups)
            {
                // expandedGroups wins: a group named in both lists opens, and a group named in
                // neither also opens. Both lists must be non-null.
                group.IsOpen = !closedGroups.Contains(group.GroupName) || expandedGroups.Contains(group.GroupName);
                foreach (var chart in group.Charts)
                {
                    // The count runs across all groups, not per group. Groups of 2 and 3 rows get
                    // false,true and then false,true,false.
                    chart.UseAlternateRowColor = rowCounter++ % 2 == 1;
                }
            }
            // Only the last row of the last non-empty group shows the time axis, and if no group
            // has rows then no row shows it.
            var lastChart = ChartGroups.LastOrDefault(g => g.Charts.Count > 0)?.Charts.Last();
            if (lastChart != null) lastChart.IsTimeAxisVisible = true;

            // Runs last because ZoomPreset reads the records of the rows built above.
            ZoomPreset("Anesthesia");
        }

        /// <summary>
        /// Numeric records draw as a line, notes as clickable points, anything else as text
        /// at each change.
        /// </summary>
        private void AddChart(ChartGroup group, CyvavikConcept concept, IEnumerable<MappedGenericRecord> records)
        {
            // Sorting by time puts points in order before they are appended. An empty set returns
            // before anything is added, so no empty row appears.
            var ordered = records.OrderBy(r => r.Time).Cast<GenericRecord>().ToList();
            if (ordered.Count == 0) return;

            var item = new ChartItem
            {
                ChartLabel = concept.Alias ?? concept.ConceptName,
                ViewManager = _viewManager,
                OriginalRecords = ordered,
                IsDisplayedInList = true,
                Parent = this
            };

            var data = new XyDataSeries<DateTime, double>();
            // The first record decides the kind of row. The sets passed in are either all notes
            // (from the Notes group) or contain no notes.
            if (ordered[0] is NoteRecord)
            {
                foreach (var record in ordered)
                {
                    // Every note sits at y 0.5, and the note itself travels in the point metadata.
                    data.Append(record.Time.Value, 0.5, new NotePointMetadata { NoteValue = record.Value, FullValue = record });
                }
                item.DisplaySeries.Add(new NoteSeries { DataSeries = data, Stroke = Colors.Blue });
            }
            else if (ordered.All(r => r.NumericValue != null))
            {
                // Reached only when every record has a number. A single missing value sends the
                // whole row to the text branch.
                foreach (var record in ordered)
                {
                    data.Append(record.Time.Value, record.NumericValue.Value);
                }
                var min = ordered.Min(r => r.NumericValue.Value);
                var max = ordered.Max(r => r.NumericValue.Value);
                // The pad is a tenth of the spread, so values 80 to 120 give 76 to 124. A flat
                // row, such as all 5, is padded by 1 to give 4 to 6, which keeps the range from
                // being empty.
                var pad = max > min ? (max - min) * 0.1 : 1;
                item.ChartYRange = new DoubleRange(min - pad, max + pad);
                item.DisplayYAxis = true;
                item.DisplaySeries.Add(new FastLineRenderableSeries { DataSeries = data, Stroke = Colors.Blue });
            }
            else
            {
                foreach (var record in ordered)
                {
                    // Text points sit at y 0 with the value in the metadata, and a null value
                    // becomes an empty string.
                    data.Append(record.Time.Value, 0, new StringPointMetadata { StringValue = record.Value ?? "" });
                }
                item.DisplaySeries.Add(new StringGridSeries { DataSeries = data, Stroke = Colors.DimGray });
            }

            group.Charts.Add(item);
        }

        /// <summary>
        /// "Anesthesia": the span of the charted intraoperative records; "Case Day": the day of the
        /// case; "All Data": every charted record. An empty span falls back to the case day.
        /// </summary>
        public void ZoomPreset(string preset)
        {
            // Only records of the rows that were built count, so records that got no row never
            // affect a preset.
            var charted = ChartGroups.SelectMany(g => g.Charts).SelectMany(c => c.OriginalRecords);
            if (preset == "Anesthesia")
            {
                // Anesthesia keeps only these record kinds. Any preset name other than Anesthesia
                // or Case Day uses every charted record.
                charted = charted.Where(r => r is PhysioRecord || r is MedRecord || r is IORecord || r is StaffRecord || r is NoteRecord);
            }
            var times = charted.Select(r => r.Time.Value).ToList();

            // A case without a time uses today.
            var caseDay = (_caseData.CaseTime ?? DateTime.Today).Date;
            // Both Case Day and an empty record set show the span from midnight to the next
            // midnight.
            if (preset == "Case Day" || times.Count == 0)
            {
                SharedXVisibleRange = new DateRange(caseDay, caseDay.AddDays(1));
                return;
            }

            var pad = TimeSpan.FromMinutes(10);
            // Records from 08:00 to 11:30 give a shown span of 07:50 to 11:40.
            SharedXVisibleRange = new DateRange(times.Min() - pad, times.Max() + pad);
        }

        /// <summary>
        /// Halves the shown span about its middle.
        /// </summary>
        public void ZoomIn()
        {
            Zoom(0.5);
        }

        /// <summary>
        /// Doubles the shown span about its middle.
        /// </summary>
        public void ZoomOut()
        {
            Zoom(2);
        }

        private void Zoom(double factor)
        {
            // Returns unless the range has DateTime bounds.
            var range = SharedXVisibleRange as IRange<DateTime>;
            if (range == null) return;

            // For 10:00 to 12:00 the middle is 11:00. A factor of 0.5 gives half = 30 min, so the
            // span becomes 10:30 to 11:30, and a factor of 2 gives 09:00 to 13:00.
            var half = TimeSpan.FromTicks((long)((range.Max - range.Min).Ticks * factor / 2));
            var middle = range.Min + TimeSpan.FromTicks((range.Max - range.Min).Ticks / 2);
            SharedXVisibleRange = new DateRange(middle - half, middle + half);
        }

        /// <summary>
        /// Names of the open groups, so the next case's chart opens the same ones.
        /// </summary>
        public List<string> GetVisibleMeasureGroups()
        {
            // Frozen groups come first. A name present in both lists is returned twice.
            return FrozenChartGroups.Concat(ChartGroups).Where(g => g.IsOpen).Select(g => g.GroupName).ToList();
        }

        /// <summary>
        /// The complement of GetVisibleMeasureGroups, in the shape that the constructor's
        /// closedGroups argument takes.
        /// </summary>
        public List<string> GetClosedGroups()
        {
            return FrozenChartGroups.Concat(ChartGroups).Where(g => !g.IsOpen).Select(g => g.GroupName).ToList();
        }
    }
}
