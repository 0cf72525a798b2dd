/*
 * Loads the lookup data that every mapping accessor shares from the Import Manager database
 * through stored procedures, and keeps one object per mapping type, concept and concept type.
 * Derived classes supply organizations, variables, persistence, conflicts, sample data and history
 * through the abstract methods, and call FindConcept and ExpandMergedVariables when they read or
 * store variables. Each query opens its own connection, runs one or two procedures built by
 * CreateProcedure, and closes the connection. Mapping types and concept types are read once and
 * then reused. Concepts are reread on each call but written into the same cached objects, which
 * FindConcept also draws from.
 */
using ImportManagerVariableMapper.Data;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MappingType = ImportManagerVariableMapper.Data.MappingType;

namespace ImportManagerVariableMapper.Logic
{
    /// <summary>
    /// Configuration access shared by the database and spreadsheet accessors. Mapping types, concepts,
    /// concept types and search terms always come from the Import Manager database. Loaders hand out
    /// one object per mapping type, concept and concept type, because the search engine and the view
    /// model compare them by reference.
    /// </summary>
    public abstract class BaseConfigurationAccessor
    {
        // The sentinels are shared by every accessor, so variables read by one accessor compare equal
        // by reference to those of another.
        private static readonly CyvavikConcept _unmappedConcept = new CyvavikConcept { Id = 0, Name = "Unmapped" };
        /// <summary>
        /// Ids 0, -1 and -2 belong to these sentinels; FindConcept returns them before it reads the
        /// cache, so they never enter _conceptCache.
        /// </summary>
        private static readonly CyvavikConcept _excludedConcept = new CyvavikConcept { Id = -1, Name = "Excluded" };
        private static readonly CyvavikConcept _skippedConcept = new CyvavikConcept { Id = -2, Name = "Skipped" };

        protected string _dbConnectionString;
        /// <summary>
        /// This class never creates the cache, so each derived constructor must assign it;
        /// ConfigurationDbAccessor keys it by instance id and organization id.
        /// </summary>
        protected Dictionary<string, SourceOrganization> _organizationCache;
        /// <summary>
        /// Null until the first GetMappingTypes call, and never reloaded after that for the life of
        /// the accessor.
        /// </summary>
        private List<MappingType> _mappingTypes;
        /// <summary>
        /// Unlike the sentinels, this cache belongs to each accessor; it is filled by
        /// GetCyvavikConcepts and FindConcept and never emptied, so an id keeps the same object
        /// even if a later reload no longer returns it.
        /// </summary>
        private Dictionary<int, CyvavikConcept> _conceptCache = new Dictionary<int, CyvavikConcept>();
        /// <summary>
        /// Null until the first GetConceptTypes call; it then holds every concept type, unfiltered.
        /// </summary>
        private List<CyvavikConceptType> _conceptTypes;
        // -99 turns off the concept-type filter in VariableSearchEngine.
        private readonly CyvavikConceptType _allConceptTypes = new CyvavikConceptType { Id = -99, Name = "All" };

        public CyvavikConcept UnmappedConcept { get { return _unmappedConcept; } }
        public CyvavikConcept ExcludedConcept { get { return _excludedConcept; } }
        public CyvavikConcept SkippedConcept { get { return _skippedConcept; } }

        protected BaseConfigurationAccessor(string dbConnectionString)
        {
            _dbConnectionString = dbConnectionString;
        }

        public abstract List<SourceOrganization> GetAvailableOrganizations();
        public abstract List<SourceVariable> GetSourceVariables();
        public abstract void PersistMappings(List<SourceVariable> variables);
        public abstract List<SourceVariablePremappingConflict> LoadPremappingConflicts();
        public abstract DataTable LoadSampleData(SourceVariable input, bool fastMode);
        public abstract DataTable LoadMappingHistory(SourceInstance instance);

        /// <summary>
        /// Replaces each merged variable by its members, so that each organization's variable is stored.
        /// </summary>
        protected static List<SourceVariable> ExpandMergedVariables(List<SourceVariable> input)
        {
            // Flattens one level: a merged variable contributes its MergedList in order, and any
            // other variable contributes itself. Example: [A, M(B, C), D] becomes [A, B, C, D].
            return input.SelectMany(x => x is SourceVariableMerged merged ? merged.MergedList : new List<SourceVariable> { x }).ToList();
        }

        /// <summary>
        /// Loaded once; later calls return the same objects.
        /// </summary>
        public List<MappingType> GetMappingTypes()
        {
            // A second call never touches the database, so type changes made in the database after
            // the first load stay unseen by this accessor.
            if (_mappingTypes != null)
                return _mappingTypes;

            var types = new List<MappingType>();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetMappingTypes");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        types.Add(new MappingType
                        {
                            Id = (int)reader["Mapping_Type_ID"],
                            Name = (string)reader["Mapping_Type_Name"],
                            IsExcludable = (bool)reader["Is_Excludable"],
                            AllowedCyvavikConceptTypes = new List<int>()
                        });
                    }
                }

                // The first reader is disposed before this command runs, because a SqlConnection
                // without multiple active result sets allows only one open reader at a time.
                command = CreateProcedure(connection, "Client.GetMappingTypeConceptTypes");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int typeId = (int)reader["Mapping_Type_ID"];
                        // The null-conditional call drops rows whose type id the first procedure
                        // did not return, instead of raising an error.
                        types.Find(x => x.Id == typeId)?.AllowedCyvavikConceptTypes.Add((int)reader["CYVAVIK_Concept_Type_ID"]);
                    }
                }
            }
            // The cache is set only after both readers finish, so an exception part-way leaves it
            // null and the next call retries the whole load.
            _mappingTypes = types;
            return _mappingTypes;
        }

        /// <summary>
        /// Reloads the concepts, updating the object already handed out for each id.
        /// </summary>
        public List<CyvavikConcept> GetCyvavikConcepts()
        {
            var concepts = new List<CyvavikConcept>();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetCyvavikConcepts");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = (int)reader["CYVAVIK_Concept_ID"];
                        // Reusing the object already handed out for this id means references held
                        // elsewhere pick up the refreshed fields in place.
                        if (!_conceptCache.TryGetValue(id, out CyvavikConcept concept))
                        {
                            concept = new CyvavikConcept { Id = id };
                            _conceptCache.Add(id, concept);
                        }
                        // The as casts turn database NULLs into null strings, whereas the int
                        // casts throw on NULL.
                        concept.Name = reader["Concept_Name"] as string;
                        concept.TypeId = (int)reader["CYVAVIK_Concept_Type_ID"];
                        concept.TypeName = reader["Concept_Type_Name"] as string;
                        concept.TypeShortname = reader["Concept_Type_Shortname"] as string;
                        concept.Definition = reader["Definition"] as string;
                        // The returned list holds only the concepts in this result; cached ids
                        // missing from it are left out but stay in the cache.
                        concepts.Add(concept);
                    }
                }
            }
            return concepts;
        }

        /// <summary>
        /// "All" (-99) followed by the allowed types. The types are loaded once, so each call
        /// returns the same objects.
        /// </summary>
        public List<CyvavikConceptType> GetConceptTypes(List<int> allowedTypeIds)
        {
            if (_conceptTypes == null)
            {
                var types = new List<CyvavikConceptType>();
                using (var connection = new SqlConnection(_dbConnectionString))
                {
                    connection.Open();
                    SqlCommand command = CreateProcedure(connection, "Client.GetConceptTypes");
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            types.Add(new CyvavikConceptType { Id = (int)reader["CYVAVIK_Concept_Type_ID"], Name = (string)reader["Concept_Type_Name"] });
                        }
                    }
                }
                _conceptTypes = types;
            }

            // A new list is built on each call, so callers may change it without touching the
            // cache, though its elements are still the shared objects. Example: with types 1 to 5
            // loaded, allowedTypeIds [5, 3] gives All, 3, 5, in load order rather than argument
            // order; an empty list gives only All.
            var result = new List<CyvavikConceptType> { _allConceptTypes };
            result.AddRange(_conceptTypes.Where(x => allowedTypeIds.Contains(x.Id)));
            return result;
        }

        /// <summary>
        /// Each term with its aliases.
        /// </summary>
        public Dictionary<string, List<string>> GetSearchAliases()
        {
            // Keys use the default case-sensitive comparer. A term that appears on several rows
            // collects all of their aliases, and repeated rows add repeated aliases.
            var aliases = new Dictionary<string, List<string>>();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetSearchAliases");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string term = (string)reader["Search_Term"];
                        if (!aliases.ContainsKey(term))
                            aliases.Add(term, new List<string>());
                        aliases[term].Add((string)reader["Alias"]);
                    }
                }
            }
            return aliases;
        }

        /// <summary>
        /// Terms to leave out of searches, per mapping type.
        /// </summary>
        public Dictionary<MappingType, List<string>> GetSearchExclusions()
        {
            var exclusions = new Dictionary<MappingType, List<string>>();
            // The keys are the cached MappingType objects, so callers look up exclusions with the
            // same objects that GetMappingTypes handed them.
            List<MappingType> types = GetMappingTypes();
            using (var connection = new SqlConnection(_dbConnectionString))
            {
                connection.Open();
                SqlCommand command = CreateProcedure(connection, "Client.GetSearchExclusions");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int typeId = (int)reader["Mapping_Type_ID"];
                        MappingType type = types.Find(x => x.Id == typeId);
                        // Exclusions for a type id that is not among the loaded mapping types are
                        // skipped.
                        if (type == null)
                            continue;
                        if (!exclusions.ContainsKey(type))
                            exclusions.Add(type, new List<string>());
                        exclusions[type].Add((string)reader["Search_Term"]);
                    }
                }
            }
            return exclusions;
        }

        /// <summary>
        /// The sentinel for 0, -1 and -2; otherwise the concept loaded for the id, or a new one
        /// (kept for later calls) when the id was not loaded.
        /// </summary>
        protected CyvavikConcept FindConcept(int id, string name)
        {
            // Sentinel ids are answered before the cache is read, so name is ignored for them and
            // they never enter _conceptCache.
            switch (id)
            {
                case 0: return UnmappedConcept;
                case -1: return ExcludedConcept;
                case -2: return SkippedConcept;
            }
            if (!_conceptCache.TryGetValue(id, out CyvavikConcept concept))
            {
                // The name is used only when the object is created; a cached concept keeps its
                // current name even when a different name is passed. If the id comes back later,
                // GetCyvavikConcepts fills in the remaining fields of this object.
                concept = new CyvavikConcept { Id = id, Name = name };
                _conceptCache.Add(id, concept);
            }
            return concept;
        }

        protected static SqlCommand CreateProcedure(SqlConnection connection, string name)
        {
            // The command is bound to the given connection, which must be open before the command
            // executes unless a SqlDataAdapter opens it. With CommandType set to StoredProcedure,
            // CommandText is taken as the procedure name and the parameters are passed as its
            // arguments.
            SqlCommand command = connection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = name;
            return command;
        }
    }
}
