/*
 * Window over the diagnostics view model. The first constructor loads the catalogue through a new
 * DiagnosticDbAccessor and sets the first selections, while the second takes a view model built
 * elsewhere. Both end in Init, which builds the XAML, keeps the view model and connection, and
 * watches for institution loading to finish. The handlers pass their work to the view model or
 * open other windows on the same connection.
 */
using BrideBex.ConnectionManagement;
using BrideBex.DataDiagnostics.Data;
using BrideBex.DataDiagnostics.Logic;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideBex.DataDiagnostics.Views
{
    public partial class DataDiagnosticsWindow : Window
    {
        /// <summary>
        /// Set once in Init; every handler below works through it.
        /// </summary>
        private DataDiagnosticsWindow_ViewModel _vm;
        private CyvavikConnection _connection;

        /// <summary>
        /// Loads the catalogue: modules and priorities first, because the diagnostic definitions
        /// resolve theirs from the accessor's caches. The module is selected before the
        /// institution, so the list has been filtered once before the results load.
        /// </summary>
        public DataDiagnosticsWindow(CyvavikConnection connection)
        {
            DiagnosticDbAccessor accessor = new DiagnosticDbAccessor(connection.BuildConnectionString());
            DataDiagnosticsWindow_ViewModel vm = new DataDiagnosticsWindow_ViewModel(accessor);

            var modules = accessor.LoadModules();
            accessor.LoadPriorities();
            var institutions = accessor.LoadInstitutions();
            var diagnostics = accessor.LoadDiagnosticDefinitions();

            vm.Modules = modules;
            vm.Institutions = institutions;
            vm.Diagnostics = new ObservableCollection<Diagnostic>(diagnostics);
            // Indexed without a count check, so at least one module is required; an empty list
            // throws ArgumentOutOfRangeException here.
            vm.SelectedModule = modules[0];
            if (institutions.Count > 0)
                vm.SelectedInstitution = institutions[0];

            // Init comes after the selections, so the PropertyChanged handler is attached
            // afterwards and sees none of the changes raised above.
            Init(vm, connection);
        }

        /// <summary>
        /// A second window over a copy of another window's view model.
        /// </summary>
        public DataDiagnosticsWindow(DataDiagnosticsWindow_ViewModel vm, CyvavikConnection connection)
        {
            // Nothing is loaded here; the window shows what the given view model already holds.
            Init(vm, connection);
        }

        private void Init(DataDiagnosticsWindow_ViewModel vm, CyvavikConnection connection)
        {
            // The XAML is built before DataContext is set, so its bindings resolve against _vm
            // from the start.
            InitializeComponent();
            _vm = vm;
            _connection = connection;
            _vm.PropertyChanged += Vm_PropertyChanged;
            this.DataContext = _vm;
        }

        /// <summary>
        /// Once an institution's results have loaded, the selected diagnostic's attestation is
        /// shown for that institution.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when InstitutionLoading changes to false, not when loading starts.
            if (e.PropertyName == "InstitutionLoading" && !_vm.InstitutionLoading)
                _vm.UpdateDisplayedAttestation();
        }

        private void NewWindow_Click(object sender, RoutedEventArgs e)
        {
            // The new window gets MakeCopy's result, not this view model, and shares the
            // connection.
            new DataDiagnosticsWindow(_vm.MakeCopy(), _connection).Show();
        }

        private void OpenCaseList_Click(object sender, RoutedEventArgs e)
        {
            _vm.LoadAvailableCases();
        }

        private void CloseCaseList_Click(object sender, RoutedEventArgs e)
        {
            // Closing only hides the case box; opening is left to LoadAvailableCases.
            _vm.ShowCaseSelectionBox = false;
        }

        private void OpenCase_Click(object sender, RoutedEventArgs e)
        {
            // Requires a selected case; its CyvavikCaseId opens in a separate case viewer.
            new BrideBex.CaseViewerV2.View.MainWindow(_connection, _vm.SelectedCase.CyvavikCaseId).Show();
        }

        /// <summary>
        /// Shows a previous attestation with the result of the build it was made on.
        /// </summary>
        private void PreviousAttestation_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as cast gives null when nothing is selected, and then the handler returns
            // without opening a window.
            DiagnosticAttestation attestation = ((ListView)sender).SelectedItem as DiagnosticAttestation;
            Diagnostic diagnostic = _vm.SelectedDiagnostic;
            if (attestation == null || diagnostic == null)
                return;

            DiagnosticResult result = null;
            if (diagnostic is LineChartDiagnostic)
            {
                var line = (LineChartDiagnostic)diagnostic;
                var lineResult = _vm.DbAccessor.LoadLineChartResult(line, _vm.SelectedInstitution, attestation.BuildId);
                // The bands use the span gathered over all results loaded so far, so FirstValue
                // and LastValue must already be set; LargestValue falls back to 1.
                _vm.DbAccessor.GenerateLineChartBackgroundSeries(line, lineResult, line.FirstValue.Value, line.LastValue.Value, line.LargestValue ?? 1);
                result = lineResult;
            }
            else if (diagnostic is BarChartDiagnostic)
            {
                // Bar results get no background series. A diagnostic of any other type leaves
                // result null, and the window still opens with it.
                result = _vm.DbAccessor.LoadBarChartResult((BarChartDiagnostic)diagnostic, _vm.SelectedInstitution, attestation.BuildId);
            }

            new PreviousAttestationWindow(new PreviousAttestationWindow_ViewModel(diagnostic, attestation, result)).Show();
        }
    }

    /// <summary>
    /// The colour of a result summary in the diagnostics list.
    /// </summary>
    public class ResultTypeBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value that is not a ResultType shows light gray.
            if (!(value is ResultType))
                return Brushes.LightGray;
            switch ((ResultType)value)
            {
                // Both failure kinds share red; NotRun and any unlisted value fall through to
                // light gray.
                case ResultType.Failed:
                case ResultType.FailedLowPriority:
                    return Brushes.Red;
                case ResultType.Warning:
                    return Brushes.Orange;
                case ResultType.Passed:
                    return Brushes.Green;
                case ResultType.Info:
                    return Brushes.SteelBlue;
                default:
                    return Brushes.LightGray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
