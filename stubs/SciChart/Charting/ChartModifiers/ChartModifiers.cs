// Stand-in for the SciChart charting library (not the original).
// Modifiers are plain WPF elements attached to a surface; the stand-in draws nothing and
// handles no mouse input of its own.
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// A modifier attached to a surface.
    /// </summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        /// <summary>
        /// The surface this modifier is attached to.
        /// </summary>
        public virtual ISciChartSurface ParentSurface { get; set; }
    }

    /// <summary>
    /// Several modifiers attached to one surface. Its children share its surface.
    /// </summary>
    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        private ISciChartSurface _parentSurface;

        public ModifierGroup()
        {
            ChildModifiers = new ObservableCollection<ChartModifierBase>();
            ChildModifiers.CollectionChanged += ChildModifiers_CollectionChanged;
        }

        public ObservableCollection<ChartModifierBase> ChildModifiers { get; private set; }

        public override ISciChartSurface ParentSurface
        {
            get { return _parentSurface; }
            set
            {
                _parentSurface = value;
                foreach (ChartModifierBase child in ChildModifiers)
                {
                    child.ParentSurface = value;
                }
            }
        }

        private void ChildModifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ChartModifierBase child in e.NewItems)
                {
                    child.ParentSurface = _parentSurface;
                }
            }
        }
    }

    /// <summary>
    /// Shows the values under the mouse.
    /// </summary>
    public class RolloverModifier : ChartModifierBase
    {
    }

    /// <summary>
    /// Selects data points. Subclasses decide which points are under a position by overriding
    /// GetSeriesInfoAt.
    /// </summary>
    public class DataPointSelectionModifier : ChartModifierBase
    {
        /// <summary>
        /// The points of the surface's valid series that a hit test finds at the given position.
        /// </summary>
        protected virtual IEnumerable<SeriesInfo> GetSeriesInfoAt(Point point)
        {
            if (ParentSurface == null)
            {
                yield break;
            }
            foreach (IRenderableSeries series in ParentSurface.RenderableSeries)
            {
                if (IsSeriesValid(series))
                {
                    HitTestInfo hitTestInfo = series.HitTest(point, false);
                    if (hitTestInfo.IsHit)
                    {
                        yield return series.GetSeriesInfo(hitTestInfo);
                    }
                }
            }
        }

        /// <summary>
        /// A series can have points selected when it has a data series.
        /// </summary>
        protected bool IsSeriesValid(IRenderableSeries series)
        {
            return series != null && series.DataSeries != null;
        }
    }
}
