// Stand-in for the SciChart charting library (not the original).
// Data series: plain data that store the appended points and their metadata.
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// Metadata carried by one data point.
    /// </summary>
    public interface IPointMetadata
    {
        bool IsSelected { get; set; }
    }

    /// <summary>
    /// A data series seen without its value types.
    /// </summary>
    public interface IDataSeries
    {
        IList XValues { get; }

        IList YValues { get; }

        IList<IPointMetadata> Metadata { get; }

        int Count { get; }
    }

    /// <summary>
    /// A data series with typed X and Y values. Metadata holds one entry per point (null where a
    /// point was appended without metadata), so it is read by the same index as the values.
    /// </summary>
    public abstract class DataSeries<TX, TY> : IDataSeries
    {
        protected readonly List<TX> _xValues = new List<TX>();
        protected readonly List<TY> _yValues = new List<TY>();
        protected readonly List<IPointMetadata> _metadata = new List<IPointMetadata>();

        public IList<TX> XValues
        {
            get { return _xValues; }
        }

        public IList<TY> YValues
        {
            get { return _yValues; }
        }

        public IList<IPointMetadata> Metadata
        {
            get { return _metadata; }
        }

        public int Count
        {
            get { return _xValues.Count; }
        }

        IList IDataSeries.XValues
        {
            get { return _xValues; }
        }

        IList IDataSeries.YValues
        {
            get { return _yValues; }
        }
    }

    /// <summary>
    /// A series of X, Y points, kept in the order they are appended.
    /// </summary>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
    {
        public void Append(TX x, TY y)
        {
            Append(x, y, null);
        }

        public void Append(TX x, TY y, IPointMetadata pointMetadata)
        {
            _xValues.Add(x);
            _yValues.Add(y);
            _metadata.Add(pointMetadata);
        }
    }
}
