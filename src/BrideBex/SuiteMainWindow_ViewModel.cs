/*
 * Holds the current profile name and two application button states for the suite main window; the
 * setters store values directly, and ProfileAvailable is derived from the profile name.
 */
using BrideBex.Helpers;

namespace BrideBex
{
	/// <summary>
	/// View model for the suite main window holding the current profile name and button states.
	/// </summary>
	public class SuiteMainWindow_ViewModel : ViewModel {
		private string _CurrentProfileName;
		public string CurrentProfileName {
			get {
				return _CurrentProfileName;
			}
			set {
				this._CurrentProfileName = value;
			}
		}
		private ApplicationButtonState _CaseViewerButtonState;
		public ApplicationButtonState CaseViewerButtonState {
			get {
				return this._CaseViewerButtonState;
			}
			set {
				this._CaseViewerButtonState = value;
			}
		}
		private ApplicationButtonState _DataDiagnosticsButtonState;

		public ApplicationButtonState DataDiagnosticsButtonState {
			get {
				return this._DataDiagnosticsButtonState;
			}
			set {
				this._DataDiagnosticsButtonState = value;
			}
		}
		/// <summary>
		/// True for any name other than exactly "[NONE]", including null.
		/// </summary>
		public bool ProfileAvailable {
			get {
				return this.CurrentProfileName != "[NONE]";
			}
		}
	}
}
