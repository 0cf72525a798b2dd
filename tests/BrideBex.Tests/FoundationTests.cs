/*
 * Exercises the connection layer: it covers saving and loading profiles through
 * CyvavikConnectionProfileAccessor and the save rule in ConnectionProfileManager_ViewModel. It
 * also covers building and testing connection strings on CyvavikConnection, role flags from
 * CyvavikRoleGrouper, and appending entries to log files with CyvavikLogging. The profile tests
 * write to the real profile store, so each one creates the directory first and deletes what it
 * saved at the end. The current-profile setting is shared state, which is why the first test
 * clears it before asserting that nothing loads.
 */
using BrideBex;
using BrideBex.ConnectionManagement;
using System;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace BrideBex.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void ProfileSavedIsLoadedBackAsCurrent_AndNoneBeforeThat()
        {
            CyvavikConnectionProfileAccessor.CreateCyvavikDirectoryIfNotExists();
            // Passing null clears the current selection, so whatever earlier runs left behind, the
            // first load has nothing to return.
            CyvavikConnectionProfileAccessor.SetCurrentProfile(null);
            Assert.Null(CyvavikConnectionProfileAccessor.LoadCurrentProfile());

            CyvavikConnectionProfileAccessor.SaveProfile(new CyvavikConnectionProfile
            {
                Name = "Site A",
                MainConnection = new CyvavikConnection { Server = "sql01", Database = "CYVAVIK" },
                ConfigConnection = new CyvavikConnection { Server = "sql02", Database = "CYVAVIK_Import_Manager" },
                ConfigConnectionType = CyvavikConfigConnectionType.ImportManager
            });
            // The profile is saved before it is made current, and loading then finds it by this
            // name.
            CyvavikConnectionProfileAccessor.SetCurrentProfile("Site A");

            CyvavikConnectionProfile loaded = CyvavikConnectionProfileAccessor.LoadCurrentProfile();
            Assert.Equal("sql01", loaded.MainConnection.Server);
            Assert.Equal("CYVAVIK_Import_Manager", loaded.ConfigConnection.Database);
            // A connection that was never set comes back as null rather than as an empty object.
            Assert.Null(loaded.ResearchConnection);
            Assert.Equal(CyvavikConfigConnectionType.ImportManager, loaded.ConfigConnectionType);
            // IsValid reads null on a freshly loaded connection, since no test result is known for
            // it yet.
            Assert.Null(loaded.MainConnection.IsValid);

            CyvavikConnectionProfileAccessor.DeleteProfile("Site A");
            // Deleting the current profile makes loading return null again, leaving the shared
            // store as it was found.
            Assert.Null(CyvavikConnectionProfileAccessor.LoadCurrentProfile());
        }

        [Fact]
        public void ImportManagerProfileWithoutConfigConnectionIsNotSaved()
        {
            CyvavikConnectionProfileAccessor.CreateCyvavikDirectoryIfNotExists();
            ConnectionProfileManager_ViewModel viewModel = new ConnectionProfileManager_ViewModel
            {
                ProfileName = "IM without config",
                MainServer = "sql01",
                MainDatabase = "CYVAVIK",
                ConfigConnectionType = CyvavikConfigConnectionType.ImportManager
            };
            // An ImportManager profile needs a config connection, so Save throws; the next line
            // checks that nothing was written.
            Assert.Throws<InvalidOperationException>(() => viewModel.Save());
            Assert.DoesNotContain(CyvavikConnectionProfileAccessor.LoadProfiles(), p => p.Name == "IM without config");

            // With the same fields, switching to Legacy lifts that requirement and the view model
            // now saves.
            viewModel.ConfigConnectionType = CyvavikConfigConnectionType.Legacy;
            viewModel.Save();
            Assert.Contains(CyvavikConnectionProfileAccessor.LoadProfiles(), p => p.Name == "IM without config");
            CyvavikConnectionProfileAccessor.DeleteProfile("IM without config");
        }

        [Fact]
        public void ConnectionStringRoundTripsServerAndDatabase()
        {
            CyvavikConnection connection = new CyvavikConnection { Server = @"sql01\INST", Database = "CYVAVIK" };
            // The built string is parsed back, so its keys are checked rather than its exact text:
            // the backslash of a named instance survives and integrated security is on.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connection.BuildConnectionString());
            Assert.Equal(@"sql01\INST", builder.DataSource);
            Assert.Equal("CYVAVIK", builder.InitialCatalog);
            Assert.True(builder.IntegratedSecurity);
        }

        [Fact]
        public void UntestableConnectionIsNotSetAndInvalid()
        {
            // With no Database set, TestConnection gives NotSet and IsValid becomes false instead
            // of staying null.
            CyvavikConnection connection = new CyvavikConnection { Server = "sql01" };
            Assert.Equal(ConnectionTestResult.NotSet, connection.TestConnection());
            Assert.False(connection.IsValid);
        }

        [Fact]
        public void RoleNamesSetTheirFlagsOnly()
        {
            // Role names match regardless of case (mrnbatcher sets IsMRNBatcher), and an unrelated
            // role such as db_datareader sets no flag.
            CyvavikRoleGrouper roles = new CyvavikRoleGrouper(new[] { "CyvavikResearcher", "mrnbatcher", "db_datareader", "PhiScrubber" });
            Assert.True(roles.IsCyvavikResearcher);
            Assert.True(roles.IsMRNBatcher);
            Assert.True(roles.IsPhiScrubber);
            Assert.False(roles.IsAdministrator);
            Assert.False(roles.IsCyvavikExporter);
            Assert.False(roles.IsCyvavikExporterRestricted);
        }

        [Fact]
        public void LoggingAppendsEntriesWithSeverityAndExceptionChain()
        {
            // A fresh name per run gives a log file that no other run has written to.
            string name = "Test_" + Guid.NewGuid().ToString("N");
            Exception ex = new InvalidOperationException("outer", new ArgumentException("inner"));
            // The static overload and the disposable instance write to the same file, named after
            // the log, and the second entry is appended after the first.
            CyvavikLogging.LogEvent("first", LogEventSeverity.Information, null, name);
            using (CyvavikLogging log = new CyvavikLogging(name))
                log.LogEvent("second", LogEventSeverity.Error, ex);

            // Logs sit under the roaming application data folder in CYVAVIK\Logs, one text file
            // per log name.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CYVAVIK\\Logs\\" + name + ".txt";
            string text = File.ReadAllText(path);
            Assert.Contains("Log Severity: Information", text);
            Assert.Contains("first", text);
            Assert.Contains("Log Severity: Error", text);
            // Each exception is written as its type name, then its message on the next line;
            // Replace makes the expected newline match the platform.
            Assert.Contains("System.InvalidOperationException\r\nouter".Replace("\r\n", Environment.NewLine), text);
            // An inner exception is indented by one tab, here for its one level of nesting.
            Assert.Contains("\tSystem.ArgumentException" + Environment.NewLine + "\tinner", text);
        }
    }
}
