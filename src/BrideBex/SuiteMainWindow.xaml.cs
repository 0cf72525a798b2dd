/*
 * Hosts the launcher window: it enables each sub-application button from the roles on the Main,
 * Config and Research connections it receives, and opens the matching window or web page when a
 * button is clicked. A click goes through AppLauncherButton_Click, which passes the button name to
 * a BackgroundWorker. DoWork fetches any data that needs the network away from the UI thread, and
 * RunWorkerCompleted then builds the window through CreateWindow on the UI thread. m_openWindows
 * and CreateWindowLocked are shared by these steps, so each button has at most one tracked window
 * and only one window is built at a time. On load, the window counts the concepts that the record
 * service publishes but the local databases lack, and shows that count as a badge.
 */
using BrideBex.ConnectionManagement;
using BrideBex.EpicMappingUtility;
using BrideBex.CyvavikWebService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BrideBex
{
	/// <summary>
	/// Interaction logic for SuiteMainWindow.xaml
	/// </summary>
	public partial class SuiteMainWindow : Window {
		/// <summary>
		/// Current connections by type
		/// </summary>
		private Dictionary<CyvavikConnectionType, CyvavikConnection> m_currentConnections;

		/// <summary>
		/// The type of config profile
		/// </summary>
		private CyvavikConfigConnectionType m_configType;

		/// <summary>
		/// Prevents a second window from being created while one is being built
		/// </summary>
		private bool CreateWindowLocked = false;

		/// <summary>
		/// Open child windows by button name
		/// </summary>
		private Dictionary<string, Window> m_openWindows = new Dictionary<string, Window>();

		/// <summary>
		/// Creates new instance of the SuiteMainWindow class
		/// </summary>
		/// <param name="currentConnections">Dictionary of the current connections by type</param>
		/// <param name="profileName">Name of the connection profile</param>
		/// <param name="configType">The type of config profile</param>
		public SuiteMainWindow(Dictionary<CyvavikConnectionType, CyvavikConnection> currentConnections, string profileName, CyvavikConfigConnectionType configType) {
			// InitializeComponent must run first, because EnableButtons uses the named controls it
			// creates.
			InitializeComponent();
			m_currentConnections = currentConnections;
			this.CurrentConnectionLabel.Text = "Connection: " + profileName;
			m_configType = configType;
			// EnableButtons is called only from here, so button states reflect the connections
			// given at construction.
			this.EnableButtons();
		}

		/// <summary>
		/// Enable buttons for individual applications based on what connections are available
		/// </summary>
		private void EnableButtons() {
			// Concept browsing is turned on for every user, even with no connections at all.
			this.ConceptBrowser.IsEnabled = true;
			if (m_currentConnections.Count == 0) {
			}
			else {
                // Every check below only sets IsEnabled to true, so a user with several roles gets
                // the union of their buttons. For example, Researcher plus MRNBatcher enables
                // CaseViewerV2, ConceptBrowser, DataDiagnostics, QiDashboard and BatchMRNLookup.
                // Without a Main connection, none of these checks runs.
                if (m_currentConnections.ContainsKey(CyvavikConnectionType.Main)) {
                    CyvavikRoleGrouper mainRoles = m_currentConnections[CyvavikConnectionType.Main].Roles;
                    if (mainRoles.IsCyvavikResearcher) {
                        this.CaseViewerV2.IsEnabled = true;
                        this.ConceptBrowser.IsEnabled = true;
                        this.DataDiagnostics.IsEnabled = true;
                        this.QiDashboard.IsEnabled = true;
                    }
                    if (mainRoles.IsCyvavikVariableMapper) {
                        this.ConceptBrowser.IsEnabled = true;
                        this.LocationMapping.IsEnabled = true;
                    }
                    if (mainRoles.IsCyvavikContentDownloader) {
                        this.ContentSync.IsEnabled = true;
                    }
                    if (mainRoles.IsCaseValidator) {
                        this.CaseValidation.IsEnabled = true;
                        this.ConceptBrowser.IsEnabled = true;
                        this.CaseViewerV2.IsEnabled = true;
                        this.DataDiagnostics.IsEnabled = true;
                        this.ProviderContacts.IsEnabled = true;
                        this.BatchMRNLookup.IsEnabled = true;
                    }
                    if (mainRoles.IsCyvavikExporter) {
                        this.CyvavikTransfer.IsEnabled = true;
                        this.AqiTransfer.IsEnabled = true;
                        this.PhiScrubber.IsEnabled = true;
                        this.ProviderContacts.IsEnabled = true;
                        this.QiDashboard.IsEnabled = true;
                    }
                    if (mainRoles.IsCyvavikImporter) {
                        this.CaseViewerV2.IsEnabled = true;
                        this.PhiScrubber.IsEnabled = true;
                        this.DataDiagnostics.IsEnabled = true;
                        this.CaseValidation.IsEnabled = true;
                        this.ConceptBrowser.IsEnabled = true;
                        this.LocationMapping.IsEnabled = true;
                        this.BatchMRNLookup.IsEnabled = true;
                    }
                    // NsqipImport and STS need both roles at once; Administrator below is the only
                    // other way to enable them.
                    if (mainRoles.IsCyvavikImporter && mainRoles.IsCyvavikContentDownloader) {
                        this.NsqipImport.IsEnabled = true;
                        this.STS.IsEnabled = true;
                    }
                    if (mainRoles.IsMRNBatcher) {
                        this.BatchMRNLookup.IsEnabled = true;
                    }
                    if (mainRoles.IsAdministrator) {
                        this.CaseViewerV2.IsEnabled = true;
                        this.ConceptBrowser.IsEnabled = true;
                        this.PhiScrubber.IsEnabled = true;
                        this.ContentSync.IsEnabled = true;
                        this.CyvavikTransfer.IsEnabled = true;
                        this.AqiTransfer.IsEnabled = true;
                        this.DataDiagnostics.IsEnabled = true;
                        this.CaseValidation.IsEnabled = true;
                        this.NsqipImport.IsEnabled = true;
                        this.LocationMapping.IsEnabled = true;
                        this.ProviderContacts.IsEnabled = true;
                        this.STS.IsEnabled = true;
                        this.BatchMRNLookup.IsEnabled = true;
                        this.QiDashboard.IsEnabled = true;
                    }
                    if (mainRoles.IsPhiScrubber) {
                        this.PhiScrubber.IsEnabled = true;
                    }
                    if (mainRoles.IsCyvavikExporterRestricted) {
                        this.CyvavikTransfer.IsEnabled = true;
                        this.AqiTransfer.IsEnabled = true;
                    }
                    // Determine if variable mapping should be available
                    if (m_configType == CyvavikConfigConnectionType.LegacyEpic) {
                        this.VariableMapperAll.IsEnabled = true;
                    }
                    else if (m_currentConnections.ContainsKey(CyvavikConnectionType.Config)) {
                        CyvavikRoleGrouper configRoles = m_currentConnections[CyvavikConnectionType.Config].Roles;
                        if ((configRoles.IsAdministrator || configRoles.IsCyvavikImporter || configRoles.IsCyvavikVariableMapper) &&
                            (mainRoles.IsAdministrator || mainRoles.IsCyvavikImporter || mainRoles.IsCyvavikVariableMapper)) {
                            this.VariableMapperAll.IsEnabled = true;
                        }
                    }
                    // The dashboard depends only on the Config connection's roles; Main roles are
                    // not consulted.
                    if (m_configType == CyvavikConfigConnectionType.ImportManager) {
                        // Assumes a Config connection exists whenever the config type is
                        // ImportManager; the connection manager saves no such profile without one.
                        if (m_currentConnections[CyvavikConnectionType.Config].Roles.IsAssistantApp || m_currentConnections[CyvavikConnectionType.Config].Roles.IsAdministrator) {
                            this.ImportManagerDashboard.IsEnabled = true;
                        }
                    }
                    // Research data cleaning needs Administrator or Researcher on both the
                    // Research and the Main connection.
                    if (m_currentConnections.ContainsKey(CyvavikConnectionType.Research)) {
                        CyvavikRoleGrouper researchRoles = m_currentConnections[CyvavikConnectionType.Research].Roles;
                        if ((researchRoles.IsAdministrator || researchRoles.IsCyvavikResearcher) &&
                            (mainRoles.IsAdministrator || mainRoles.IsCyvavikResearcher)) {
                            this.ResearchDataCleaning.IsEnabled = true;
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Event handler that acts as a shortcut to open the About app window
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		private void About_Click(object sender, RoutedEventArgs e) {
			AboutWindow aboutWindow = new AboutWindow();
			aboutWindow.Owner = this;
			// The main window stays disabled while the About dialog is open and is re-enabled once
			// ShowDialog returns.
			this.IsEnabled = false;
			aboutWindow.ShowDialog();
			this.IsEnabled = true;
		}

		/// <summary>
		/// Sets up the creation of a window for an app button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AppLauncherButton_Click(object sender, RoutedEventArgs e) {
			AppLauncherButton btn = sender as AppLauncherButton;
			if (btn == null) return;
			// Keys are button names, so a second click on a button whose window is still open
			// brings that window forward instead of creating another.
			if (m_openWindows.ContainsKey(btn.Name)) m_openWindows[btn.Name].Activate();
			else {
				// Clicks that arrive while another window is being built are dropped with no
				// feedback; every path in RunWorkerCompleted releases the lock.
				if (!CreateWindowLocked) {
					this.CreateWindowLocked = true;
					BackgroundWorker createWindowWorker = new BackgroundWorker();
					createWindowWorker.DoWork += CreateWindowWorker_DoWork;
					createWindowWorker.RunWorkerCompleted += CreateWindowWorker_RunWorkerCompleted;
					// The wait cursor is cleared in every branch of RunWorkerCompleted.
					Mouse.OverrideCursor = Cursors.Wait;
					// DoWork runs on a thread-pool thread. Because the worker is started from the
					// UI thread, RunWorkerCompleted is raised back on it, where windows can be
					// created.
					createWindowWorker.RunWorkerAsync(btn.Name);
				}
			}
		}

		/// <summary>
		/// Worker that does the work of building an additional state object before creating the new window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CreateWindowWorker_DoWork(object sender, DoWorkEventArgs e) {
			string windowName = (string)e.Argument;
			object additionalState = null;
			// Only the LegacyEpic variable mapper needs data before its window exists; it makes
			// two web calls, and any exception from them arrives as e.Error.
			if (windowName == "VariableMapperAll" && m_configType == CyvavikConfigConnectionType.LegacyEpic) {
				object[] state = new object[2];
				state[0] = GetCurrentCyvavikConceptTypes();
				state[1] = GetCurrentCyvavikConcepts();
				additionalState = state;
			}
			// The name travels with the state because the completion handler has no other way to
			// know which button started the worker.
			e.Result = new KeyValuePair<string, object>(windowName, additionalState);
		}

		/// <summary>
		/// Worker that creates a new sub window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CreateWindowWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			// e.Error is tested first because reading e.Result after the worker failed throws.
			if (e.Error != null || e.Result == null) {
				MessageBox.Show("There was an issue opening the selected utility.");
				CyvavikLogging.LogEvent(string.Format("Failed to open app"), LogEventSeverity.Error, e.Error, "SuiteWindow");
				Mouse.OverrideCursor = null;
				this.CreateWindowLocked = false;
			}
			else {
				KeyValuePair<string, object> kvp = (KeyValuePair<string, object>)e.Result;
				string windowName = kvp.Key;
				object additionalState = kvp.Value;
                // These three buttons open a web page in the default browser. They are not added
                // to m_openWindows, so every click opens the page again.
                if (windowName == "ConceptBrowser" ) {
                    Process.Start("http://www.periop-group.example/concept-browser");
                    Mouse.OverrideCursor = null;
                    this.CreateWindowLocked = false;
                }
                else if (windowName == "ProviderContacts") {
                    Process.Start("https://www.quality-collab.example/AppSuite/UserManagement/");
                    Mouse.OverrideCursor = null;
                    this.CreateWindowLocked = false;
                }
                else if (windowName == "QiDashboard") {
                    Process.Start("https://www.periop-group.example/qireporting/");
                    Mouse.OverrideCursor = null;
                    this.CreateWindowLocked = false;
                }
                else {
                    // A null window means CreateWindow already showed its own message or the user
                    // declined, so only the lock needs releasing.
                    Window newWindow = this.CreateWindow(windowName, additionalState);
                    Mouse.OverrideCursor = null;
                    if (newWindow == null) this.CreateWindowLocked = false;
                    else {
                        // Closed is hooked before the window is shown, so ChildWindow_Closed can
                        // later remove the entry added below.
                        newWindow.Closed += new EventHandler(this.ChildWindow_Closed);
                        newWindow.Show();
                        m_openWindows.Add(windowName, newWindow);
                        this.CreateWindowLocked = false;
                    }
                }
			}
		}

		/// <summary>
		/// Creates the window of the application belonging to the given button
		/// </summary>
		/// <param name="name">Name of the button that was clicked</param>
		/// <param name="additionalState">State built before the window is created</param>
		/// <returns>The new window - null if no window could be created</returns>
		private Window CreateWindow(string name, object additionalState) {
			// A name that matches no case leaves newWindow null, and nothing opens.
			Window newWindow = null;
			// Constructors that throw, including the KeyNotFoundException raised when a required
			// connection is absent from m_currentConnections, end in the catch below.
			try {
				switch (name) {
					case "CaseViewerV2":
						newWindow = new BrideBex.CaseViewerV2.View.MainWindow(m_currentConnections[CyvavikConnectionType.Main], default(Guid?));
						break;
					case "VariableMapperAll":
						// The config profile type chooses which mapping tool opens; None shows a
						// message and returns null.
						switch (m_configType) {
							case CyvavikConfigConnectionType.None:
								MessageBox.Show("You do not have a connection configured for variable mapping.", "Connection not found", MessageBoxButton.OK);
								break;
							case CyvavikConfigConnectionType.Legacy:
								newWindow = new Configurator.MappingWindow(m_currentConnections[CyvavikConnectionType.Main], m_currentConnections[CyvavikConnectionType.Config]);
								break;
							case CyvavikConfigConnectionType.LegacyEpic:
								// This cast relies on DoWork having filled the array in this exact
								// order: concept types at index 0, concepts at index 1.
								object[] state = (object[])additionalState;
								List<CyvavikConceptType> conceptTypes = (List<CyvavikConceptType>)state[0];
								List<CyvavikConcept> concepts = (List<CyvavikConcept>)state[1];
								newWindow = new BrideBex.EpicMappingUtility.Windows.EpicMainWindow(conceptTypes, concepts);
								break;
							case CyvavikConfigConnectionType.ImportManager:
								// Mapping failures here get their own message and never reach the
								// outer catch.
								try {
									ImportManagerVariableMapper.Views.MappingWindow_ViewModel mappingViewModel = new ImportManagerVariableMapper.Views.MappingWindow_ViewModel(m_currentConnections[CyvavikConnectionType.Config].BuildConnectionString(), null);
									newWindow = new ImportManagerVariableMapper.Views.MappingWindow(mappingViewModel);
								}
								catch (Exception mappingEx) {
									MessageBox.Show("Unable to open mapping application.\n\n" + mappingEx.Message);
								}
								break;
						}
						break;
					case "PhiScrubber":
						newWindow = new DeID_App.MainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "ResearchDataCleaning":
						// Answering No falls through to break with a null window. Answering Yes
						// opens the connection manager, but m_currentConnections is not refreshed
						// by this path.
						if (!m_currentConnections.ContainsKey(CyvavikConnectionType.Research)) {
							MessageBoxResult setConnection = MessageBox.Show("You do not have a connection set for the research database. Would you like to set this now?", "Connection not found", MessageBoxButton.YesNo);
							if (setConnection == MessageBoxResult.Yes) {
								this.OpenConnectionManager();
								return null;
							}
						}
						else newWindow = new ResearchUtility.TableSelectionWindow(m_currentConnections[CyvavikConnectionType.Research], m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "DataDiagnostics":
						newWindow = new BrideBex.DataDiagnostics.Views.DataDiagnosticsWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "CaseValidation":
						// The check runs before the window is built, so the tool never opens
						// against an empty database.
						if (BrideBex.CaseValidator.CaseValidatorStartupCheck.AnyTimesAvailable(m_currentConnections[CyvavikConnectionType.Main])) {
							newWindow = new CaseValidationTool.CaseSelectionWindow(m_currentConnections[CyvavikConnectionType.Main]);
						}
						else {
							MessageBox.Show("There does not appear to be any cases in the CYVAVIK database. This utility cannot be used until cases have been imported.", "No cases available", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
						break;
					case "CyvavikTransfer":
						newWindow = new BrideBex.TransferApp.MainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "AqiTransfer":
						newWindow = new BrideBex.AqiTransfer.AqiMainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "ContentSync":
						CyvavikConnection importManagerConnection = null;
						// The Import Manager connection is passed only when the Config database
						// name matches this exact casing; otherwise null is passed.
						if (m_currentConnections.ContainsKey(CyvavikConnectionType.Config) && m_currentConnections[CyvavikConnectionType.Config].Database == "CYVAVIK_Import_Manager") {
							importManagerConnection = m_currentConnections[CyvavikConnectionType.Config];
						}
						newWindow = new BrideBex.ContentSynchronization.MainWindow(m_currentConnections[CyvavikConnectionType.Main], importManagerConnection);
						// ContentSync is the only child window given this window as its Owner.
						newWindow.Owner = this;
						break;
					case "LocationMapping":
						newWindow = new BrideBex.LocationMapping.LocationMappingMainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "NsqipImport":
						newWindow = new BrideBex.NSQIP.MainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "STS":
						newWindow = new BrideBex.STS.STS_MainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "BatchMRNLookup":
						newWindow = new BrideBex.BatchMRNLookup.MainWindow(m_currentConnections[CyvavikConnectionType.Main]);
						break;
					case "ImportManagerDashboard":
						// The dashboard is built from the Config connection, not Main.
						newWindow = new BrideBex.ImportManagerDashboard.MainWindow(m_currentConnections[CyvavikConnectionType.Config]);
						break;
				}
			}
			catch (Exception ex) {
				// The log call, message and null result apply to every case above except the
				// ImportManager mapper, which handles its own errors.
				CyvavikLogging.LogEvent("Could not start sub-application", LogEventSeverity.Error, ex, "Main.txt");
				MessageBox.Show("The application encountered an error during startup and can not launch. Please try again. If you continue to see this message please email CYVAVIK support at support@helpdesk.example.");
				newWindow = null;
			}
			return newWindow;
		}

		/// <summary>
		/// Handles the closing of child windows
		/// </summary>
		/// <param name="sender">Window that closed</param>
		/// <param name="e">Closing event information</param>
		private void ChildWindow_Closed(object sender, EventArgs e) {
			Window closedWindow = sender as Window;
			// Entries are matched by window reference. ToList takes a snapshot because removing
			// keys while enumerating Keys would throw InvalidOperationException.
			List<string> removeThese = m_openWindows.Keys.Where(x => m_openWindows[x] == closedWindow).ToList();
			foreach (string removeThis in removeThese) {
				m_openWindows.Remove(removeThis);
			}
		}

		/// <summary>
		/// Open up the connection manager to change connection settingns
		/// </summary>
		private void OpenConnectionManager() {
			// A fresh view model is created for each opening, and nothing from the dialog is read
			// back into this window.
			ConnectionProfileManager_ViewModel viewModel = new ConnectionProfileManager_ViewModel();
            ConnectionProfileManager dialog = new ConnectionProfileManager();
			dialog.ViewModel = viewModel;
			dialog.Owner = this;
			this.IsEnabled = false;
			dialog.ShowDialog();
			this.IsEnabled = true;
		}

		/// <summary>
		/// Event handler to open connection manager whenever the edit button is clicked
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Event arguments</param>
		private void EditConnections_Click(object sender, RoutedEventArgs e) {
			this.OpenConnectionManager();
		}

        /// <summary>
        /// Triggered when the window has closed - saves the Application Settings that were potentially changed to persist
        /// them across sessions
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arguments</param>
        private void Window_Closed(object sender, EventArgs e) {
			// Save writes user-scoped settings so that changes made during the session persist to
			// the next run.
			BrideBex.Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Get the curren types of concepts in CYVAVIK's repository
		/// </summary>
		/// <returns></returns>
		private List<CyvavikConceptType> GetCurrentCyvavikConceptTypes() {
			// A missing ConceptTypesUrl setting gives null, and WebRequest.Create throws
			// ArgumentNullException. An HTTP error status makes GetResponse throw WebException.
			// Both reach DoWork's e.Error.
			string url = ConfigurationManager.AppSettings["ConceptTypesUrl"];
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			List<CyvavikConceptType> concepts = null;
			using (Stream responseStream = response.GetResponseStream()) {
				DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(List<CyvavikConceptType>));
				// The body must be a JSON array matching the CyvavikConceptType data contract;
				// anything else throws SerializationException.
				concepts = (List<CyvavikConceptType>)deserializer.ReadObject(responseStream);
			}
			// The response is closed only after the stream has been fully deserialized.
			response.Close();
			return concepts;
		}

		/// <summary>
		/// Get the current published cyvavik concepts
		/// </summary>
		/// <returns></returns>
		private List<CyvavikConcept> GetCurrentCyvavikConcepts() {
			string url = ConfigurationManager.AppSettings["ConceptsUrl"];
			// Same failure rules as GetCurrentCyvavikConceptTypes, using the ConceptsUrl setting.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			List<CyvavikConcept> concepts = null;
			using (Stream responseStream = response.GetResponseStream()) {
				DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(List<CyvavikConcept>));
				concepts = (List<CyvavikConcept>)deserializer.ReadObject(responseStream);
			}
			response.Close();
			return concepts;
		}

		/// <summary>
		/// Triggered upon Window Load - will determine if any new concepts have been issued since the last time the current active database was updated (if it was).
		/// </summary>
		/// <param name="sender">Object sender</param>
		/// <param name="e">Event Arguments</param>
		private async void Window_Loaded(object sender, RoutedEventArgs e) {
			// Without a Main connection there is nothing to compare against, so no badge is shown.
			if (!m_currentConnections.ContainsKey(CyvavikConnectionType.Main)) return;
			// The service call and SQL queries run on the thread pool so the window stays
			// responsive. Their exceptions are rethrown at the await on the UI thread, and since
			// this handler is async void, they propagate to the dispatcher.
			int newConceptsAvailable = await Task<int>.Run(() => {
				int asyncOutNewConcepts = 0;
				RecordServiceClient client = new RecordServiceClient();
				// Only the cyvavikConcepts table of the returned content is read below.
				CyvavikContent cyvavikContent = client.RetrieveContent(false, true, false, false, false, false);
				HashSet<int> serviceConceptIds = new HashSet<int>();
				foreach (System.Data.DataRow row in cyvavikContent.cyvavikConcepts.Rows) {
					// The boxed value is unboxed to decimal first, because unboxing requires the
					// exact stored type. The explicit conversion to int then drops any fraction
					// and throws OverflowException if the value is out of range.
					int itemId = (int)(decimal)row["CYVAVIK_Concept_ID"];
					serviceConceptIds.Add(itemId);
				}
                HashSet<int> mainConceptIds = new HashSet<int>();
                // The using block closes the connection, and the reader with it, once all IDs are
                // collected.
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(m_currentConnections[CyvavikConnectionType.Main].BuildConnectionString())) {
                    conn.Open();
                    System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = "SELECT CYVAVIK_Concept_ID FROM dbo.CYVAVIK_Concepts";
                    System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read()) {
                        int itemId = (int)(decimal)reader["CYVAVIK_Concept_ID"];
                        mainConceptIds.Add(itemId);
                    }
                }
                // Except gives distinct IDs that are in the service but not in Main. For example,
                // service {1,2,3,4} and Main {1,2} give 2.
                asyncOutNewConcepts = serviceConceptIds.Except(mainConceptIds).Count();
                // Here the database name is compared case-insensitively, unlike the exact match in
                // CreateWindow's ContentSync case.
                if (m_currentConnections.ContainsKey(CyvavikConnectionType.Config) && m_currentConnections[CyvavikConnectionType.Config].Database.ToLower() == "cyvavik_import_manager") {
                    HashSet<int> configConceptIds = new HashSet<int>();
                    using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(m_currentConnections[CyvavikConnectionType.Config].BuildConnectionString())) {
                        conn.Open();
                        System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.CommandText = "SELECT CYVAVIK_Concept_ID FROM CYVAVIK.CYVAVIK_Concepts";
                        System.Data.SqlClient.SqlDataReader conceptReader = cmd.ExecuteReader();
                        while (conceptReader.Read()) {
                            // This column is unboxed straight to int, so its values must come back
                            // as int rather than decimal.
                            int itemId = (int)conceptReader["CYVAVIK_Concept_ID"];
                            configConceptIds.Add(itemId);
                        }
                    }
                    // Counts from both databases are added. Continuing the example, Config {1,2,3}
                    // adds 1 for a total of 3, and an ID missing from both databases counts twice.
                    asyncOutNewConcepts += serviceConceptIds.Except(configConceptIds).Count();
                }
				return asyncOutNewConcepts;
			});
			// A count of zero leaves the badge in its XAML state.
			if (newConceptsAvailable > 0) {
				this.ConceptNotificationNumber.Text = newConceptsAvailable.ToString();
				this.ConceptNotificationBall.Visibility = Visibility.Visible;
			}
		}
    }
}
