using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.ContentAreas;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.RenderableSeries;

namespace BrideBex.CaseViewerV2.View.Charting
{
    /// <summary>
    /// Contains three SciChartSurface's representing multi-plot arrangement with
    /// different row shapes for different data types.
    /// </summary>
    public partial class CaseViewerChartList : UserControl
    {
        /// <summary>
        /// Creates a new CaseViewerChartList
        /// </summary>
        public CaseViewerChartList()
        {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Identifies the MyItemsSource dependency property.
        /// </summary>
        public static readonly DependencyProperty MyItemsSourceProperty =
            DependencyProperty.Register("MyItemsSource", typeof(IEnumerable), typeof(CaseViewerChartList), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the SharedXVisibleRange dependency property.
        /// </summary>
        public static readonly DependencyProperty SharedXVisibleRangeProperty =
            DependencyProperty.Register("SharedXVisibleRange", typeof(IRange), typeof(CaseViewerChartList), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the GroupColumnWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupColumnWidthProperty =
            DependencyProperty.Register("GroupColumnWidth", typeof(GridLength), typeof(CaseViewerChartList), new UIPropertyMetadata(GridLength.Auto));

        /// <summary>
        /// Identifies the ConceptColumnWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ConceptColumnWidthProperty =
            DependencyProperty.Register("ConceptColumnWidth", typeof(GridLength), typeof(CaseViewerChartList), new UIPropertyMetadata(GridLength.Auto));

        /// <summary>
        /// Identifies the ChartColumnWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ChartColumnWidthProperty =
            DependencyProperty.Register("ChartColumnWidth", typeof(GridLength), typeof(CaseViewerChartList), new UIPropertyMetadata(new GridLength(1, GridUnitType.Star)));

        #endregion

        /// <summary>
        /// The object to display as charts / groups of charts
        /// </summary>
        public IEnumerable MyItemsSource
        {
            get { return (IEnumerable)GetValue(MyItemsSourceProperty); }
            set { SetValue(MyItemsSourceProperty, value); }
        }

        /// <summary>
        /// Sets the XAxis for all series to match this range (used to adjust zoom programmatically)
        /// </summary>
        public IRange SharedXVisibleRange
        {
            get { return (IRange)GetValue(SharedXVisibleRangeProperty); }
            set { SetValue(SharedXVisibleRangeProperty, value); }
        }

        /// <summary>
        /// A DependencyProperty supporting binding of the chart group column width.
        /// </summary>
        public GridLength GroupColumnWidth
        {
            get { return (GridLength)GetValue(GroupColumnWidthProperty); }
            set { SetValue(GroupColumnWidthProperty, value); }
        }

        /// <summary>
        /// A DependencyProperty supporting binding of the chart concept column width.
        /// </summary>
        public GridLength ConceptColumnWidth
        {
            get { return (GridLength)GetValue(ConceptColumnWidthProperty); }
            set { SetValue(ConceptColumnWidthProperty, value); }
        }

        /// <summary>
        /// A DependencyProperty supporting binding of the chart column width.
        /// </summary>
        public GridLength ChartColumnWidth
        {
            get { return (GridLength)GetValue(ChartColumnWidthProperty); }
            set { SetValue(ChartColumnWidthProperty, value); }
        }

        #region Raisable Events

        /// <summary>
        /// Raise the DataPointClicked event
        /// </summary>
        /// <param name="record"></param>
        protected virtual void OnDataPointClicked(GenericRecord record)
        {

            // Event args are built only when there is a subscriber.
            if (DataPointClicked != null)
            {
                DataPointClickedEventArgs args = new DataPointClickedEventArgs();
                args.RecordClicked = record;
                DataPointClicked(this, args);
            }
        }

        /// <summary>
        /// Event to signal that a user clicked on a WHEN_LISTED data point
        /// </summary>
        public event EventHandler<DataPointClickedEventArgs> DataPointClicked;

        #endregion


        #region XAML Event Handlers

        private void SciChartSurface_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SciChart.Charting.Visuals.SciChartSurface surface = (SciChart.Charting.Visuals.SciChartSurface)sender;
            // Hit tests are done in the coordinates of the plot area (GridLinesPanel), not the
            // whole surface.
            Point mousePosition = e.GetPosition(surface.GridLinesPanel as UIElement);

            // Discover what renderableseries are under the mouse
            foreach (var series in surface.RenderableSeries)
            {
                // Test for hits
                var hitResult = series.HitTest(mousePosition, true);

                if (hitResult.IsHit)
                {
                    // Get the hit point x,y coordinates in data values
                    SeriesInfo hitSeriesInfo = series.GetSeriesInfo(hitResult);
                    var xValue = hitSeriesInfo.XValue;
                    var yValue = hitSeriesInfo.YValue;
                    var meta = hitSeriesInfo.PointMetadata;

                    // Only points carrying NotePointMetadata pass a record on. Hits on other
                    // series are ignored.
                    if (meta is NotePointMetadata)
                    {
                        NotePointMetadata nMeta = (NotePointMetadata)meta;
                        this.OnDataPointClicked(nMeta.FullValue);
                    }
                }
            }
        }

        /// <summary>
        /// Event which is raised to inform listeners that a chart label was clicked.
        /// To access the clicked records, use the ListClicked property.
        /// </summary>
        public event EventHandler<ChartLabelClickedEventArgs> ChartLabelClicked;

        /// <summary>
        /// Raises the ChartLabelClicked event.
        /// To access the clicked records, use the ListClicked property.
        /// </summary>
        /// <param name="records">The list of GenericRecords rendered in the clicked
        /// chart or group</param>
        protected virtual void OnChartLabelClicked(List<GenericRecord> records)
        {
            // Append is true only while Left Shift is held. Right Shift does not count.
            bool appending = Keyboard.IsKeyDown(Key.LeftShift);
            ChartLabelClickedEventArgs args = new ChartLabelClickedEventArgs();
            args.ListClicked = records;
            args.Append = appending;
            // With no subscribers this does nothing.
            ChartLabelClicked?.Invoke(this, args);
        }

        /// <summary>
        /// Handle a chart label click if it is not a group select label.
        /// 
        /// Casts the chart, label and passes both to the OnChartLabelClicked
        /// method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartLabel_Click(object sender, RoutedEventArgs e)
        {
            Button senderItem = ((Button)sender);
            // The sender's DataContext is the ChartItem bound by the row template.
            ChartItem chItem = (ChartItem)senderItem.DataContext;
            this.OnChartLabelClicked(chItem.OriginalRecords);
        }

        /// <summary>
        /// Distributes a group click down to all contained charts,
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartGroup_Click(object sender, RoutedEventArgs e)
        {
            // The group button is bound to GroupSelectEnabled, so this only fires for groups that
            // allow group selection.
            ChartGroup group = (ChartGroup)((Button)sender).DataContext;
            List<GenericRecord> groupRecords = new List<GenericRecord>();
            foreach(ChartItem item in group.Charts)
            {
                // Charts with null or empty record lists add nothing. A group where every chart is
                // empty still raises the event, with an empty list.
                if(item.OriginalRecords == null 
                    || item.OriginalRecords.Count == 0)
                {
                    continue;
                }
                groupRecords.AddRange(item.OriginalRecords);
            }
            // Records from all charts are merged into one time order. Nullable.Compare puts
            // records with no ListingTime before any dated record. List.Sort is not stable, so
            // records with equal times may come out in any order.
            groupRecords.Sort((a, b) => Nullable.Compare<DateTime>(a.ListingTime, b.ListingTime));
            this.OnChartLabelClicked(groupRecords);
        }

        private void ChartGroupClose_Click(object sender, RoutedEventArgs e)
        {
            ChartGroup group = (ChartGroup)((Button)sender).DataContext;
            // Toggles open and shut. The button's trigger shows "+" while shut and "-" while open.
            group.IsOpen = !group.IsOpen;
        }

        #endregion
    }
}
