// Stand-in for the SciChart charting library (not the original).
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// Binds a surface's RenderableSeries to a collection of series on the DataContext: a binding
    /// on the given path.
    /// </summary>
    public class SeriesBinding : MarkupExtension
    {
        public SeriesBinding(string path)
        {
            Path = path;
        }

        [ConstructorArgument("path")]
        public string Path { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Path).ProvideValue(serviceProvider);
        }
    }
}
