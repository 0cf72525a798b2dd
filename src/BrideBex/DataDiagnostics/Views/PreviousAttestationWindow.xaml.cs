/*
 * Shows a past attestation of a diagnostic in a window whose data context is a view model built by
 * the caller. The view model chooses which chart control to display by the diagnostic's exact
 * runtime type. It also computes, up front, the axis ranges and category labels that control binds
 * to. Its members are plain auto-properties that raise no change notification, so values must be
 * set in the constructor for bindings to see them.
 */
using BrideBex.DataDiagnostics.Data;
using BrideBex.DataDiagnostics.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.DataDiagnostics.Views
{
    public partial class PreviousAttestationWindow : Window
    {
        PreviousAttestationWindow_ViewModel _vm;
        public PreviousAttestationWindow(PreviousAttestationWindow_ViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            this.DataContext = _vm;
        }
    }

    public class PreviousAttestationWindow_ViewModel : NotificationObject
    {
        public UserControl DisplayedControl { get; set; }
        public Diagnostic SelectedDiagnostic { get; set; }
        public DiagnosticResult DisplayedResult { get; set; }
        public DiagnosticAttestation Attestation { get; set; }
        public SciChart.Data.Model.DoubleRange ChartYRange { get; set; }
        public SciChart.Data.Model.DateRange ChartXRange { get; set; }
        public SciChart.Data.Model.DoubleRange ChartBarXRange { get; set; }
        public CategoryLabelProvider LabelProvider { get; set; }
        public PreviousAttestationWindow_ViewModel(Diagnostic diagnostic, DiagnosticAttestation attestation, DiagnosticResult result)
        {
            this.SelectedDiagnostic = diagnostic;
            this.Attestation = attestation;
            this.DisplayedResult = result;

            // Exact type comparison: a subclass of either chart diagnostic matches neither branch,
            // leaving DisplayedControl and every range null.
            if(diagnostic.GetType() == typeof(LineChartDiagnostic))
            {
                this.DisplayedControl = new LineChartDiagnosticControl();
                var lcDiagnostic = (LineChartDiagnostic)diagnostic;

                // Y range is chosen in priority order: both explicit bounds, then a percentage
                // scale, then the largest value, then a fixed 0 to 5. Example: bounds 2 and 8 give
                // 1.99 to 8.01, while a largest value of 200 with no bounds and no percentage
                // gives 0 to 202.
                if(lcDiagnostic.LowerYBound.HasValue && lcDiagnostic.UpperYBound.HasValue)
                {
                    this.ChartYRange = new SciChart.Data.Model.DoubleRange(lcDiagnostic.LowerYBound.Value - .01, lcDiagnostic.UpperYBound.Value + .01);
                }
                else if(lcDiagnostic.IsPercentage)
                {
                    this.ChartYRange = new SciChart.Data.Model.DoubleRange(-.01, 1.01);
                }
                else if(lcDiagnostic.LargestValue.HasValue)
                {
                    this.ChartYRange = new SciChart.Data.Model.DoubleRange(0, lcDiagnostic.LargestValue.Value * 1.01);
                }
                else
                {
                    this.ChartYRange = new SciChart.Data.Model.DoubleRange(0, 5);
                }

                // A result of any other type leaves ChartXRange null, so the X axis gets no
                // explicit range.
                var lcResult = result as LineChartDiagnosticResult;
                if(lcResult != null)
                {
                    this.ChartXRange = new SciChart.Data.Model.DateRange(lcResult.RangeLeft, lcResult.RangeRight);
                }

            }
            else if (diagnostic.GetType() == typeof(BarChartDiagnostic))
            {
                this.DisplayedControl = new BarChartDiagnosticControl();
                // As DataDiagnosticsWindow_ViewModel's UpdateXRange and UpdateYRange do for bars.
                this.LabelProvider = new CategoryLabelProvider { LabelProviderDictionary = (result as BarChartDiagnosticResult)?.Labels };
                // The cast cannot fail because of the type check above; bars sit on a numeric X
                // axis from 0 to LastValue, and the Y axis is fixed at 0 to 1.
                this.ChartBarXRange = new SciChart.Data.Model.DoubleRange(0, ((BarChartDiagnostic)diagnostic).LastValue);
                this.ChartYRange = new SciChart.Data.Model.DoubleRange(0, 1);
            }
        }
    }
}
