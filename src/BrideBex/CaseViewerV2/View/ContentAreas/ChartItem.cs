using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.Charting;
using BrideBex.Helpers;
using SciChart.Charting.ViewportManagers;
using SciChart.Data.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace BrideBex.CaseViewerV2.View.ContentAreas
{
    /// <summary>
    /// Contains the source data for a single row of the Chart listing
    /// </summary>
    public class ChartItem : NotificationObject
    {
        /// <summary>
        /// Starts as an empty collection so the surface's RenderableSeries binding always has a
        /// collection, even before any series are added.
        /// </summary>
        private ObservableCollection<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries> _seriesViewModels = new ObservableCollection<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries>();
        private string _chartLabel;
        private DefaultViewportManager _viewManager;
        private bool _useAlternateColor;
        private bool _isDisplayedInList;
        private bool _isTimeAxisVisible;
        private double _chartHeight;
        private List<GenericRecord> _originalRecords;
        private DoubleRange _chartYRange;
        private bool _displayYAxis;
        private CaseChartControlViewModel _parent;


        /// <summary>
        /// The label
        /// </summary>
        public string ChartLabel
        {
            get { return _chartLabel; }
            set
            {
                _chartLabel = value;
                RaisePropertyChanged("ChartLabel");
            }
        }

        /// <summary>
        /// A shared viewport used to adjust the visible range of all charts.
        /// </summary>
        public DefaultViewportManager ViewManager
        {
            get { return _viewManager; }
            set
            {
                _viewManager = value;
                RaisePropertyChanged("ViewManager");
            }
        }

        /// <summary>
        /// Whether to apply the darker background color to the ChartRow
        /// </summary>
        public bool UseAlternateRowColor
        {
            get { return _useAlternateColor; }
            set
            {
                _useAlternateColor = value;
                RaisePropertyChanged("UseAlternateRowColor");
            }
        }

        /// <summary>
        /// Whether to show this row's series in non-single-plot mode
        /// </summary>
        public bool IsDisplayedInList
        {
            get { return _isDisplayedInList; }
            set
            {
                _isDisplayedInList = value;
                RaisePropertyChanged("IsDisplayedInList");
            }
        }

        /// <summary>
        /// Whether to display the time axis (in all mode, only displayed for the bottom row,
        /// in single plot mode, not displayed for any row)
        /// </summary>
        public bool IsTimeAxisVisible
        {
            get { return _isTimeAxisVisible; }
            set
            {
                _isTimeAxisVisible = value;
                RaisePropertyChanged("IsTimeAxisVisible");
            }
        }

        /// <summary>
        /// The height of the surface displaying this row. 
        /// </summary>
        public double ChartHeight
        {
            get { return _chartHeight; }
            set
            {
                _chartHeight = value;
                RaisePropertyChanged("ChartHeight");
            }
        }

        /// <summary>
        /// The list of records from which the DisplaySeries was rendered. It can safely
        /// be used to log information about the records being cherry-picked and displayed
        /// by the algorithm to highlight entries containing useful information.
        /// </summary>
        public List<GenericRecord> OriginalRecords
        {
            get { return _originalRecords; }
            set
            {
                _originalRecords = value;
                RaisePropertyChanged("OriginalRecords");
            }
        }

        /// <summary>
        /// The series and their in-chart information. See SeriesViewModel for definition
        /// </summary>
        public ObservableCollection<SciChart.Charting.Visuals.RenderableSeries.IRenderableSeries> DisplaySeries
        {
            get { return _seriesViewModels; }
            set
            {
                _seriesViewModels = value;
                RaisePropertyChanged("DisplaySeries");
            }
        }

        /// <summary>
        /// The minimum and maximum value of this item's display range.
        /// </summary>
        public DoubleRange ChartYRange
        {
            get { return _chartYRange; }
            set
            {
                _chartYRange = value;
                RaisePropertyChanged("ChartYRange");
            }
        }

        /// <summary>
        /// The boolean flag to show the y axis (determined by YAxisType
        /// and whether or not the data event contains any non-zero, non-null values)
        /// </summary>
        public bool DisplayYAxis
        {
            get { return _displayYAxis; }
            set
            {
                _displayYAxis = value;
                RaisePropertyChanged("DisplayYAxis");
            }
        }

        /// <summary>
        /// The view model which contains this chart.
        /// </summary>
        public CaseChartControlViewModel Parent
        {
            get { return _parent; }
            // Unlike the other properties, this raises no change notification, so bindings to
            // Parent do not update.
            set { _parent = value; }
        }

        /// <summary>
        /// Initialize a Row with basic values
        /// </summary>
        public ChartItem()
        {
            UseAlternateRowColor = false;
            // NaN is WPF's automatic height. The row template also sets MinHeight 50, so an unset
            // row sizes to its content but is never shorter than 50.
            ChartHeight = double.NaN;
            // Hidden by default. The caller has to switch it on for whichever row should carry the
            // time axis.
            IsTimeAxisVisible = false;
            DisplayYAxis = false;
            // Starts empty rather than null, so clicking a label on a row with no records passes
            // on an empty list.
            OriginalRecords = new List<GenericRecord>();
            // The Y axis uses AutoRange Never, so this 0 to 1 range is exactly what is shown until
            // it is replaced. StringGridSeries draws against the values 0, 0.2 and 1.
            ChartYRange = new DoubleRange(0.0, 1.0);            
        }
    }
}
