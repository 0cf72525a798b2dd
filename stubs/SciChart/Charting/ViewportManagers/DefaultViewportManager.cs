// Stand-in for the SciChart charting library (not the original).

namespace SciChart.Charting.ViewportManagers
{
    /// <summary>
    /// Manages what a surface shows.
    /// </summary>
    public interface IViewportManager
    {
    }

    /// <summary>
    /// The plain viewport manager. The stand-in draws nothing, so it holds no state.
    /// </summary>
    public class DefaultViewportManager : IViewportManager
    {
    }
}
