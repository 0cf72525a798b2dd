/*
 * Persists the connection profiles and the current profile's name as one XML-serialized
 * ProfileStore. Every public method reads the whole file afresh and changes the loaded store in
 * memory. When a method writes, it overwrites the whole file, so nothing is cached between calls
 * and the last writer wins. A missing file reads as an empty store. Profiles are matched by Name
 * with case-sensitive ordinal comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// Keeps the connection profiles and the name of the current one in one XML file under %APPDATA%\CYVAVIK.
    /// </summary>
    public static class CyvavikConnectionProfileAccessor
    {
        public class ProfileStore
        {
            public string CurrentProfileName { get; set; }
            /// <summary>
            /// Initialized so that a store created for a missing file has an empty list, not null.
            /// </summary>
            public List<CyvavikConnectionProfile> Profiles { get; set; } = new List<CyvavikConnectionProfile>();
        }

        static string CyvavikDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CYVAVIK"); }
        }

        static string ProfileFile
        {
            get { return Path.Combine(CyvavikDirectory, "ConnectionProfiles.xml"); }
        }

        public static void CreateCyvavikDirectoryIfNotExists()
        {
            if (!Directory.Exists(CyvavikDirectory))
                Directory.CreateDirectory(CyvavikDirectory);
        }

        static ProfileStore Load()
        {
            if (!File.Exists(ProfileFile))
                return new ProfileStore();

            using (FileStream stream = File.OpenRead(ProfileFile))
            {
                return (ProfileStore)new XmlSerializer(typeof(ProfileStore)).Deserialize(stream);
            }
        }

        static void Store(ProfileStore store)
        {
            // The folder may not exist on the first save, and File.Create needs it.
            CreateCyvavikDirectoryIfNotExists();
            using (FileStream stream = File.Create(ProfileFile))
            {
                new XmlSerializer(typeof(ProfileStore)).Serialize(stream, store);
            }
        }

        public static List<CyvavikConnectionProfile> LoadProfiles()
        {
            return Load().Profiles;
        }

        /// <summary>
        /// The current profile, or null when none is set.
        /// </summary>
        public static CyvavikConnectionProfile LoadCurrentProfile()
        {
            ProfileStore store = Load();
            // With duplicate names the first match wins; a null CurrentProfileName matches only a
            // profile whose Name is also null.
            return store.Profiles.FirstOrDefault(p => p.Name == store.CurrentProfileName);
        }

        /// <summary>
        /// Adds the profile, or replaces the one of the same name.
        /// </summary>
        public static void SaveProfile(CyvavikConnectionProfile profile)
        {
            ProfileStore store = Load();
            // Removing every entry with the same name first keeps names unique; the saved profile
            // moves to the end of the list.
            store.Profiles.RemoveAll(p => p.Name == profile.Name);
            store.Profiles.Add(profile);
            Store(store);
        }

        public static void DeleteProfile(string name)
        {
            ProfileStore store = Load();
            store.Profiles.RemoveAll(p => p.Name == name);
            // Keeps the stored current name from pointing at a profile that no longer exists.
            if (store.CurrentProfileName == name)
                store.CurrentProfileName = null;
            Store(store);
        }

        public static void SetCurrentProfile(string name)
        {
            ProfileStore store = Load();
            // The name is not checked against Profiles; an unknown name makes LoadCurrentProfile
            // return null.
            store.CurrentProfileName = name;
            Store(store);
        }
    }
}
