/*
 * View model for a WPF window where the user maps source variables to Cyvavik concepts. The
 * constructor picks a spreadsheet-backed accessor when a file path is given and a database
 * accessor otherwise. In database mode it opens a session and renews it on a five-minute timer
 * until EndSession runs. All loaded variables, concepts, search aliases and exclusions go into a
 * VariableSearchEngine. Selection setters call FilterSourceVariables and FilterCyvavikConcepts,
 * which query that engine and raise change notifications. Mapping actions set MappedAs on the
 * selected variables and persist them through the accessor.
 */
using ImportManagerVariableMapper.Data;
using ImportManagerVariableMapper.Logic;
using BrideBex.Properties;
using MappingType = ImportManagerVariableMapper.Data.MappingType;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ImportManagerVariableMapper.Views
{
    /// <summary>
    /// Every RaisePropertyChanged argument must match a property name exactly, or bindings on that
    /// property stop updating.
    /// </summary>
    public class MappingWindow_ViewModel : BrideBex.Helpers.NotificationObject
    {
        // Configuration access
        public string DbConnectionString { get; set; }
        /// <summary>
        /// Both values are read only in the constructor, and a non-null SheetFilePath selects file
        /// mode. Changing either afterwards does not replace the accessor already built.
        /// </summary>
        public string SheetFilePath { get; set; }

        // Think of the above as "configuration" inputs, calculated before the window launches
        // The below can change over time, according to the user's actions

        private BaseConfigurationAccessor _configAccessor;
        /// <summary>
        /// Holds the loaded variable and concept lists that both filters query. It is replaced as a
        /// whole in the constructor and in Refresh.
        /// </summary>
        private VariableSearchEngine _searchEngine;

        // Heartbeat polling for Session Dbs
        System.Timers.Timer _pollTimer;

        /// <summary>
        /// -1 marks file mode or no session. Each session method checks for it before casting the
        /// accessor to ConfigurationDbAccessor, a cast that would fail for the spreadsheet
        /// accessor.
        /// </summary>
        private int _sessionId;
        /// <summary>
        /// Loaded once in the constructor. Refresh only filters it again and does not reload it.
        /// </summary>
        private List<SourceOrganization> _allOrganizations;

        private List<SourceOrganization> _displayedOrganizations;
        public List<SourceOrganization> DisplayedOrganizations { 
            get
            {
                return _displayedOrganizations;
            }
            set
            {
                _displayedOrganizations = value;
                RaisePropertyChanged("DisplayedOrganizations");
            }
        }

        private SourceOrganization _selectedOrganization;
        public SourceOrganization SelectedOrganization { 
            get
            {
                return _selectedOrganization;
            }
            set
            {
                _selectedOrganization = value;
                RaisePropertyChanged("SelectedOrganization");
                // Both lists depend on the organization, so both are filtered again.
                // FilterOrganizations assigns this property, so an instance change cascades into
                // both filters.
                FilterSourceVariables();
                FilterCyvavikConcepts();
            }
        }

        private List<SourceInstance> _instances;
        public List<SourceInstance> Instances {
            get
            {
                return _instances;
            }
            set
            {
                _instances = value;
                RaisePropertyChanged("Instances");
            }
        }

        private SourceInstance _selectedInstance;
        public SourceInstance SelectedInstance {
            get
            {
                return _selectedInstance;
            }
            set
            {
                _selectedInstance = value;
                RaisePropertyChanged("SelectedInstance");
                // Rebuilding the organization list resets SelectedOrganization to its first entry,
                // which filters both lists again.
                FilterOrganizations();
                // The value must not be null, since its Name is read here. The name is kept in
                // application settings so the constructor can select the same instance on the next
                // launch.
                Settings.Default.LastOpenedMapperInstance = _selectedInstance.Name;
                Settings.Default.Save();
            }
        }

        private List<MappingType> _mappingTypes;
        public List<MappingType> MappingTypes
        {
            get
            {
                return _mappingTypes;
            }
            set
            {
                _mappingTypes = value;
                RaisePropertyChanged("MappingTypes");
            }
        }

        private MappingType _selectedmappingType;
        public MappingType SelectedMappingType
        {
            get
            {
                return _selectedmappingType;
            }
            set
            {
                _selectedmappingType = value;
                RaisePropertyChanged("SelectedMappingType");
                // The concept filter takes the mapping type as an argument, so concepts are
                // filtered again as well as variables.
                FilterSourceVariables();
                FilterCyvavikConcepts();
            }
        }

        private List<DisplayMode> _displayModes;
        public List<DisplayMode> DisplayModes
        {
            get
            {
                return _displayModes;
            }
            set
            {
                _displayModes = value;
                RaisePropertyChanged("DisplayModes");
            }
        }

        private DisplayMode _selectedDisplayMode;
        public DisplayMode SelectedDisplayMode
        {
            get
            {
                return _selectedDisplayMode;
            }
            set
            {
                _selectedDisplayMode = value;
                RaisePropertyChanged("SelectedDisplayMode");
                // Only the variable filter receives the display mode, so the concept list is left
                // as it is.
                FilterSourceVariables();
            }
        }

        private List<CyvavikConceptType> _displayedConceptTypes;
        public List<CyvavikConceptType> DisplayedConceptTypes
        {
            get
            {
                return _displayedConceptTypes;
            }
            set
            {
                _displayedConceptTypes = value;
                RaisePropertyChanged("DisplayedConceptTypes");
            }
        }

        private CyvavikConceptType _selectedConceptType;
        public CyvavikConceptType SelectedConceptType
        {
            get
            {
                return _selectedConceptType;
            }
            set
            {
                _selectedConceptType = value;
                RaisePropertyChanged("SelectedConceptType");
                // The concept type is passed only to the variable filter, so it narrows variables
                // and not the concept list.
                FilterSourceVariables();
            }
        }

        private bool _isAutoSearchEnabled;
        /// <summary>
        /// Read by UpdateSourceVariableSelection, and true by default.
        /// </summary>
        public bool IsAutoSearchEnabled
        {
            get
            {
                return _isAutoSearchEnabled;
            }
            set
            {
                _isAutoSearchEnabled = value;
                RaisePropertyChanged("IsAutoSearchEnabled");
            }
        }

        private bool _isAutoSelectEnabled;
        /// <summary>
        /// When true, AddMapping moves the selection on through SelectNext after persisting. It is
        /// true by default.
        /// </summary>
        public bool IsAutoSelectEnabled
        {
            get
            {
                return _isAutoSelectEnabled;
            }
            set
            {
                _isAutoSelectEnabled = value;
                RaisePropertyChanged("IsAutoSelectEnabled");
            }
        }

        private bool _isFileMode;
        public bool IsFileMode
        {
            get
            {
                return _isFileMode;
            }
            set
            {
                _isFileMode = value;
                RaisePropertyChanged("IsFileMode");
            }
        }

        private bool _useFastExamine;
        /// <summary>
        /// Passed unchanged to LoadSampleData by GetSampleData.
        /// </summary>
        public bool UseFastExamine
        {
            get
            {
                return _useFastExamine;
            }
            set
            {
                _useFastExamine = value;
                RaisePropertyChanged("UseFastExamine");
            }
        }


        public BaseConfigurationAccessor Accessor
        {
            get
            {
                return _configAccessor;
            }
        }

        public List<string> SelectedVariableValue
        {
            get
            {
                // Return a list of strings for the selected variable
                if (_selectedVariables == null || _selectedVariables.Count == 0)
                    return null;
                // Splits the first selected variable's name with GenericSearch.
                // FilterCyvavikConcepts raises the change for this property, because it has no
                // backing field.
                return GenericSearch.ParseStringIntoPieces(SelectedFirstVariable.Name);
            }
        }

        public bool MultipleOrganizationsAvailable
        {
            get
            {
                // The count includes the special entries AddSpecialOrganizations adds. One real
                // organization gives 1 and false. Two give 4, two real plus "All" and "All
                // (Merged)", and true.
                return DisplayedOrganizations.Count > 1;
            }
        }

        public bool MultipleInstancesAvailable
        {
            get
            {
                // Only instances with a non-negative Id are counted, so the -1 instance used by
                // the special organizations never appears.
                return Instances.Count > 1;
            }
        }

        private List<MappingDirection> _mappingDirections;
        public List<MappingDirection> MappingDirections {
            get
            {
                return _mappingDirections;
            }
            set
            {
                // Raises no notification, and the constructor fills the list through the field.
                _mappingDirections = value;
            }
        }

        private MappingDirection _selectedMappingDirection;
        public MappingDirection SelectedMappingDirection
        {
            get
            {
                return _selectedMappingDirection;
            }
            set
            {
                _selectedMappingDirection = value;
                RaisePropertyChanged("SelectedMappingDirection");
            }
        }

        private List<SourceVariable> _displayedVariables;
        public List<SourceVariable> DisplayedVariables
        {
            get
            {
                return _displayedVariables;
            }
            set
            {
                _displayedVariables = value;
                RaisePropertyChanged("DisplayedVariables");
            }
        }

        private List<SourceVariable> _selectedVariables;
        public List<SourceVariable> SelectedVariables
        {
            get
            {
                return _selectedVariables;
            }
            set
            {
                // SelectedFirstVariable is derived from this list, so its change is raised here
                // too.
                _selectedVariables = value;
                RaisePropertyChanged("SelectedVariables");
                RaisePropertyChanged("SelectedFirstVariable");
                FilterCyvavikConcepts();
            }
        }
        /// <summary>
        /// The getter ignores this field and always reads the first element of SelectedVariables.
        /// </summary>
        private SourceVariable _selectedFirstVariable;
        public SourceVariable SelectedFirstVariable
        {
            get
            {
                if (_selectedVariables == null || SelectedVariables.Count == 0)
                    return null;
                return SelectedVariables[0];
            }
            set
            {
                // Wraps one variable in a one-element list, or an empty list for null, and routes
                // it through SelectedVariables. Each assignment therefore runs
                // FilterCyvavikConcepts twice.
                List<SourceVariable> val = new List<SourceVariable>();
                if (value != null)
                    val.Add(value);
                SelectedVariables = val;
                _selectedFirstVariable = value;
                RaisePropertyChanged("SelectedFirstVariable");
                RaisePropertyChanged("SelectedVariables");
                FilterCyvavikConcepts();
            }
        }

        private string _variableSearchString;
        public string VariableSearchString
        {
            get
            {
                return _variableSearchString;
            }
            set
            {
                _variableSearchString = value;
                RaisePropertyChanged("VariableSearchString");
                FilterSourceVariables();
            }
        }

        private List<CyvavikConcept> _displayedConcepts;
        public List<CyvavikConcept> DisplayedConcepts {
            get
            {
                return _displayedConcepts;
            }
            set
            {
                _displayedConcepts = value;
                RaisePropertyChanged("DisplayedConcepts");
            }
        }

        private CyvavikConcept _selectedConcept;
        public CyvavikConcept SelectedConcept
        {
            get
            {
                return _selectedConcept;
            }
            set
            {
                _selectedConcept = value;
                RaisePropertyChanged("SelectedConcept");
                // CanMap depends on the concept as well as the variable selection.
                RaisePropertyChanged("CanMap");
            }
        }

        private string _conceptSearchString;
        public string ConceptSearchString
        {
            get
            {
                return _conceptSearchString;
            }
            set
            {
                _conceptSearchString = value;
                RaisePropertyChanged("ConceptSearchString");
                FilterCyvavikConcepts();
            }
        }

        public bool CanMap
        {
            get
            {
                // Mapping needs both a target concept and at least one selected variable.
                return SelectedConcept != null && SelectedVariables != null && SelectedVariables.Count > 0;
            }
        }

        public bool CanModify
        {
            get
            {
                return SelectedVariables != null && SelectedVariables.Count > 0;
            }
        }

        public bool CanExclude
        {
            get
            {
                // The short-circuit reads SelectedMappingType only when variables are selected, so
                // the mapping type must be set by then.
                return CanModify && SelectedMappingType.IsExcludable;
            }
        }

        public MappingWindow_ViewModel(string connectionString, string filepath=null)
        {
            this.DbConnectionString = connectionString;
            this.SheetFilePath = filepath;
            // The fields are set directly, so no notification or filtering runs before the
            // accessor exists.
            _isAutoSearchEnabled = true;
            _isAutoSelectEnabled = true;

            // Generate the configuration accessor
            if (this.SheetFilePath != null)
            {
                // Spreadsheet mode has no session, so no heartbeat timer is created and the
                // session methods do nothing.
                _configAccessor = new ConfigurationExcelAccessor(this.DbConnectionString, this.SheetFilePath);
                IsFileMode = true;
                _sessionId = -1;
            }
            else
            {
                _configAccessor = new ConfigurationDbAccessor(this.DbConnectionString);
                IsFileMode = false;
                var accessor = (ConfigurationDbAccessor)_configAccessor;
                // StartSession supplies the id that UpdateSession, CheckForOtherSessions and
                // EndSession later use.
                _sessionId = accessor.StartSession();
                _pollTimer = new System.Timers.Timer();
                // AutoReset repeats the 300000 ms (five minute) heartbeat. Elapsed fires on a
                // thread-pool thread, not the UI thread.
                _pollTimer.Enabled = true;
                _pollTimer.AutoReset = true;
                _pollTimer.Interval = 300000; // every 5 minutes
                _pollTimer.Elapsed += _pollTimer_Elapsed;
            }

            // Load the organization
            _allOrganizations = _configAccessor.GetAvailableOrganizations();

            // Ensure we have organizations
            if (this._allOrganizations.Count == 0)
            {
                // Construction fails here if the accessor returns no organizations, so callers
                // must be ready to catch this.
                throw new InvalidOperationException("No organizations available");
            }

            // Load all the instances - we have to extract the distinct ones
            this._displayedOrganizations = _allOrganizations;
            // Distinct relies on SourceInstance's own equality, and Sort relies on its default
            // comparison. The filter drops negative Ids.
            this._instances = (from x in this._displayedOrganizations select x.Instance).Distinct().Where(x=> x.Id >= 0).ToList();
            this._instances.Sort();
            string previousInstanceName = Settings.Default.LastOpenedMapperInstance;
            // Restores the instance opened last time by matching its name. When nothing matches,
            // the first sorted instance is used and remembered. That fallback needs at least one
            // instance with a non-negative Id, or indexing [0] throws.
            SourceInstance prevInstance = _instances.FirstOrDefault(x => x.Name == previousInstanceName);
            if (prevInstance != null)
            {
                _selectedInstance = prevInstance;
            } else
            {
                _selectedInstance = this._instances[0];
                Settings.Default.LastOpenedMapperInstance = _selectedInstance.Name;
                Settings.Default.Save();
            }

            // This runs before the search engine exists and triggers both filters through the
            // SelectedOrganization setter. It works only because SelectedMappingType is still
            // null, so both filters return empty lists without touching _searchEngine. The
            // constructor never sets SelectedMappingType, so it stays null until the window
            // assigns it.
            FilterOrganizations();
            // Select the first possible organization
            _selectedOrganization = _displayedOrganizations[0];
            
            // Load the mapping types
            this._mappingTypes = _configAccessor.GetMappingTypes();

            // Load the display and mapping criteria
            this._displayModes = new List<DisplayMode>();
            // This order is the order offered to the window. The field assignment below makes All
            // the default without triggering the filter.
            this._displayModes.Add(DisplayMode.All);
            this._displayModes.Add(DisplayMode.PremappedOnly);
            this._displayModes.Add(DisplayMode.MappedOnly);
            this._displayModes.Add(DisplayMode.UnmappedOnly);
            this._displayModes.Add(DisplayMode.ExcludedOnly);
            this._displayModes.Add(DisplayMode.SkippedOnly);
            this._selectedDisplayMode = DisplayMode.All;

            this._mappingDirections = new List<MappingDirection>();
            // Normal derives concept searches from the selected variable, and Reverse derives
            // variable searches from the selected concept (see UpdateSourceVariableSelection).
            this._mappingDirections.Add(MappingDirection.Normal);
            this._mappingDirections.Add(MappingDirection.Reverse);
            this._selectedMappingDirection = MappingDirection.Normal;

            // Load the concepts
            List<CyvavikConcept> cyvavikConcepts = _configAccessor.GetCyvavikConcepts();
            // The accessor returns these four collections, and they are handed straight to the
            // search engine.
            List<SourceVariable> sourceVariables = _configAccessor.GetSourceVariables();
            Dictionary<string, List<string>> searchAliases = _configAccessor.GetSearchAliases();
            Dictionary<MappingType, List<string>> searchExclusions = _configAccessor.GetSearchExclusions();

            // Instantiate the searching engine
            this._searchEngine = new VariableSearchEngine(sourceVariables, cyvavikConcepts, searchAliases, searchExclusions);

            // Initial filtration
            FilterCyvavikConcepts();
        }

        private void _pollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // In file mode the timer is never created, so this guard only protects against a cast
            // of the spreadsheet accessor.
            if (_sessionId != -1)
            {
                var accessor = ((ConfigurationDbAccessor)_configAccessor);
                accessor.UpdateSession(_sessionId);
            }
        }

        /// <summary>
        /// Returns whatever the database accessor reports about other sessions, or null in file
        /// mode.
        /// </summary>
        public string CheckForOtherSessions()
        {
            if (_sessionId != -1)
            {
                var accessor = ((ConfigurationDbAccessor)_configAccessor);
                return accessor.CheckForOtherSessions(_sessionId);
            }
            return null;
        }

        /// <summary>
        /// Ends the database session and stops the heartbeat. The timer is disposed only here, so
        /// the renewals continue until this is called. An exception from Dispose is swallowed so it
        /// cannot mask the session end.
        /// </summary>
        public void EndSession()
        {
            if (_sessionId != -1)
            {
                var accessor = ((ConfigurationDbAccessor)_configAccessor);
                accessor.EndSession(_sessionId);
                try
                {
                    this._pollTimer.Dispose();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reloads variables, concepts, aliases and exclusions, but not organizations or mapping
        /// types. The organization selection is reset to the first displayed entry.
        /// </summary>
        public void Refresh()
        {
            // Reset the entire application screen
            // Reload all the organizations (via selected instance)
            FilterOrganizations();

            // Load the concepts again
            List<CyvavikConcept> cyvavikConcepts = _configAccessor.GetCyvavikConcepts();
            // A fresh engine replaces the old one, so any earlier mapping changes are now read
            // back from the accessor.
            List<SourceVariable> sourceVariables = _configAccessor.GetSourceVariables();
            Dictionary<string, List<string>> searchAliases = _configAccessor.GetSearchAliases();
            Dictionary<MappingType, List<string>> searchExclusions = _configAccessor.GetSearchExclusions();

            // Reset the search engine
            this._searchEngine = new VariableSearchEngine(sourceVariables, cyvavikConcepts, searchAliases, searchExclusions);

            // Re-filter the screen
            FilterSourceVariables();
            // Runs after FilterSourceVariables, which also refreshes the variable list that
            // FilterOrganizations already filtered against the old engine.
            FilterCyvavikConcepts();
        }

        /// <summary>
        /// Keeps only organizations whose instance Id matches the selected instance, then adds the
        /// special entries. The selection is reset to the first entry, which always exists because
        /// AddSpecialOrganizations inserts "None" into an empty list. The property setters already
        /// raise these changes, and the extra raises add MultipleOrganizationsAvailable, which has
        /// no setter.
        /// </summary>
        public void FilterOrganizations()
        {
            // Filter variables by instance
            List<SourceOrganization> newSources = _allOrganizations.FindAll(x=> x.Instance.Id == this.SelectedInstance.Id);
            
            // Add "all" and "none" instances
            this.AddSpecialOrganizations(newSources);

            // Update the displayed organization collection
            this.DisplayedOrganizations = newSources;

            // Set the variable to a default
            this.SelectedOrganization = this.DisplayedOrganizations[0];

            // Update the organization selection collection
            RaisePropertyChanged("DisplayedOrganizations");
            RaisePropertyChanged("MultipleOrganizationsAvailable");
            RaisePropertyChanged("SelectedOrganization");
        }

        /// <summary>
        /// Adds 'all' and 'none' selectors to a filtered organization list
        /// </summary>
        /// <param name="input">Organization list to modify</param>
        private void AddSpecialOrganizations(List<SourceOrganization> input)
        {
            // Shared by every special entry. Id -1 never matches a real instance and is excluded
            // from Instances.
            SourceInstance nonApplicableInstance = new SourceInstance {
                Id = -1,
                Name = "Not Specified"
            };
            
            // Specials go in only when there is more than one real organization. The second
            // Insert(0) lands ahead of the first, so three real organizations become "All
            // (Merged)", "All" and then the three. A single organization is left unchanged.
            if (input.Count > 1)
            {
                input.Insert(0, new SourceOrganization {
                    Id = "All",
                    Name = "All Assigned Organizations",
                    Instance = nonApplicableInstance
                });
                input.Insert(0, new SourceOrganization
                {
                    Id = "All (Merged)",
                    Name = "All Assigned Organizations (Merged)",
                    Instance = nonApplicableInstance
                });
            }
            // Checked after the first block. An empty filter result gets one "None" placeholder,
            // so DisplayedOrganizations[0] is always valid.
            if (input.Count == 0)
            {
                input.Insert(0, new SourceOrganization
                {
                    Id = "None",
                    Name = "No Organizations Found",
                    Instance = nonApplicableInstance
                });
            }
        }

        /// <summary>
        /// Takes the selection coming from the window. With auto-search on, Normal direction builds
        /// the concept search from the first selected variable's name. Reverse direction builds the
        /// variable search from the selected concept's name. Each search string assignment runs its
        /// filter. With auto-search off, the search box for the current direction is cleared
        /// instead.
        /// </summary>
        public void UpdateSourceVariableSelection(List<SourceVariable> input)
        {
            this.SelectedVariables = input;
            if (IsAutoSearchEnabled)
            {
                // Update the search parameters if auto-search is enabled
                if (this.SelectedMappingDirection == MappingDirection.Normal && this.SelectedFirstVariable != null)
                {
                    this.ConceptSearchString = this._searchEngine.FindOptimalConceptSearchString(this.SelectedFirstVariable.Name, this.SelectedMappingType);
                }
                else if (this.SelectedMappingDirection == MappingDirection.Reverse && this.SelectedConcept != null)
                {
                    this.VariableSearchString = this._searchEngine.FindOptimalConceptSearchString(this.SelectedConcept.Name, this.SelectedMappingType);
                }
            } else
            {
                if (this.SelectedMappingDirection == MappingDirection.Normal)
                {
                    this.ConceptSearchString = null;
                }
                else
                {
                    this.VariableSearchString = null;
                }
            }
        }

        public SourceVariable FindNextVariable()
        {
            int index = this.DisplayedVariables.FindIndex(x => x == this.SelectedFirstVariable);
            // A selection that is not displayed would make the loop below run forever, and an empty list would divide by zero.
            if (index == -1)
                return this.DisplayedVariables.FirstOrDefault(x => x.MappedAs == this._configAccessor.UnmappedConcept);
            // Walks forward with wrap-around until it returns to the start. With 4 displayed and
            // the selection at index 2, it checks 3, 0 and 1. It returns the first variable still
            // mapped as the accessor's UnmappedConcept, or null if none is left.
            for (int jumpIndex = (index + 1) % this.DisplayedVariables.Count; jumpIndex != index; jumpIndex = (jumpIndex + 1) % this.DisplayedVariables.Count)
            {
                if (this.DisplayedVariables[jumpIndex].MappedAs == this._configAccessor.UnmappedConcept)
                {
                    return this.DisplayedVariables[jumpIndex];
                }
            }
            return null;
        }

        public CyvavikConcept FindNextConcept()
        {
            // An empty list also yields -1 and returns null.
            int index = this.DisplayedConcepts.FindIndex(x => x == this.SelectedConcept);
            if (index == -1)
                return null;
            // Wraps to the start. With 3 concepts and the selection at index 2, concept 0 comes
            // next, and a single concept returns itself.
            int jumpIndex = (index + 1) % this.DisplayedConcepts.Count;
            return this.DisplayedConcepts[jumpIndex];
        }
        

        public void AddMapping()
        {
            // A guarded no-op when nothing can be mapped. Otherwise every selected variable gets
            // the same concept, and all of them are persisted in one call.
            if (!this.CanMap)
                return;
            foreach (SourceVariable variable in this.SelectedVariables)
            {
                variable.MappedAs = this.SelectedConcept;
            }
            this._configAccessor.PersistMappings(this.SelectedVariables);
            if (this.IsAutoSelectEnabled)
                SelectNext();
        }

        public void RemoveMapping()
        {
            // Resets each selected variable to the accessor's UnmappedConcept. SelectedVariables
            // must be non-null here, since there is no CanModify check.
            foreach (SourceVariable variable in this.SelectedVariables)
            {
                variable.MappedAs = this._configAccessor.UnmappedConcept;
            }
            this._configAccessor.PersistMappings(this.SelectedVariables);
        }

        public void ExcludeVariables()
        {
            // Marks each selected variable with the accessor's ExcludedConcept. SelectedVariables
            // must be non-null.
            foreach (SourceVariable variable in this.SelectedVariables)
            {
                variable.MappedAs = this._configAccessor.ExcludedConcept;
            }
            this._configAccessor.PersistMappings(this.SelectedVariables);
        }

        public void SkipVariables()
        {
            // Marks each selected variable with the accessor's SkippedConcept. SelectedVariables
            // must be non-null.
            foreach (SourceVariable variable in this.SelectedVariables)
            {
                variable.MappedAs = this._configAccessor.SkippedConcept;
            }
            this._configAccessor.PersistMappings(this.SelectedVariables);
        }

        public void SelectNext()
        {
            // Auto-selects the next variable or concept, depending upon mapping mode
            if (this.SelectedMappingDirection == MappingDirection.Normal)
            {
                // Assigning through SelectedFirstVariable replaces a multi-selection with a single
                // variable, or an empty selection when null comes back.
                SelectedFirstVariable = FindNextVariable();
            } else
            {
                // A null result from FindNextConcept clears the concept, and that turns CanMap
                // off.
                this.SelectedConcept = FindNextConcept();
            }
        }

        /// <summary>
        /// Rebuilds the concept search from lower-cased terms, skipping any term already contained
        /// as a substring. For example, ["Blood","Pressure","blood"] gives "blood pressure". Each
        /// assignment filters concepts again, so n terms can cause up to n+1 filters. An empty
        /// input leaves the search unchanged.
        /// </summary>
        public void AppendConceptSearchTerms(List<string> input)
        {
            // Update the concept search bar
            if (input.Count == 0)
                return;
            this.ConceptSearchString = null;
            foreach(string term in input)
            {
                string actualTerm = term.ToLower();
                if (this.ConceptSearchString == null)
                {
                    this.ConceptSearchString = actualTerm;
                }
                else if (!this.ConceptSearchString.Contains(actualTerm))
                {
                    this.ConceptSearchString += " " + actualTerm;
                }
            }
        }

        /// <summary>
        /// Uses only the first selected variable. An empty or null selection throws.
        /// </summary>
        public DataTable GetSampleData()
        {
            // Pull down a big sample of data from the source to make it easier to examine for context
            return this._configAccessor.LoadSampleData(this._selectedVariables[0], this.UseFastExamine);
        }

        /// <summary>
        /// Returns the engine's own list, loaded by the last constructor or Refresh call.
        /// </summary>
        public List<SourceVariable> GetSourceVariableList()
        {
            // For organization exports
            return this._searchEngine.SourceVariables;
        }

        /// <summary>
        /// Persists the given variables as they are. Displayed lists are not filtered again, so
        /// they update only on the next filter or Refresh.
        /// </summary>
        public void ImportMappings(List<SourceVariable> importList)
        {
            // For organization imports
            this._configAccessor.PersistMappings(importList);
        }

        /// <summary>
        /// Yields an empty list until both an organization and a mapping type are selected. This
        /// guard also keeps the constructor from reaching _searchEngine before it is built.
        /// </summary>
        private void FilterSourceVariables()
        {
            if (this.SelectedOrganization == null || this.SelectedMappingType == null)
            {
                this.DisplayedVariables = new List<SourceVariable>();
            } else
            {
                this.DisplayedVariables = this._searchEngine.FilterSourceVariables(this.SelectedInstance, this.SelectedOrganization, this.SelectedMappingType, this.SelectedDisplayMode, this.VariableSearchString, this.SelectedConceptType);
            }
            RaisePropertyChanged("DisplayedVariables");
        }

        private void FilterCyvavikConcepts()
        {
            // These properties are all derived from the variable selection. Raising them here
            // covers every setter that calls this method.
            RaisePropertyChanged("SelectedVariableValue");
            RaisePropertyChanged("CanMap");
            RaisePropertyChanged("CanModify");
            RaisePropertyChanged("CanExclude");
            if (this.SelectedOrganization == null || this.SelectedMappingType == null)
            {
                this.DisplayedConcepts = new List<CyvavikConcept>();
            } else
            {
                this.DisplayedConcepts = this._searchEngine.FilterCyvavikConcepts(this.SelectedMappingType, this.ConceptSearchString);
            }
            // Concept types are fetched only when the mapping type lists allowed types; otherwise
            // the list is empty.
            if (this.SelectedMappingType?.AllowedCyvavikConceptTypes != null)
            {
                this.DisplayedConceptTypes = _configAccessor.GetConceptTypes(this.SelectedMappingType.AllowedCyvavikConceptTypes);
            }
            else
            {
                this.DisplayedConceptTypes = new List<CyvavikConceptType>();
            }
            RaisePropertyChanged("DisplayedConcepts");
            RaisePropertyChanged("DisplayedConceptTypes");
        }

        /// <summary>
        /// Clears the concept search and then the variable search, and each assignment runs its own
        /// filter.
        /// </summary>
        private void ClearSearchStrings()
        {
            this.ConceptSearchString = null;
            this.VariableSearchString = null;
        }
    }
}
