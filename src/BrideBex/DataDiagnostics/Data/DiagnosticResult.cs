using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrideBex.DataDiagnostics.Data
{
    /// <summary>
    /// One build's result of a diagnostic for one institution. A result starts as NotRun until
    /// its data rate it.
    /// </summary>
    public class DiagnosticResult
    {
        public Guid BuildId { get; set; }
        public string LastExecuted { get; set; }
        public ResultType ResultSummary { get; set; } = ResultType.NotRun;
        public DiagnosticAttestation CurrentAttestation { get; set; }

        /// <summary>
        /// Null until the attestations have been loaded.
        /// </summary>
        public List<DiagnosticAttestation> PreviousAttestations { get; set; }
    }

    /// <summary>
    /// Monthly values, with the chart range and the background bands drawn behind them.
    /// </summary>
    public class LineChartDiagnosticResult : DiagnosticResult
    {
        public XyDataSeries<DateTime, double> Data { get; set; }
        public DateTime RangeLeft { get; set; }
        public DateTime RangeRight { get; set; }
        public double RangeTop { get; set; }
        public DateTime GraceLeft { get; set; }
        public DateTime GraceRight { get; set; }
        public double FailBottom { get; set; }
        public double FailTop { get; set; }
        public double WarningBottom { get; set; }
        public double WarningTop { get; set; }
        public double PassBottom { get; set; }
        public double PassTop { get; set; }
        public double OverWarningBottom { get; set; }
        public double OverWarningTop { get; set; }
        public double OverFailBottom { get; set; }
        public double OverFailTop { get; set; }
    }

    /// <summary>
    /// Bars at X = 0, 1, 2 ...; Labels maps each X to its category text.
    /// </summary>
    public class BarChartDiagnosticResult : DiagnosticResult
    {
        public XyDataSeries<double, double> Data { get; set; }
        public Dictionary<double, string> Labels { get; } = new Dictionary<double, string>();
    }

    /// <summary>
    /// Metadata of a line chart point: whether its month is excluded for covid.
    /// </summary>
    public class LineChartLabelPoint : IPointMetadata, INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsCovidExcluded { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }

    /// <summary>
    /// Metadata of a bar: its category text.
    /// </summary>
    public class BarChartLabelPoint : IPointMetadata
    {
        public BarChartLabelPoint(string label)
        {
            Label = label;
        }

        public string Label { get; private set; }

        public bool IsSelected { get; set; }
    }
}
