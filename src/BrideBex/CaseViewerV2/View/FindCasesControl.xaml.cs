/*
 * Code-behind for a case-search control: its button, key and mouse handlers read the
 * FindCasesControlViewModel from DataContext and drive it. Most quick-filter handlers follow one
 * order: turn on a filter flag, write its term or start/end values, then call ForceImmediateSearch
 * so the search runs on the values just set. Date presets are worked out from DateTime.Today or
 * from the view model's month properties. The remaining handlers open the selected case, commit
 * typed text on Enter, or import a case list, and show a MessageBox when these cannot go ahead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for FindCasesControl.xaml
    /// </summary>
    public partial class FindCasesControl : UserControl
    {
        public FindCasesControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only clears DisplayResults on the view model; no search is forced here. Like every
        /// handler below, the hard cast throws if DataContext holds another type, and a null
        /// DataContext fails on the first property access.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            viewModel.DisplayResults = false;

        }

        // Common filter quick-click buttons.
        private void CABG_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            viewModel.ProcedureTextFilterEnabled = true;
            viewModel.ProcedureSearchTerm = "Coronary Artery Bypass";

            viewModel.ForceImmediateSearch();
        }

        /// <summary>
        /// The pediatric preset (0 to 17) and the adult preset (18 to 90) share no whole age. Each
        /// one overwrites both bounds, so pressing one after the other keeps only the last range.
        /// </summary>
        private void AgePed_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            viewModel.AgeFilterEnabled = true;
            viewModel.AgeSearchStart = 0;
            viewModel.AgeSearchEnd = 17;

            viewModel.ForceImmediateSearch();
        }

        private void AgeAdult_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            viewModel.AgeFilterEnabled = true;
            viewModel.AgeSearchStart = 18;
            viewModel.AgeSearchEnd = 90;

            viewModel.ForceImmediateSearch();
        }

        private void LaborAnalgesia_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            viewModel.ProcedureTextFilterEnabled = true;
            viewModel.ProcedureSearchTerm = "Labor Analgesia";

            viewModel.ForceImmediateSearch();
        }

        private void LaborEpidural_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            viewModel.ProcedureTextFilterEnabled = true;
            viewModel.ProcedureSearchTerm = "Labor Epidural";

            viewModel.ForceImmediateSearch();
        }

        private void KneeArthroplasty_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            viewModel.ProcedureTextFilterEnabled = true;
            viewModel.ProcedureSearchTerm = "Knee Arthroplasty";

            viewModel.ForceImmediateSearch();
        }

        private void CaseThisMonth_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            DateTime start = viewModel.ThisMonth;
            // The end is DaysInMonth - 1 days after start. If start is the 1st, this lands on the
            // last day of that month: Feb 1, 2024 plus 28 days is Feb 29.
            DateTime end = start.AddDays(DateTime.DaysInMonth(start.Year, start.Month) - 1);

            viewModel.SurgeryDateFilterEnabled = true;
            viewModel.SurgeryDateSearchStart = start;
            viewModel.SurgeryDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void CaseLastMonth_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            // Same month-span sum as the current-month preset, but based on PreviousMonth from the
            // view model.
            DateTime start = viewModel.PreviousMonth;
            DateTime end = start.AddDays(DateTime.DaysInMonth(start.Year, start.Month) - 1);

            viewModel.SurgeryDateFilterEnabled = true;
            viewModel.SurgeryDateSearchStart = start;
            viewModel.SurgeryDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void CaseTwoMonthsAgo_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            // Same month-span sum, based on TwoMonthsAgo.
            DateTime start = viewModel.TwoMonthsAgo;
            DateTime end = start.AddDays(DateTime.DaysInMonth(start.Year, start.Month) - 1);

            viewModel.SurgeryDateFilterEnabled = true;
            viewModel.SurgeryDateSearchStart = start;
            viewModel.SurgeryDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedTwoMonths_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            DateTime start = viewModel.TwoMonthsAgo;
            // This end adds the full DaysInMonth rather than DaysInMonth - 1, so it lands one day
            // later than the end in CaseTwoMonthsAgo_Click.
            DateTime end = viewModel.TwoMonthsAgo.AddDays(DateTime.DaysInMonth(viewModel.TwoMonthsAgo.Year, viewModel.TwoMonthsAgo.Month));

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = start;
            viewModel.OpenedDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void CasesYearToDate_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            // The range runs from January 1 of the current year through today.
            DateTime start = new DateTime(DateTime.Today.Year, 1, 1);
            DateTime end = DateTime.Today;

            viewModel.SurgeryDateFilterEnabled = true;
            viewModel.SurgeryDateSearchStart = start;
            viewModel.SurgeryDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedToday_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            // Start and end are the same date, so the range covers just today.
            DateTime start = DateTime.Today;
            DateTime end = DateTime.Today;

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = start;
            viewModel.OpenedDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedYesterday_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            DateTime start = DateTime.Today.AddDays(-1);
            DateTime end = DateTime.Today.AddDays(-1);

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = start;
            viewModel.OpenedDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedThisWeek_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            // DayOfWeek counts Sunday as 0, so stepping back by its value always lands on a
            // Sunday. On a Wednesday (3) it steps back 3 days, and the end six days later is
            // Saturday.
            var startOfWeek = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
            var endOfWeek = startOfWeek.AddDays(6);

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = startOfWeek;
            viewModel.OpenedDateSearchEnd = endOfWeek;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedLastWeek_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            // Stepping back a further 7 days gives the Sunday-to-Saturday week before the current
            // one. On a Wednesday that is 10 days back.
            var startOfWeek = DateTime.Today.AddDays(-((int)DateTime.Today.DayOfWeek + 7));
            var endOfWeek = startOfWeek.AddDays(6);

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = startOfWeek;
            viewModel.OpenedDateSearchEnd = endOfWeek;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedLastMonth_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            int year = DateTime.Today.Year;
            // In January, Month - 1 gives 0. The branch below turns that into December of the
            // previous year before any DateTime is built, since month 0 would throw.
            int month = DateTime.Today.Month - 1;
            if (month == 0)
            {
                year--;
                month = 12;
            }

            DateTime start = new DateTime(year, month, 1);
            // DaysInMonth gives the last calendar day of the month, leap years included, so the
            // end falls on that month's last day.
            DateTime end = new DateTime(year, month, DateTime.DaysInMonth(year, month));

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = start;
            viewModel.OpenedDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void OpenedThisMonth_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            int year = DateTime.Today.Year;
            int month = DateTime.Today.Month;

            // Spans the whole current calendar month, including the days that are still to come.
            DateTime start = new DateTime(year, month, 1);
            DateTime end = new DateTime(year, month, DateTime.DaysInMonth(year, month));

            viewModel.OpenedDateFilterEnabled = true;
            viewModel.OpenedDateSearchStart = start;
            viewModel.OpenedDateSearchEnd = end;

            viewModel.ForceImmediateSearch();
        }

        private void OpenInNewTab_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;

            // With no case selected, the handler shows a prompt and stops before asking the view
            // model to open anything.
            if (viewModel.SelectedCase == null)
            {
                MessageBox.Show("Please select a case to open");
                return;
            }
            // A false return from OpenSelectedCaseInNewTab is reported to the user with the
            // tab-limit message.
            if (!viewModel.OpenSelectedCaseInNewTab())
            {
                MessageBox.Show("Unable to open case in new window. Application is limited to four tab maximum.");
            }
        }

        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            // Opens whatever SelectedCase holds; unlike the new-tab handler, no null check happens
            // here.
            viewModel.OpenSelectedCase();
        }

        private void WatermarkedTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // A TextBox Text binding normally writes back only on focus loss. Pushing the typed
            // text to its bound property first makes the forced search use what was just typed. If
            // the sender is not a WatermarkedTextBox, the ?. skips the update and the search runs
            // on the old value.
            if (e.Key == Key.Enter)
            {
                (sender as WatermarkedTextBox)?.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
                viewModel.ForceImmediateSearch();
            }
        }

        private void ImportList_Click(object sender, RoutedEventArgs e)
        {
            FindCasesControlViewModel viewModel = (FindCasesControlViewModel)DataContext;
            try
            { 
                // The bare catch handles any exception from the import and shows one format
                // message, whatever the actual cause.
                viewModel.ImportCaseList();
            }
            catch
            {
                MessageBox.Show("There was an issue loading the case list you provided. Please make sure each CYVAVIK Case ID is on a separate line with no other text.");
            }
        }
    }
}
