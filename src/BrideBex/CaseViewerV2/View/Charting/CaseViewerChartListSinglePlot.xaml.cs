/*
 * Hides the secondary line series while the zoom-pan modifier holds the mouse and restores them
 * when capture ends, so a drag redraws only the first series. Both handlers cast DataContext to
 * CaseViewerChartListSinglePlotViewModel, so any other DataContext type throws
 * InvalidCastException.
 */
using BrideBex.CaseViewerV2.View.Charting;
using BrideBex.CaseViewerV2.View.ContentAreas;
using BrideBex.Helpers;
using SciChart.Charting.Model;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace BrideBex.CaseViewerV2.View.Charting
{
    /// <summary>
    /// Interaction logic for CaseViewerChartListSinglePlot.xaml
    /// </summary>
    public partial class CaseViewerChartListSinglePlot : UserControl
    {
        public CaseViewerChartListSinglePlot()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Capture begins when a zoom or pan drag starts. From then until capture is lost, only the
        /// series at index 0 keeps a visible stroke.
        /// </summary>
        private void ZoomPanModifier_GotMouseCapture(object sender, MouseEventArgs e)
        {
            ((CaseViewerChartListSinglePlotViewModel)this.DataContext).HideSecondarySeries();
        }

        private void ZoomPanModifier_LostMouseCapture(object sender, MouseEventArgs e)
        {
            ((CaseViewerChartListSinglePlotViewModel)this.DataContext).UnhideSecondarySeries();
        }
    }
}
