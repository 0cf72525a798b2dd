/*
 * Code-behind for the dashboard window. It creates the MainWindow_ViewModel, which becomes the
 * binding source, and passes button and grid events to it or to its Overview_ViewModel and
 * LogViewer_ViewModel. The overview grid has no fixed columns: the overview view model calls back
 * into UpdateOverviewGridStyle whenever a different overview table is selected. Cell selections in
 * that grid flow back to the view model as module, source system and month. The Organizations grid
 * is filled directly from the view model each time that tab is entered.
 */
using BrideBex.ConnectionManagement;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Windows.Data;
using Microsoft.Win32;
using System.ComponentModel;
using BrideBex.ImportManagerDashboard.LogViewer;
using System.Windows.Input;
using System.Security.Cryptography;

namespace BrideBex.ImportManagerDashboard;

public partial class MainWindow : Window {

    MainWindow_ViewModel ViewModel;

    /// <summary>
    /// The view model is built before InitializeComponent and is handed this window. Its overview
    /// worker's completion handler calls UpdateOverviewGridStyle, and that handler is posted to the
    /// UI thread, so it runs only after this constructor has created the grid.
    /// </summary>
    public MainWindow(CyvavikConnection connection) {
        ViewModel = new MainWindow_ViewModel(connection, this);
        DataContext = ViewModel;
        InitializeComponent();
    }

    #region LogsTab

    /// <summary>
    /// Rebuilds every column from the table's schema. "Module" and "Source System" become plain
    /// text columns. Every other column holds one month and becomes a coloured status cell with the
    /// rotated header style. Calling this again with a new table discards the old columns first.
    /// </summary>
    public void UpdateOverviewGridStyle(DataTable data) {
        OverviewDataGrid.Columns.Clear();

        foreach (DataColumn column in data.Columns) {
            if(column.ColumnName == "Module" || column.ColumnName == "Source System") {
                DataGridTextColumn textColumn = new DataGridTextColumn();
                textColumn.Header = column.ColumnName;
                textColumn.Binding = new Binding(column.ColumnName);
                OverviewDataGrid.Columns.Add(textColumn);
            }else {
                DataGridTemplateColumn templateColumn = new DataGridTemplateColumn();
                templateColumn.Header = column.ColumnName;
                // Each cell's background is its month's status, read from the row by column name.
                FrameworkElementFactory statusCell = new FrameworkElementFactory(typeof(Border));
                statusCell.SetValue(Border.MarginProperty, new Thickness(1));
                // The indexer path "[name]" looks the value up on the row view by column name.
                // Month headers such as "03-24" therefore still bind even though they could not be
                // used as property names.
                statusCell.SetBinding(Border.BackgroundProperty, new Binding("[" + column.ColumnName + "]") { Converter = (IValueConverter)Resources["StatusToBrushConverter"] });
                templateColumn.CellTemplate = new DataTemplate { VisualTree = statusCell };
                templateColumn.HeaderStyle = (Style)OverviewDataGrid.Resources["RotatedHeader"];
                OverviewDataGrid.Columns.Add(templateColumn);
            }
        }
    }

    /// <summary>
    /// Nothing is exported if the dialog is cancelled. ShowDialog returns a nullable bool, so only
    /// an explicit true goes on.
    /// </summary>
    void ExportLogs(object sender, RoutedEventArgs e) {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Filter = "Excel Workbook (*.xlsx)|*.xlsx";
        saveFileDialog.DefaultExt = "xlsx";
        saveFileDialog.FileName = "ImportManagerLogs.xlsx"; 
        if (saveFileDialog.ShowDialog() == true) {
            ViewModel.LogViewer_ViewModel.ExportLogs(saveFileDialog.FileName);
        }
    }

    private void CheckColumns(object sender, RoutedEventArgs e) {
        ViewModel.CheckColumns();
    }

    private void ParseFileData(object sender, RoutedEventArgs e) {
        ViewModel.ParseFileData();
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
        HandoffSettings.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }

    private void CancelParseFileData(object sender, RoutedEventArgs e) {
        ViewModel.CancelParseFileData();
    }

    /// <summary>
    /// Only the first selected cell is used. Its row's first two values are passed as module and
    /// source system by position, so the overview table must keep those two columns first. The
    /// column header, in "MM-yy" form, is parsed to the first day of that month; for example,
    /// "03-24" gives 1 March 2024.
    /// </summary>
    private void OverviewDataGrid_SelectionChanged(object sender, SelectedCellsChangedEventArgs e) {
        DataGrid dataGrid = sender as DataGrid;

        if (dataGrid.SelectedCells.Count == 0) return;

        string columnHeader = dataGrid.SelectedCells[0].Column.Header.ToString();

        // The text columns carry no month, so selecting one of them leaves the current selection
        // as it is.
        if (columnHeader == "Module" || columnHeader == "Source System") {
            return;

        }else {
            ViewModel.Overview_ViewModel.ChangeModuleMonth(((DataRowView)dataGrid.SelectedCells[0].Item)[0].ToString(), ((DataRowView)dataGrid.SelectedCells[0].Item)[1].ToString(), DateTime.ParseExact(columnHeader, "MM-yy", null) );
        }       
    }

    /// <summary>
    /// Each target-date element's DataContext is the TargetDateLevel it displays, and that becomes
    /// the current target date.
    /// </summary>
    private void TargetDateClick(object sender, MouseButtonEventArgs e) {
        ViewModel.Overview_ViewModel.ChangeTargetDate( (TargetDateLevel)((Grid)sender).DataContext );
    }


    #endregion

    #region OrganizationsTab

    private void TabItem_MouseDown(object sender, MouseButtonEventArgs e) {
    }

    /// <summary>
    /// SelectionChanged also bubbles up from the ComboBoxes and DataGrids inside the tabs, so this
    /// handler runs for those too. Metadata is reloaded only when the tab selection itself changes
    /// to Organizations.
    /// </summary>
    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        TabControl tabControl = sender as TabControl;
        TabItem selectedTab = tabControl.SelectedItem as TabItem;
        string header = selectedTab?.Header as string;

        // Checking OriginalSource filters out the bubbled events. The metadata is queried again on
        // every switch to this tab, so the grid shows current data.
        if(e.OriginalSource == tabControl && header == "Organizations") {
            DataTable orgMetadata = ViewModel.GetOrganizationMetadata();
            OrganizationMetadataDataGrid.ItemsSource = orgMetadata.DefaultView;
        }
    }

    #endregion

}
