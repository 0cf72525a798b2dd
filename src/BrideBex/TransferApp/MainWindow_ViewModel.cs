/*
 * Supplies the main window's bound data. Three collections are loaded from the database once, when
 * the view model is built, and three preset highlight flags are set by the window. Each flag
 * setter raises a property-change notification under its public name so bound controls update.
 */
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using BrideBex.TransferApp.Models;
using System.Collections.ObjectModel;

namespace BrideBex.TransferApp
{
	internal class MainWindow_ViewModel : NotificationObject
	{
		/// <summary>
		/// Built from the connection passed in and used only by the constructor.
		/// </summary>
		private DBAccessor dbAccessor;

		//Observabled Collections
		public ObservableCollection<CyvavikMonthStatus> CyvavikStatus { get; set; }
		public ObservableCollection<BriMonthStatus> BriStatus { get; set; }
		public ObservableCollection<UploadLogItem> UploadLog { get; set; }

		//Preset Highlight Properties
		private bool _presetHighlightRecommended;
		public bool PresetHighlightRecommended
		{
			get { return _presetHighlightRecommended; }
			set
			{
				_presetHighlightRecommended = value;
				RaisePropertyChanged( "PresetHighlightRecommended" );
			}
		}
		private bool _presetHightlightHistorical;
		public bool PresetHighlightHistorical
		{
			get { return _presetHightlightHistorical; }
			set
			{
				_presetHightlightHistorical = value;
				RaisePropertyChanged( "PresetHighlightHistorical" );
			}
		}
		private bool _presetHighlightLastMonth;
		public bool PresetHighlightLastMonth
		{
			get { return _presetHighlightLastMonth; }
			set
			{
				_presetHighlightLastMonth = value;
				RaisePropertyChanged( "PresetHighlightLastMonth" );
			}
		}

		public MainWindow_ViewModel( CyvavikConnection connection )
		{
			dbAccessor = new DBAccessor( connection );
			// The collections are filled eagerly here from three accessor calls. No code shown
			// here refreshes them afterwards.
			CyvavikStatus = new ObservableCollection<CyvavikMonthStatus>( dbAccessor.GetStatus() );
			BriStatus = new ObservableCollection<BriMonthStatus>( dbAccessor.GetBriStatus() );
			UploadLog = new ObservableCollection<UploadLogItem>( dbAccessor.GetLog() );
		}
	}
}
