/*
 * Edits saved connection profiles through a form of flat fields. Choosing a profile copies its
 * name, its three server and database pairs and its config type into the fields, and clears the
 * test results. Save builds a new profile from the fields, stores it through
 * CyvavikConnectionProfileAccessor, reloads the list and selects the profile again by name. Delete
 * and SetCurrent act on the selected profile by name. All three set ProfilesChanged and then
 * reload the list and the current profile name.
 */
using BrideBex.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// Lists the saved profiles and edits one: its name, the Main, Config and Research server and database, and the config type.
    /// </summary>
    public class ConnectionProfileManager_ViewModel : NotificationObject
    {
        /// <summary>
        /// Refilled in place by Reload, so bindings keep the same collection.
        /// </summary>
        public ObservableCollection<CyvavikConnectionProfile> Profiles { get; } = new ObservableCollection<CyvavikConnectionProfile>();

        /// <summary>
        /// Every value of the config type enum, offered for picking in the form.
        /// </summary>
        public Array ConfigConnectionTypes { get; } = Enum.GetValues(typeof(CyvavikConfigConnectionType));

        /// <summary>
        /// Name of the stored current profile, or [NONE] when none is stored.
        /// </summary>
        string _currentProfileName;
        public string CurrentProfileName
        {
            get { return _currentProfileName; }
            set { _currentProfileName = value; RaisePropertyChanged(nameof(CurrentProfileName)); }
        }

        CyvavikConnectionProfile _selectedProfile;
        public CyvavikConnectionProfile SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                _selectedProfile = value;
                RaisePropertyChanged(nameof(SelectedProfile));
                // A null selection leaves the form fields unchanged.
                if (value != null)
                {
                    ProfileName = value.Name;
                    MainServer = value.MainConnection?.Server;
                    MainDatabase = value.MainConnection?.Database;
                    ConfigServer = value.ConfigConnection?.Server;
                    ConfigDatabase = value.ConfigConnection?.Database;
                    ResearchServer = value.ResearchConnection?.Server;
                    ResearchDatabase = value.ResearchConnection?.Database;
                    ConfigConnectionType = value.ConfigConnectionType;
                    // Test results for the earlier fields no longer apply, so they are cleared.
                    MainTestResult = ConfigTestResult = ResearchTestResult = null;
                }
            }
        }

        /// <summary>
        /// Edits change only these fields until Save builds a profile from them.
        /// </summary>
        string _profileName, _mainServer, _mainDatabase, _configServer, _configDatabase, _researchServer, _researchDatabase;
        string _mainTestResult, _configTestResult, _researchTestResult;
        CyvavikConfigConnectionType _configConnectionType;

        public string ProfileName { get { return _profileName; } set { _profileName = value; RaisePropertyChanged(nameof(ProfileName)); } }
        public string MainServer { get { return _mainServer; } set { _mainServer = value; RaisePropertyChanged(nameof(MainServer)); } }
        public string MainDatabase { get { return _mainDatabase; } set { _mainDatabase = value; RaisePropertyChanged(nameof(MainDatabase)); } }
        public string ConfigServer { get { return _configServer; } set { _configServer = value; RaisePropertyChanged(nameof(ConfigServer)); } }
        public string ConfigDatabase { get { return _configDatabase; } set { _configDatabase = value; RaisePropertyChanged(nameof(ConfigDatabase)); } }
        public string ResearchServer { get { return _researchServer; } set { _researchServer = value; RaisePropertyChanged(nameof(ResearchServer)); } }
        public string ResearchDatabase { get { return _researchDatabase; } set { _researchDatabase = value; RaisePropertyChanged(nameof(ResearchDatabase)); } }
        public CyvavikConfigConnectionType ConfigConnectionType { get { return _configConnectionType; } set { _configConnectionType = value; RaisePropertyChanged(nameof(ConfigConnectionType)); } }
        public string MainTestResult { get { return _mainTestResult; } set { _mainTestResult = value; RaisePropertyChanged(nameof(MainTestResult)); } }
        public string ConfigTestResult { get { return _configTestResult; } set { _configTestResult = value; RaisePropertyChanged(nameof(ConfigTestResult)); } }
        public string ResearchTestResult { get { return _researchTestResult; } set { _researchTestResult = value; RaisePropertyChanged(nameof(ResearchTestResult)); } }

        /// <summary>
        /// True once a profile was saved, deleted or made current.
        /// </summary>
        public bool ProfilesChanged { get; private set; }

        public ConnectionProfileManager_ViewModel()
        {
            Reload();
        }

        /// <summary>
        /// Clears and refills in place and does not restore the selection.
        /// </summary>
        void Reload()
        {
            Profiles.Clear();
            foreach (CyvavikConnectionProfile profile in CyvavikConnectionProfileAccessor.LoadProfiles())
                Profiles.Add(profile);
            CyvavikConnectionProfile current = CyvavikConnectionProfileAccessor.LoadCurrentProfile();
            CurrentProfileName = current == null ? "[NONE]" : current.Name;
        }

        /// <summary>
        /// A pair with both parts blank means no connection. With one part blank, a connection is
        /// still made with that part as given, so server "S" with an empty database keeps the empty
        /// database.
        /// </summary>
        static CyvavikConnection MakeConnection(string server, string database)
        {
            if (string.IsNullOrWhiteSpace(server) && string.IsNullOrWhiteSpace(database))
                return null;
            return new CyvavikConnection { Server = server, Database = database };
        }

        /// <summary>
        /// Tests one connection of the form and shows its result.
        /// </summary>
        public void Test(CyvavikConnectionType type)
        {
            // A pair with both parts blank reports NotSet without running a test.
            switch (type)
            {
                case CyvavikConnectionType.Main: MainTestResult = TestText(MakeConnection(MainServer, MainDatabase)); break;
                case CyvavikConnectionType.Config: ConfigTestResult = TestText(MakeConnection(ConfigServer, ConfigDatabase)); break;
                case CyvavikConnectionType.Research: ResearchTestResult = TestText(MakeConnection(ResearchServer, ResearchDatabase)); break;
            }
        }

        static string TestText(CyvavikConnection connection)
        {
            // The result is shown as the enum value's name, and the test finishes before this
            // returns.
            return connection == null ? ConnectionTestResult.NotSet.ToString() : connection.TestConnection().ToString();
        }

        public void Save()
        {
            // Both checks run before anything is stored, so a throw saves nothing, and the window
            // shows the message.
            if (string.IsNullOrWhiteSpace(ProfileName))
                throw new InvalidOperationException("A profile needs a name.");
            // An ImportManager profile needs a Config pair with at least one non-blank part.
            if (ConfigConnectionType == CyvavikConfigConnectionType.ImportManager && MakeConnection(ConfigServer, ConfigDatabase) == null)
                throw new InvalidOperationException("An ImportManager profile needs a Config connection.");

            // The name is trimmed, so "A " and "A" are saved under the same name. Blank pairs are
            // saved as null connections.
            CyvavikConnectionProfile profile = new CyvavikConnectionProfile
            {
                Name = ProfileName.Trim(),
                MainConnection = MakeConnection(MainServer, MainDatabase),
                ConfigConnection = MakeConnection(ConfigServer, ConfigDatabase),
                ResearchConnection = MakeConnection(ResearchServer, ResearchDatabase),
                ConfigConnectionType = ConfigConnectionType
            };
            CyvavikConnectionProfileAccessor.SaveProfile(profile);
            // Set before Reload, so the flag holds even if reloading throws.
            ProfilesChanged = true;
            Reload();
            // Selecting again by the trimmed name reloads the form from the stored copy. The
            // selection is null if no loaded profile has that name.
            SelectedProfile = Profiles.FirstOrDefault(p => p.Name == profile.Name);
        }

        public void Delete()
        {
            if (SelectedProfile == null)
                return;
            // Deletes by name and reloads. The form fields keep the deleted profile's values.
            CyvavikConnectionProfileAccessor.DeleteProfile(SelectedProfile.Name);
            ProfilesChanged = true;
            Reload();
        }

        public void SetCurrent()
        {
            if (SelectedProfile == null)
                return;
            // Stores only the name as current, and Reload then updates CurrentProfileName.
            CyvavikConnectionProfileAccessor.SetCurrentProfile(SelectedProfile.Name);
            ProfilesChanged = true;
            Reload();
        }
    }
}
