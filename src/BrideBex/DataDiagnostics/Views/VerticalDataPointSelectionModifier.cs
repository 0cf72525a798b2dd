/*
 * Replaces the hit test of the charting library's data-point selection modifier with a vertical
 * slice test, so a click matches a point by its X position alone. For every valid series hit at
 * that X, it writes the point's X value into the data context's SelectedPoint. It then yields the
 * series info for the base class to turn into a selection.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Collections.Generic;
using System.Windows;

namespace BrideBex.DataDiagnostics.Views
{
    public class VerticalDataPointSelectionModifier : DataPointSelectionModifier
    {
        protected override IEnumerable<SeriesInfo> GetSeriesInfoAt(Point point)
        {
            if (this.ParentSurface != null && this.ParentSurface.RenderableSeries.Count > 0)
            {
                foreach (var renderableSeries in this.ParentSurface.RenderableSeries)
                {
                    if (this.IsSeriesValid(renderableSeries))
                    {
                        // The false argument leaves the slice test without interpolation, so only
                        // an actual data point is hit.
                        var hitTestInfo = renderableSeries.VerticalSliceHitTest(point, false);

                        if (hitTestInfo.IsVerticalHit)
                        {
                            // Return the series info back to the base class so it can process it and produce the selection information
                            var seriesInfo = renderableSeries.GetSeriesInfo(hitTestInfo);
                            DataDiagnosticsWindow_ViewModel vm = DataContext as DataDiagnosticsWindow_ViewModel;
                            if (vm == null)
                            {
                                // Without that view model the hit is skipped entirely, so nothing
                                // is selected.
                                continue;
                            }
                            // As an iterator, this runs only as the caller enumerates; when
                            // several series are hit, the last one enumerated sets SelectedPoint.
                            vm.SelectedPoint = seriesInfo.RenderableSeries.DataSeries.XValues[seriesInfo.DataSeriesIndex];
                            yield return seriesInfo;
                        }
                    }
                }
            }
        }
    }
}
