/*
 * Per-point metadata holding the text for one event. StringGridSeries reads StringValue by point
 * index to label its row. IsSelected is stored and notified, but StringGridSeries does not read
 * it. Each setter raises a change notification on every assignment.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;

namespace BrideBex.CaseViewerV2.View.Charting
{
    public class StringPointMetadata : NotificationObject, IPointMetadata
    {
        private string _stringValue;
        private bool _isSelected;


        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                _stringValue = value;
                this.RaisePropertyChanged("StringValue");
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
    }
}
