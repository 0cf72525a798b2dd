/*
 * Window shell that builds a MainWindowViewModel from a connection, makes it the DataContext and
 * forwards case loading and the tab add and close clicks to it.
 */
using BrideBex.CaseViewerV2.Logic;
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using BrideBex.CaseViewerV2.Model;
namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        MainWindowViewModel _vm;

        public MainWindow(CyvavikConnection connection, Guid? caseId = null)
        {
            _vm = new MainWindowViewModel(connection);

            // Set before InitializeComponent, so the XAML bindings find the view model as soon as
            // they are created.
            DataContext = _vm;

            InitializeComponent();

            if (caseId != null)
            {
                // LoadNewCase's default tabIndex is 0, so the case opens in the first tab.
                _vm.LoadNewCase(caseId.Value);

            }
        }

        public void OpenNewCase(Guid caseId) {
            _vm.LoadNewCase(caseId);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void AddTab_Click(object sender, RoutedEventArgs e)
        {
            _vm.CreateTab();
        }

        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            // Each close button's DataContext is the tab view model it belongs to, which is handed
            // to CloseTab.
            var tab = (CaseTabContentsControlViewModel)(sender as Button).DataContext;
            _vm.CloseTab(tab);
        }

    }
}
