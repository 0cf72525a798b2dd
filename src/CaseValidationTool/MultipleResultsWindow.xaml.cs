/*
 * Shows a list of candidate case matches for the user to choose from and hands the choice back
 * through SelectedCaseMatch. The window is its own DataContext, so the markup's bindings read
 * CaseMatchList and SelectedCaseMatch directly. Cancel clears the selection before closing, while
 * OK closes and keeps it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace CaseValidationTool
{
    /// <summary>
    /// Interaction logic for MultipleResultsWindow.xaml
    /// </summary>
    public partial class MultipleResultsWindow : Window
    {
        private List<CaseMatch> m_caseMatchList;
        private CaseMatch m_selectedCaseMatch;

        public MultipleResultsWindow(List<CaseMatch> possibleMatches)
        {
            m_caseMatchList = possibleMatches;
            // Set before InitializeComponent so bindings created while the markup loads already
            // find this window as their source.
            this.DataContext = this;
            InitializeComponent();
        }

        public List<CaseMatch> CaseMatchList { get { return m_caseMatchList; } set { m_caseMatchList = value; } }

        public CaseMatch SelectedCaseMatch { get { return m_selectedCaseMatch; } set { m_selectedCaseMatch = value; } }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Callers that read SelectedCaseMatch after the window closes get null after a cancel.
            SelectedCaseMatch = null;
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The actual return case is determined by the ListBox SelectedItem, thus we can just close the window
            Close();
        }
    }

    public class UppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed Guid; a null or any other type makes this unboxing
            // cast throw.
            var guid = (Guid)value;
            return guid.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way display only: a binding that writes back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
