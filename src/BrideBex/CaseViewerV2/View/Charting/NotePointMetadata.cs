/*
 * Per-point metadata for note points. It carries the note text, a selection flag and the full
 * GenericRecord behind the point. CaseViewerChartList's click handler checks hit-point metadata
 * for this type and raises DataPointClicked with FullValue. Each setter raises a change
 * notification on every assignment, even when the value is unchanged.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using SciChart.Charting.Model.DataSeries;

namespace BrideBex.CaseViewerV2.View.Charting
{
    public class NotePointMetadata : NotificationObject, IPointMetadata
    {
        private string _noteValue;
        private bool _isSelected;
        private GenericRecord _fullValue;

        public string NoteValue
        {
            get { return _noteValue; }
            set
            {
                _noteValue = value;
                this.RaisePropertyChanged("NoteValue");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.RaisePropertyChanged("IsSelected");
            }
        }

        public GenericRecord FullValue
        {
            get { return _fullValue; }
            set
            {
                _fullValue = value;
                this.RaisePropertyChanged("FullValue");
            }
        }
    }
}
