/*
 * Drives the upload setup screen. It shows case counts and PHI and BRI status read through stored
 * procedures, and lets the user pick a case selection, an optional date range and a worker thread
 * count. Preset buttons fill in the selection and dates, and changes to those inputs recompute the
 * counts and the preset highlights held on the view model. On transfer, the options are gathered
 * and checked, and a monthly preview is fetched and confirmed in a dialog. Only then is a progress
 * window started and this window closed. Each database call opens its own connection from the
 * shared connection details.
 */
using GemBox.Spreadsheet;
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using BrideBex.Properties;
using BrideBex.TransferApp.Models;
using Spicy.Standardization;
using SqlTableLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.TransferApp
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Connection details used to build a fresh SqlConnection for each query here, and passed
		/// on to the view model and the progress window.
		/// </summary>
		CyvavikConnection m_connection;

		public MainWindow( CyvavikConnection connection )
		{
			m_connection = connection;
			// The view model is set before InitializeComponent, so bindings resolve against it as
			// the XAML loads. Its constructor already reads from the database.
			DataContext = new MainWindow_ViewModel( connection );
			InitializeComponent();
			Radio_AllAwaiting.IsChecked = true;
			// Offers one to eight threads as boxed integers; the saved setting is then selected
			// from among them.
			for ( int i = 1; i <= 8; i++ )
			{
				ThreadSettingCombobox.Items.Add( i );
			}
			int setting = Settings.Default.UploaderThreadCount;
			ThreadSettingCombobox.SelectedItem = setting;
			// GetPhiCaseCount handles its own SqlException, so this catch reports failures from
			// GetCaseCount. It is kept apart from the BRI check so that check still runs after a
			// count failure.
			try
			{
				GetCaseCount();
				GetPhiCaseCount();
			}
			catch ( SqlException ex )
			{
				ErrorReportRequest.AlertUser( "There was an issue returning case counts", LogEventSeverity.Error, ex, "Transfer" );
			}
			try
			{
				checkboxBri.IsChecked = GetBriEnabled();
			}
			catch ( SqlException ex )
			{
				ErrorReportRequest.AlertUser( "Unable to determine if BRI is enabled.", LogEventSeverity.Error, ex, "Transfer" );
			}
			// Applies the recommended preset last, so the window opens with that selection and
			// date range.
			UploadPreset_Recommended( this, null );
		}

		private void WindowLoaded( object sender, RoutedEventArgs e )
		{
		}

		private void TransferButton_Click( object sender, RoutedEventArgs e )
		{
			// The radio buttons map to All or AllAwaiting. Invalid stands for neither being
			// checked and stops the transfer with an error.
			UploadOptions options = new UploadOptions();

			//Get selected case selection type from radio buttons
			if ( Radio_All.IsChecked == true )
				options.selectivity = SelectionType.All;
			else if ( Radio_AllAwaiting.IsChecked == true )
				options.selectivity = SelectionType.AllAwaiting;
			else
				options.selectivity = SelectionType.Invalid;

			// If nothing was checked...
			if ( options.selectivity == SelectionType.Invalid )
			{
				MessageBox.Show( "There is a problem with the case selection. Please make sure an option under case selection is checked.", "Error", MessageBoxButton.OK, MessageBoxImage.Error );
			}
			else
			{
				// Uploading every case, including ones already uploaded, needs an extra
				// confirmation; Cancel abandons the click.
				if ( options.selectivity == SelectionType.All )
				{
					MessageBoxResult result = MessageBox.Show( "You have selected to upload ALL cases in your CYVAVIK database, even those that have been already uploaded. This is likely to take a very long time if the CYVAVIK database is large.\n\nAre you sure you want to do this?", "Warning!", MessageBoxButton.OKCancel, MessageBoxImage.Warning );
					if ( result == MessageBoxResult.Cancel )
						return;
				}

				// Collect the rest of the upload options
				options.useDateRange = checkboxDateRange.IsChecked ?? false;
				options.startDate = DatePicker_Start.SelectedDate;
				options.endDate = DatePicker_End.SelectedDate;
				// IsValidDateRange is consulted only when the range checkbox is on, so picker
				// values are not checked otherwise.
				if ( options.useDateRange && !options.IsValidDateRange() )
				{
					MessageBox.Show( "Invalid Date Range: Make sure both start and end dates have a value and the end date is not before the start date.", "Error", MessageBoxButton.OK, MessageBoxImage.Error );
				}
				else
				{
					// An indeterminate BRI checkbox counts as enabled. BRI-only is forced off
					// whenever BRI updating is off, so BRI-only can be true only when BRI updating
					// is also on.
					options.updateBri = checkboxBri.IsChecked ?? true;
					options.updateBriOnly = options.updateBri ? checkboxUpdateBriOnly.IsChecked ?? false : false;
					// Modularity starts at zero and gains bit 1 only for a NewOnly selection that
					// is not BRI-only.
					options.modularity = 0;
					if ( options.updateBriOnly == false )
					{
						if ( options.selectivity == SelectionType.NewOnly )
						{
							options.modularity |= 1;
						}
					}
					// Clearing the dates when no range is used means the preview and the upload
					// both receive null dates.
					if ( options.useDateRange == false )
					{
						options.startDate = null;
						options.endDate = null;
					}

					// Ask the user if they are sure they want to continue with the given upload.
					List<PreviewMonth> previewResult = new List<PreviewMonth>();
					// The preview query returns one row per month. Its 120-second timeout is
					// longer than the 30-second default the other queries here keep.
					using ( SqlConnection connection = new SqlConnection( m_connection.BuildConnectionString() ) )
					{
						connection.Open();
						using ( SqlCommand cmd = connection.CreateCommand() )
						{
							cmd.CommandText = "getCasesPreview";
							cmd.Parameters.AddWithValue( "@selectivity", (int)options.selectivity );
							cmd.Parameters.AddWithValue( "@startDate", options.startDate );
							cmd.Parameters.AddWithValue( "@endDate", options.endDate );

							cmd.CommandType = CommandType.StoredProcedure;
							cmd.CommandTimeout = 120;
							using ( SqlDataReader reader = cmd.ExecuteReader() )
							{
								while ( reader.Read() )
								{
									PreviewMonth newRow = new PreviewMonth();
									newRow.Month = (DateTime)reader["Month"];
									newRow.CaseCount = (int)reader["Case_Count"];
									newRow.EarliestDate = (DateTime)reader["Min_Case_Date"];
									newRow.LatestDate = (DateTime)reader["Max_Case_Date"];
									previewResult.Add( newRow );
								}
							}
						}
					}
					UploadAssestationWindow dialog = new UploadAssestationWindow( previewResult );
					dialog.ShowDialog();
					// A false Result from the confirmation dialog ends the click without
					// uploading.
					if ( dialog.Result == false )
					{
						return;
					}

					// The progress window takes over the upload, and this window closes right
					// after starting it.
					ProgressWindow progressWindow = new ProgressWindow( m_connection, options );
					progressWindow.Show();
					progressWindow.StartUpload();
					Close();
				}
			}
		}

		/// <summary>
		/// Puts a message chosen by the count into PhiNumLabel. Counts of 0 and 1 get their own
		/// wording, and any other value, such as 5, gives "There are 5 cases that need to be PHI
		/// scrubbed." A SqlException is reported as a warning and leaves a failure message in the
		/// label instead of propagating.
		/// </summary>
		private void GetPhiCaseCount()
		{
			try
			{
				int phiCount = -1;
				using ( SqlConnection connection = new SqlConnection( m_connection.BuildConnectionString() ) )
				{
					connection.Open();
					using ( SqlCommand cmd = connection.CreateCommand() )
					{
						cmd.CommandText = "TransferApp_GetPhiCount";
						cmd.CommandType = CommandType.StoredProcedure;
						phiCount = (int)cmd.ExecuteScalar();
					}
				}
				switch ( phiCount )
				{
					case 0:
						PhiNumLabel.Text = "All cases have been PHI scrubbed.";
						break;
					case 1:
						PhiNumLabel.Text = "There is 1 case that needs to be PHI scrubbed.";
						break;
					default:
						PhiNumLabel.Text = "There are " + phiCount.ToString() + " cases that need to be PHI scrubbed.";
						break;
				}
			}
			catch ( SqlException ex )
			{
				PhiNumLabel.Text = "WARNING! PHI reporting failed.";
				ErrorReportRequest.AlertUser( "There was an issue reporting the number of cases needing PHI scrubbing. This is likely caused by a missing stored procedure in the CYVAVIK_MAS database.", LogEventSeverity.Warning, ex, "Transfer" );
			}
		}

		/// <summary>
		/// Only a scalar of exactly 1 counts as enabled; any other integer gives false.
		/// SqlException propagates to the caller.
		/// </summary>
		private bool GetBriEnabled()
		{
			using ( SqlConnection connection = new SqlConnection( m_connection.BuildConnectionString() ) )
			{
				connection.Open();
				using ( SqlCommand cmd = connection.CreateCommand() )
				{
					cmd.CommandText = "TransferApp_BriEnabled";
					cmd.CommandType = CommandType.StoredProcedure;
					int enabled = (int)cmd.ExecuteScalar();
					return enabled == 1;
				}
			}
		}

		/// <summary>
		/// Both labels are reset to 0 before querying. Because the totals are written only after
		/// all rows are read, a failure during the query leaves zeros rather than stale counts.
		/// </summary>
		private void GetCaseCount( DateTime? start = null, DateTime? end = null )
		{
			AllCount.Content = "0";
			AwaitingCount.Content = "0";

			using ( SqlConnection connection = new SqlConnection( m_connection.BuildConnectionString() ) )
			{
				connection.Open();
				using ( SqlCommand cmd = connection.CreateCommand() )
				{
					cmd.CommandText = "getUploadCount";

					// if start and end null filter none
					cmd.Parameters.AddWithValue( "@startDate", start );
					cmd.Parameters.AddWithValue( "@endDate", end );

					cmd.CommandType = CommandType.StoredProcedure;
					using ( SqlDataReader reader = cmd.ExecuteReader() )
					{
						// Case Counts
						int cAll = 0;
						int cAwaiting = 0;

						while ( reader.Read() )
						{
							// Each row pairs a status byte with a count. Statuses 0 and 2 add to
							// the awaiting total, and any other status adds to the uploaded total.
							// For example, rows (0,10), (1,30) and (2,5) give awaiting 15 and
							// uploaded 30.
							switch ( reader.GetByte( 0 ) )
							{
								// upload needed
								case 0:
									cAwaiting += reader.GetInt32( 1 );
									break;
								case 2:
									cAwaiting += reader.GetInt32( 1 );
									break;
								default:
									// already uploaded
									cAll += reader.GetInt32( 1 );
									break;
							}
						}
						// All covers every case, so awaiting is folded into the uploaded total.
						// With the example rows, All becomes 45.
						cAll += cAwaiting;
						AllCount.Content = cAll.ToString();
						AwaitingCount.Content = cAwaiting.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Shared by the date and checkbox handlers. With the range on, the two picker dates filter
		/// the counts, and either may be null. SQL errors become a warning instead of an exception.
		/// </summary>
		private void RefreshCaseCount( object sender, RoutedEventArgs e )
		{
			try
			{
				if ( checkboxDateRange.IsChecked ?? false )
				{
					// only specific CaseDates
					GetCaseCount( DatePicker_Start.SelectedDate, DatePicker_End.SelectedDate );
				}
				else
				{
					// all case Dates
					GetCaseCount();
				}
			}
			catch ( SqlException ex )
			{
				ErrorReportRequest.AlertUser( "There was an issue returning case counts.", LogEventSeverity.Warning, ex, "Transfer" );
			}
		}

		//Set dates for date range filter
		private void StartDateChanged( object sender, SelectionChangedEventArgs e )
		{
			// Picking a start with no end fills the end one month later; a start on the 10th gives
			// an end on the 10th of the next month. An existing end is left alone.
			if ( DatePicker_End.SelectedDate == null && DatePicker_Start.SelectedDate != null )
				DatePicker_End.SelectedDate = DatePicker_Start.SelectedDate.Value.AddMonths( 1 );

			RefreshCaseCount( null, null );
			UpdatePresetHighlights();
		}
		private void EndDateChanged( object sender, SelectionChangedEventArgs e )
		{
			RefreshCaseCount( null, null );
			UpdatePresetHighlights();
		}
		private void checkboxDateRange_Changed( object sender, RoutedEventArgs e )
		{
			RefreshCaseCount( null, null );
			UpdatePresetHighlights();
		}
		/// <summary>
		/// Each preset sets the radio, the checkbox and both dates together. UpdatePresetHighlights
		/// recomputes the same values to decide which preset matches the current inputs.
		/// </summary>
		private void UploadPreset_Recommended( object sender, RoutedEventArgs e )
		{
			// Recommended upload settings: All cases without an upload event with max date of last month.
			Radio_AllAwaiting.IsChecked = true;

			checkboxDateRange.IsChecked = true;
			DatePicker_Start.SelectedDate = new DateTime( 2000, 1, 1 );
			// Takes the first of the current month and steps back one day, giving the last day of
			// the previous month. If today is in March, the end is the last day of February.
			DateTime lastDayLastMonth = DateTime.Today;
			lastDayLastMonth = new DateTime( lastDayLastMonth.Year, lastDayLastMonth.Month, 1 );
			lastDayLastMonth = lastDayLastMonth.AddDays( -1 );
			DatePicker_End.SelectedDate = lastDayLastMonth;
		}
		private void UploadPreset_Historical( object sender, RoutedEventArgs e )
		{
			// Select everything but the last month.
			Radio_AllAwaiting.IsChecked = true;

			checkboxDateRange.IsChecked = true;
			DatePicker_Start.SelectedDate = new DateTime( 2000, 1, 1 );
			// Starting one month back makes the same steps land on the last day of the month
			// before last. If today is in March, the end is the last day of January.
			DateTime lastDayLastMonth = DateTime.Today.AddMonths( -1 );
			lastDayLastMonth = new DateTime( lastDayLastMonth.Year, lastDayLastMonth.Month, 1 );
			lastDayLastMonth = lastDayLastMonth.AddDays( -1 );

			DatePicker_End.SelectedDate = lastDayLastMonth;
		}
		private void UploadPreset_PreviousMonth( object sender, RoutedEventArgs e )
		{
			Radio_AllAwaiting.IsChecked = true;
			checkboxDateRange.IsChecked = true;

			// Runs from the first to the last day of the previous month. AddMonths(1).AddDays(-1)
			// from the first of a month reaches its last day, whatever the month's length.
			DateTime firstDayLastMonth = DateTime.Today.AddMonths( -1 );
			firstDayLastMonth = new DateTime( firstDayLastMonth.Year, firstDayLastMonth.Month, 1 );
			DatePicker_Start.SelectedDate = firstDayLastMonth;
			DateTime lastDayLastMonth = firstDayLastMonth.AddMonths( 1 ).AddDays( -1 );
			DatePicker_End.SelectedDate = lastDayLastMonth;
		}

		private void ThreadSettingCombobox_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// The chosen thread count is saved at once, so it becomes the selection the next time
			// the window opens.
			Settings.Default.UploaderThreadCount = (int)ThreadSettingCombobox.SelectedItem;
			Settings.Default.Save();
		}
		/// <summary>
		/// All three flags are cleared first. Each is then set only when the radio, the checkbox
		/// and both dates equal what its preset button would set. The three presets differ in start
		/// or end date, so at most one flag ends up true.
		/// </summary>
		private void UpdatePresetHighlights()
		{
			MainWindow_ViewModel viewModel = (MainWindow_ViewModel)DataContext;
			viewModel.PresetHighlightHistorical = false;
			viewModel.PresetHighlightLastMonth = false;
			viewModel.PresetHighlightRecommended = false;


			DateTime defaultMinDate = new DateTime( 2000, 1, 1 );

			// Determine Last Month Start and End
			DateTime firstDayLastMonth = DateTime.Today.AddMonths( -1 );
			firstDayLastMonth = new DateTime( firstDayLastMonth.Year, firstDayLastMonth.Month, 1 );
			DateTime lastDayLastMonth = firstDayLastMonth.AddMonths( 1 ).AddDays( -1 );
			// A null picker date never equals these values, so an empty picker leaves every
			// highlight off.
			if ( Radio_AllAwaiting.IsChecked == true && checkboxDateRange.IsChecked == true && DatePicker_Start.SelectedDate == firstDayLastMonth && DatePicker_End.SelectedDate == lastDayLastMonth)
			{
				viewModel.PresetHighlightLastMonth = true;
			}

			// Determine Historical End
			DateTime lastDayLastMonthMinusOne = DateTime.Today.AddMonths( -1 );
			lastDayLastMonthMinusOne = new DateTime( lastDayLastMonthMinusOne.Year, lastDayLastMonthMinusOne.Month, 1 );
			lastDayLastMonthMinusOne = lastDayLastMonthMinusOne.AddDays( -1 );
			if ( Radio_AllAwaiting.IsChecked == true && checkboxDateRange.IsChecked == true && DatePicker_Start.SelectedDate == defaultMinDate && DatePicker_End.SelectedDate == lastDayLastMonthMinusOne )
			{
				viewModel.PresetHighlightHistorical = true;
			}

			// Determine Recommended End
			DateTime lastMonthEndDate = DateTime.Today;
			DateTime lastDayLastMonthReccomended = new DateTime( lastMonthEndDate.Year, lastMonthEndDate.Month, 1 );
			lastDayLastMonthReccomended = lastDayLastMonthReccomended.AddDays( -1 );
			if ( Radio_AllAwaiting.IsChecked == true && checkboxDateRange.IsChecked == true && DatePicker_Start.SelectedDate == defaultMinDate && DatePicker_End.SelectedDate == lastDayLastMonthReccomended )
			{
				viewModel.PresetHighlightRecommended = true;
			}
		}
		/// <summary>
		/// Switching the selection radio can make or break a preset match, so the highlights are
		/// recomputed.
		/// </summary>
		private void Radio_AllAwaiting_Checked( object sender, RoutedEventArgs e )
		{
			UpdatePresetHighlights();
		}
		private void Radio_All_Checked( object sender, RoutedEventArgs e )
		{
			UpdatePresetHighlights();
		}
	}
}
