/*
 * Loads reference data and single-case data for a case viewer from SQL Server stored procedures
 * and shapes them into model objects for display. The constructor fills in-memory lookups and
 * caches in a fixed order, because later loaders and case loading read ConceptLookup, ConceptCache
 * and InstitutionCache. Case searches map each result row onto CaseSearchResult through the
 * reflection-based LoadMappedObject and attach the service concept and institution from those
 * caches. LoadCaseData reads a list of set names followed by one result set per name, turns rows
 * into typed records through ParseRecord and GetGenericRecords, links detail records to their
 * parents, then splits billing codes, adds registry placeholders, builds display categories and a
 * location list. The lab grid helpers later arrange lab records into time columns and rows driven
 * by the cached lab configuration.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View;

#endregion

namespace BrideBex.CaseViewerV2.Logic
{
    /// <summary>
    /// Every query opens and disposes its own SqlConnection inside a using block, so an instance
    /// holds the connection string and the caches but no open connection between calls.
    /// </summary>
    public class DbAccessor
    {
        /// <summary>
        /// Set once by the constructor and used for every connection opened by this class.
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// Keyed by ConceptId and filled by CacheCyvavikConcepts. Search mapping, config loading
        /// and concept-column mapping read it with the indexer, so an id missing from it raises
        /// KeyNotFoundException and aborts that whole operation.
        /// </summary>
        public Dictionary<int, CyvavikConcept> ConceptLookup { get; set; }
        /// <summary>
        /// Both dictionaries are keyed by the code string. They are created before the try block in
        /// CacheBillingCodes, so after a failed load they are empty or partly filled but never
        /// null, and lookups simply fall back to "Unknown Code".
        /// </summary>
        public Dictionary<string, CptCode>  CptLookup     { get; set; }
        public Dictionary<string, IcdCode>  IcdLookup     { get; set; }

        /// <summary>
        /// Sorted by Name after loading. Search results find their institution with First on this
        /// list, which throws InvalidOperationException when no cached institution has the row's
        /// id.
        /// </summary>
        public List<CyvavikInstitution> InstitutionCache  { get; set; }
        public List<CyvavikLocation>    LocationCache     { get; set; }
        public List<CyvavikLocationTag> LocationTagCache  { get; set; }
        public List<CyvavikRegistry>    RegistryCache     { get; set; }
        public List<CyvavikConcept>     ConceptCache      { get; set; }
        /// <summary>
        /// One ChartConfig per run of equal CategoryName values after CacheChartConfig sorts its
        /// rows.
        /// </summary>
        public List<ChartConfig>     ChartConfigCache  { get; set; }
        /// <summary>
        /// Counted once at the end of the constructor; calling CacheCyvavikInstitutions again later
        /// does not update it.
        /// </summary>
        public int                   InstitutionCount  { get; set; }

        /// <summary>
        /// Category, subcategory and allowed-concept trees. The preop and lab trees come from
        /// database rows grouped by name changes, while the outcome tree is built in code; preop
        /// and outcome feed GeneratePreopDisplayList during LoadCaseData and the lab tree feeds
        /// GenerateLabGridRowHeaders.
        /// </summary>
        private List<CategoryConfig> _preopConfigCache;
        private List<CategoryConfig> _outcomeConfigCache;
        private List<CategoryConfig> _labConfigCache;

        /// <summary>
        /// Raised with a short stage description at each step of LoadCaseData. It is raised on the
        /// thread running the load, so handlers run to completion before loading continues.
        /// </summary>
        public event EventHandler<LoadProgressUpdatedEventArgs> LoadProgressUpdated;

        protected virtual void OnLoadProgressUpdated(string currentElement)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            LoadProgressUpdated?.Invoke(this, new LoadProgressUpdatedEventArgs
            {
                CurrentElement = currentElement
            });
        }

        /// <summary>
        /// The call order matters: CacheCyvavikConcepts must run first because the preop, lab and
        /// chart loaders index ConceptLookup and CacheOutcomeConfig filters ConceptCache, and
        /// CacheCyvavikInstitutions must precede CacheLocations and CacheLocationTags because both
        /// call Sort on InstitutionCache. Exceptions from any loader other than CacheBillingCodes
        /// and CacheLocationTags propagate out of the constructor, leaving no usable instance.
        /// </summary>
        public DbAccessor(string connectionString)
        {
            _connectionString = connectionString;

            //Preload lookup tables

            CacheCyvavikConcepts();
            CacheBillingCodes();
            CacheCyvavikInstitutions();
            CacheLocations();
            CacheLocationTags();
            CacheCyvavikRegistries();
            CachePreopConfig();
            CacheOutcomeConfig();
            CacheLabConfig();
            CacheChartConfig();

            InstitutionCount = InstitutionCache.Count();
        }

        /// <summary>
        /// Each pair becomes one stored procedure parameter, the key used as the parameter name as
        /// given and the value typed by AddWithValue's inference, so keys must match the
        /// procedure's parameter names. Each result row is mapped with the default null set name,
        /// so only ColumnMappingAttribute entries without a SetName apply.
        /// </summary>
        public List<CaseSearchResult> SearchCasesByFilters(List<KeyValuePair<string, object>> input)
        {
            var returnValue = new List<CaseSearchResult>();
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_CaseSearchByFilters";
                command.CommandTimeout = 120; //The longest query we have, searching by institution, service, and registry, is a 1m 30s query.
                foreach (var pair in input)
                {
                    command.Parameters.AddWithValue(pair.Key, pair.Value);
                }

                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var newRecord = LoadMappedObject<CaseSearchResult>(reader);
                    // Both lookups throw when the row refers to a service or institution missing
                    // from the caches, which ends the search with an exception instead of
                    // returning partial results.
                    newRecord.SurgicalService = ConceptLookup[newRecord.CyvavikServiceId];
                    newRecord.Institution     = InstitutionCache.First(x => x.ID == newRecord.CyvavikInstitutionId);
                    returnValue.Add(newRecord);
                }
            }

            return returnValue;
        }

        public List<CaseSearchResult> SearchCasesById(string input)
        {
            var returnValue = new List<CaseSearchResult>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_CaseSearchById";
                command.CommandTimeout = 120; //The longest query we have, searching by institution, service, and registry, is a 1m 30s query.
                command.Parameters.AddWithValue("@ID", input);

                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var newRecord = LoadMappedObject<CaseSearchResult>(reader);
                    newRecord.SurgicalService = ConceptLookup[newRecord.CyvavikServiceId];
                    newRecord.Institution     = InstitutionCache.First(x => x.ID == newRecord.CyvavikInstitutionId);
                    returnValue.Add(newRecord);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Runs in stages: read all raw tables, convert rows to typed records, populate case-level
        /// properties, split and describe billing codes, add registry placeholders, build preop and
        /// outcome display categories, then derive the location list. Passing this to CaseModel
        /// gives the model access to these caches; loadDeletedRecords only controls whether records
        /// with Deleted equal to 1 are kept in CaseRecords.
        /// </summary>
        public CaseModel LoadCaseData(Guid input, bool loadDeletedRecords)
        {
            var returnValue = new CaseModel(this);

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_LoadCaseData";
                // This procedure gets 180 seconds, longer than the 120 seconds given to the
                // searches.
                command.CommandTimeout = 180;
                command.Parameters.AddWithValue("@CYVAVIK_Case_ID", input);

                OnLoadProgressUpdated("Waiting for server response");
                var reader = command.ExecuteReader();

                //First we have to grab the names of the tables we're about to unpack.
                OnLoadProgressUpdated("Loading metadata");
                // The first result set carries one row per following result set, with the set name
                // in column 0; the name at position i labels the i-th data set. If the server
                // sends more data sets than names, setNames[index] throws
                // ArgumentOutOfRangeException.
                var setNames = new List<string>();
                while (reader.Read())
                {
                    setNames.Add(reader[0].ToString());
                }

                //Then move to the results and unpack them en masse
                reader.NextResult();
                var index = 0;

                // DataTable.Load consumes the current result set and advances the reader to the
                // next one itself, closing the reader after the last set, so IsClosed ends the
                // loop and no NextResult call is needed inside it.
                while (!reader.IsClosed)
                {
                    OnLoadProgressUpdated($"Loading {setNames[index]}");
                    var nextTable = new DataTable();
                    nextTable.Load(reader);
                    nextTable.TableName = setNames[index];
                    // Each table is stored under its set name; ParseRecord and the registry and
                    // location steps below find tables by these exact names.
                    returnValue.RawTables.Add(nextTable.TableName, nextTable);
                    index++;
                }
            }

            //This is somewhat counterintuitive but we want to migrate the properties first. Then we have normalized names to filter billing by.
            OnLoadProgressUpdated("Converting data");
            returnValue.CaseRecords = GetGenericRecords(returnValue, loadDeletedRecords);
            OnLoadProgressUpdated("Unpacking data");
            // PopulateProperties fills case-level values such as CyvavikCaseId that the pro-fee
            // loops compare against, so it must stay between record conversion and billing.
            returnValue.PopulateProperties(input);

            // Billing records are split by BillingSourceType: exactly 1 goes to the discharge
            // lists, anything greater than 1 to the pro-fee lists, and 0 or negative values to
            // neither. The GetType() equality test matches the exact class only, so subclasses are
            // excluded. For example, a DiagnosisRecord with BillingSourceType 3 lands in
            // ProFeeDiagnoses, ordered by Time with the others.
            OnLoadProgressUpdated("Filtering billing");
            //Do billing
            returnValue.DischargeDiagnoses = returnValue.CaseRecords.Where(record => record.GetType() == typeof(DiagnosisRecord)
                                                                                       && (record as DiagnosisRecord).BillingSourceType == 1)
                                                    .OrderBy(record => record.Time)
                                                    .Select(record => record as DiagnosisRecord)
                                                    .ToList();

            returnValue.ProFeeDiagnoses = returnValue.CaseRecords.Where(record => record.GetType() == typeof(DiagnosisRecord)
                                                                                  && (record as DiagnosisRecord).BillingSourceType > 1)
                                               .OrderBy(record => record.Time)
                                               .Select(record => record as DiagnosisRecord)
                                               .ToList();

            returnValue.DischargeProcedures = returnValue.CaseRecords.Where(record => record.GetType() == typeof(ProcedureRecord)
                                                                                      && (record as ProcedureRecord).BillingSourceType == 1)
                                                   .OrderBy(record => record.Time)
                                                   .Select(record => record as ProcedureRecord)
                                                   .ToList();

            returnValue.ProFeeProcedures = returnValue.CaseRecords.Where(record => record.GetType() == typeof(ProcedureRecord)
                                                                                   && (record as ProcedureRecord).BillingSourceType > 1)
                                                .OrderBy(record => record.Time)
                                                .Select(record => record as ProcedureRecord)
                                                .ToList();

            // Pro-fee procedure codes are described from CptLookup alone; a code absent from it,
            // including every code when the dictionaries failed to load, gets "Unknown Code".
            foreach (var proc in returnValue.ProFeeProcedures)
            {
                if (CptLookup.ContainsKey(proc.Value))
                {
                    proc.CptDescription = CptLookup[proc.Value].Description;
                }
                else
                {
                    proc.CptDescription = "Unknown Code";
                }

                // IsCaseLinked is set only when the record's CyvavikCaseId equals the case's, and
                // is left as it was otherwise. This needs CyvavikCaseId from PopulateProperties,
                // which has already run.
                if (proc.CyvavikCaseId != null && proc.CyvavikCaseId == returnValue.CyvavikCaseId) proc.IsCaseLinked = "Yes";
            }

            // Pro-fee diagnoses are described from IcdLookup and get the same case-link test as
            // pro-fee procedures.
            foreach (var diag in returnValue.ProFeeDiagnoses)
            {
                if (IcdLookup.ContainsKey(diag.Value))
                {
                    diag.IcdDescription = IcdLookup[diag.Value].Description;
                }
                else
                {
                    diag.IcdDescription = "Unknown Code";
                }

                if (diag.CyvavikCaseId != null && diag.CyvavikCaseId == returnValue.CyvavikCaseId) diag.IsCaseLinked = "Yes";
            }

            // Discharge diagnoses are described from IcdLookup but never get IsCaseLinked set
            // here.
            foreach (var diag in returnValue.DischargeDiagnoses)
            {
                if (IcdLookup.ContainsKey(diag.Value))
                {
                    diag.IcdDescription = IcdLookup[diag.Value].Description;
                }
                else
                {
                    diag.IcdDescription = "Unknown Code";
                }
            }

            // Discharge procedure codes are tried against IcdLookup first and CptLookup second, so
            // a code string present in both dictionaries takes IcdLookup's description.
            foreach (var proc in returnValue.DischargeProcedures)
            {
                if (IcdLookup.ContainsKey(proc.Value))
                {
                    proc.CptDescription = IcdLookup[proc.Value].Description;
                }
                else if (CptLookup.ContainsKey(proc.Value))
                {
                    proc.CptDescription = CptLookup[proc.Value].Description;
                }
                else
                {
                    proc.CptDescription = "Unknown Code";
                }
            }

            //Do registries
            OnLoadProgressUpdated($"Loading registries");
            // This indexes RawTables by the name "Registries", so the server must return a set
            // with that name for the case load to complete.
            var registries = returnValue.RawTables["Registries"];
            foreach (DataRow row in registries.Rows)
            {
                var registryName = (string)row["Registry_Name"];
                var hasData      = false;

                // The unboxing cast needs Has_Data to arrive as a SQL int; a bit or bigint column
                // would make it throw InvalidCastException. Only the value 1 counts as having
                // data.
                if ((int)row["Has_Data"] == 1) hasData = true;

                if (hasData)
                {
                    // Names are matched exactly and case-sensitively. A registry with data but a
                    // name not listed here adds nothing. Each added record is a placeholder with
                    // fixed text, picked up later by the matching registry subcategory in the
                    // outcome configuration through its AllowedTypes.
                    switch (registryName)
                    {
                        case "MSQC":
                        {
                            var add = new MsqcRecord
                            {
                                Value = "Data Found (Not Available for Display)"
                            };
                            returnValue.CaseRecords.Add(add);
                            break;
                        }
                        case "NSQIP":
                        {
                            var add = new NsqipRecord
                            {
                                Value = "Data Found (Not Available for Display)"
                            };
                            returnValue.CaseRecords.Add(add);
                            break;
                        }
                        case "STS Adult Cardiac":
                        {
                            var add = new StsCardiacRecord
                            {
                                Value = "Data Found (Not Available for Display)"
                            };
                            returnValue.CaseRecords.Add(add);
                            break;
                        }
                        case "STS Congenital Heart":
                        {
                            var add = new StsHeartRecord
                            {
                                Value = "Data Found (Not Available for Display)"
                            };
                            returnValue.CaseRecords.Add(add);
                            break;
                        }
                        case "STS General Thoracic":
                        {
                            var add = new StsThoracicRecord
                            {
                                Value = "Data Found (Not Available for Display)"
                            };
                            returnValue.CaseRecords.Add(add);
                            break;
                        }
                    }
                }
            }

            OnLoadProgressUpdated("Creating forms");
            // Preop and outcome categories go through the same builder; they differ only in the
            // configuration tree passed in.
            returnValue.PreopCategories   = GeneratePreopDisplayList(returnValue.CaseRecords, _preopConfigCache);
            returnValue.OutcomeCategories = GeneratePreopDisplayList(returnValue.CaseRecords, _outcomeConfigCache);

            //Do locations
            OnLoadProgressUpdated("Generating location hierarchy");
            // Rows are taken in the order returned. The first appearance of each Location_Name
            // creates a Location with the next depth (1, 2, 3 and so on); later rows with the same
            // name only add tags. For rows (A, t1), (A, t2), (B, no tag): A gets depth 1 with tags
            // t1 and t2, B gets depth 2 with none, and allTags is [t1, t2]. A location's own tag
            // list can hold repeats, while allTags stays distinct.
            var locations    = new List<Location>();
            var allTags      = new List<string>();
            var currentDepth = 1;
            foreach (var row in returnValue.RawTables["Locations"].Rows)
            {
                var name        = (string)((DataRow)row)["Location_Name"];
                var existingLoc = locations.FirstOrDefault(x => x.LocationName == name);
                if (existingLoc == null)
                {
                    existingLoc = new Location
                    {
                        LocationName = name,
                        Depth        = currentDepth
                    };
                    locations.Add(existingLoc);
                    currentDepth++;
                }

                // The DBNull check must come before the string cast, since casting DBNull.Value to
                // string throws InvalidCastException.
                if (((DataRow)row)["Tag_Name"] != DBNull.Value)
                {
                    var tag = (string)((DataRow)row)["Tag_Name"];
                    existingLoc.Tags.Add(tag);
                    if (!allTags.Contains(tag))
                    {
                        allTags.Add(tag);
                    }
                }
            }

            OnLoadProgressUpdated("Load complete");
            returnValue.Locations       = locations;
            returnValue.AllLocationTags = allTags;

            return returnValue;
        }

        /// <summary>
        /// Rebuilds both collections from scratch, so calling it again replaces the earlier cache.
        /// ConceptCache keeps the server's row order. A duplicate ConceptId makes Dictionary.Add
        /// throw ArgumentException, which is not caught here and aborts the constructor.
        /// </summary>
        public void CacheCyvavikConcepts()
        {
            ConceptLookup = new Dictionary<int, CyvavikConcept>();
            ConceptCache  = new List<CyvavikConcept>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_LoadConcepts";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var newConcept = LoadMappedObject<CyvavikConcept>(reader);
                    ConceptLookup.Add(newConcept.ConceptId, newConcept);
                    ConceptCache.Add(newConcept);
                }
            }
        }

        /// <summary>
        /// Expects two result sets from one procedure: CPT codes first, then ICD codes. Any
        /// exception, including a duplicate code rejected by Dictionary.Add, is logged as a warning
        /// and stops the load, keeping whatever codes were added before it.
        /// </summary>
        public void CacheBillingCodes()
        {
            IcdLookup = new Dictionary<string, IcdCode>();
            CptLookup = new Dictionary<string, CptCode>();
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    var command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.CaseViewerV2_LoadCodeDictionaries";
                    command.CommandTimeout = 60;

                    var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        CptCode newCpt = LoadMappedObject<CptCode>(reader);
                        CptLookup.Add(newCpt.Code, newCpt);
                    }

                    // Switches to the ICD set; if the procedure returns only one set, the second
                    // loop reads nothing and IcdLookup stays empty.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        IcdCode newIcd = LoadMappedObject<IcdCode>(reader);
                        IcdLookup.Add(newIcd.Code, newIcd);
                    }
                }
            }
            catch (Exception e)
            {
                CyvavikLogging.LogEvent("Could not load code dictionaries", LogEventSeverity.Warning, e, "CaseViewer");
            }
        }

        /// <summary>
        /// Sorting uses string.CompareTo, which is culture-sensitive, and a null Name on the
        /// left-hand side would throw NullReferenceException during the sort.
        /// </summary>
        public void CacheCyvavikInstitutions()
        {
            InstitutionCache = new List<CyvavikInstitution>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_LoadInstitutions";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var newRecord = LoadMappedObject<CyvavikInstitution>(reader);
                    InstitutionCache.Add(newRecord);
                }
            }

            InstitutionCache.Sort((a, b) => a.Name.CompareTo(b.Name));
        }

        /// <summary>
        /// The id column is unboxed as decimal before conversion to int, so it must arrive as SQL
        /// decimal or numeric. Any exception while loading is caught and discarded without logging,
        /// leaving the tags read up to that point.
        /// </summary>
        public void CacheLocationTags()
        {
            LocationTagCache = new List<CyvavikLocationTag>();

            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    var command = connection.CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "dbo.CaseViewerV2_GetLocationTags";
                    command.CommandTimeout = 60;

                    var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        var name = (string)reader["Tag_Name"];
                        var id   = (int)(decimal)reader["CYVAVIK_Location_Tag_ID"];
                        var loc = new CyvavikLocationTag
                        {
                            Id = id, Name = name
                        };
                        LocationTagCache.Add(loc);
                    }
                }
            }
            catch (Exception)
            {
            }

            InstitutionCache.Sort((a, b) => a.Name.CompareTo(b.Name));
        }

        /// <summary>
        /// Columns are read by name and unboxed directly, so Level must be a SQL int and
        /// CYVAVIK_Location_ID a uniqueidentifier. Locations keep the server's row order, and
        /// exceptions propagate to the constructor.
        /// </summary>
        public void CacheLocations()
        {
            LocationCache = new List<CyvavikLocation>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_GetLocations";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var      name  = (string)reader["Simple_Location_Name"];
                    var      depth = (int)reader["Level"];
                    var      id    = (Guid)reader["CYVAVIK_Location_ID"];
                    // Indents three spaces per level, so Level 2 with name "OR 5" becomes six
                    // spaces followed by "OR 5". A negative Level would make the string
                    // constructor throw ArgumentOutOfRangeException.
                    name = new string(' ', depth * 3) + name;
                    var newLoc = new CyvavikLocation
                    {
                        CyvavikLocationId = id, LocationName = name
                    };

                    LocationCache.Add(newLoc);
                }
            }

            InstitutionCache.Sort((a, b) => a.Name.CompareTo(b.Name));
        }

        /// <summary>
        /// Walks the raw tables in the order RawTables enumerates them. Parent records are
        /// registered in per-type dictionaries as they are met, and detail records look their
        /// parent up immediately, so each parent table must be enumerated before its detail table
        /// or the lookup throws KeyNotFoundException. The deleted filter runs after linking, so
        /// deleted parents still collect details, and deleted details still appear in their
        /// parent's Details even when loadDeletedRecords is false.
        /// </summary>
        private List<GenericRecord> GetGenericRecords(CaseModel input, bool loadDeletedRecords)
        {
            var records                  = new List<GenericRecord>();
            var noteDictionary           = new Dictionary<Guid, NoteRecord>();
            var preopDictionary          = new Dictionary<Guid, PreopRecord>();
            var uncategorizedObsDictionary = new Dictionary<Guid, UncategorizedObsRecord>();
            var micObsDictionary         = new Dictionary<Guid, MicrobiologyLabRecord>();

            foreach (var set in input.RawTables)
            {
                foreach (DataRow row in set.Value.Rows)
                {
                    // ParseRecord returns null for tables it does not map, such as "Registries"
                    // and "Locations", which skips those rows here.
                    var currentRecord = ParseRecord(row, set.Value.TableName);

                    if (currentRecord == null) continue;

                    //Some records need to be added to a lookup for later
                    if (currentRecord is NoteRecord)
                    {
                        // Each parent dictionary uses Dictionary.Add, so a repeated parent id
                        // within the case throws ArgumentException.
                        noteDictionary.Add(((NoteRecord)currentRecord).CyvavikNoteId, (NoteRecord)currentRecord);
                    }
                    else if (currentRecord is PreopRecord)
                    {
                        preopDictionary.Add(((PreopRecord)currentRecord).CyvavikPreopNoteId, (PreopRecord)currentRecord);
                        // The conversion is chosen by the first concept's id and needs at least
                        // one concept on the record. The format rounds to one decimal place: for
                        // example NumericValue 70 under 70258 gives 70 × 2.54 = 177.8, shown as
                        // "Value in cm: 177.8", and 150 under 70265 gives 68.0388, shown as "Value
                        // in kg: 68.0".
                        var id = ((PreopRecord)currentRecord).Concepts[0].MappedAs.ConceptId;
                        switch (id)
                        {
                            case 70258:
                                currentRecord.ConvertedValue = String.Format("Value in cm: {0:0.0}", (currentRecord.NumericValue * 2.54));
                                break;
                            case 70065:
                                currentRecord.ConvertedValue = String.Format("Value in kg: {0:0.0}", (currentRecord.NumericValue * .0283495));
                                break;
                            case 70265:
                                currentRecord.ConvertedValue = String.Format("Value in kg: {0:0.0}", (currentRecord.NumericValue * .453592));
                                break;
                        }
                    }
                    else if (currentRecord is UncategorizedObsRecord)
                    {
                        uncategorizedObsDictionary.Add(((UncategorizedObsRecord)currentRecord).CyvavikObservationId, (UncategorizedObsRecord)currentRecord);
                    }
                    else if (currentRecord is MedRecord)
                    {
                        var cast = currentRecord as MedRecord;
                        // Appends the lower-cased name of the record's second concept to its
                        // value, so Value "5" with a second concept named "ML" becomes "5 ml"; a
                        // record with fewer than two concepts throws ArgumentOutOfRangeException.
                        cast.Value += " " + (cast.Concepts[1].MappedAs.Name.ToLower());
                    }
                    else if (currentRecord is IORecord)
                    {
                        var cast = currentRecord as IORecord;
                        cast.Value += " " + (cast.Concepts[1].MappedAs.Name.ToLower());
                    }
                    else if (currentRecord is MicrobiologyLabRecord)
                    {
                        micObsDictionary.Add(((MicrobiologyLabRecord)currentRecord).CYVAVIK_Micro_Lab_ID, (MicrobiologyLabRecord)currentRecord);
                    }

                    //Build associations
                    else if (currentRecord is NoteDetailRecord)
                    {
                        // Note, preop and uncategorized-observation details take their parent's
                        // Time, while microbiology details keep their own Time. A detail whose
                        // parent id is not in the dictionary throws KeyNotFoundException.
                        var detailCast = currentRecord as NoteDetailRecord;
                        var existing   = noteDictionary[detailCast.CyvavikNoteId];
                        detailCast.Time = existing.Time;
                        detailCast.Parent = existing;
                        existing.Details.Add(detailCast);
                        existing.HasDetails = true;
                    }
                    else if (currentRecord is PreopDetailRecord)
                    {
                        var detailCast = currentRecord as PreopDetailRecord;
                        var existing   = preopDictionary[detailCast.CyvavikPreopNoteId];
                        detailCast.Time = existing.Time;
                        detailCast.Parent = existing;
                        existing.Details.Add(detailCast);
                        existing.HasDetails = true;
                    }
                    else if (currentRecord is UncategorizedObsDetailRecord)
                    {
                        var detailCast = currentRecord as UncategorizedObsDetailRecord;
                        var existing   = uncategorizedObsDictionary[detailCast.CyvavikObservationId];
                        detailCast.Time = existing.Time;
                        detailCast.Parent = existing;
                        existing.Details.Add(detailCast);
                        existing.HasDetails = true;
                    }
                    else if (currentRecord is MicrobiologyLabDetailRecord)
                    {
                        var detailCast = currentRecord as MicrobiologyLabDetailRecord;
                        var existing   = micObsDictionary[detailCast.CYVAVIK_Micro_Lab_ID];
                        detailCast.Parent = existing;
                        existing.Details.Add(detailCast);
                        existing.HasDetails = true;
                    }

                    // Only Deleted equal to 1 is filtered out; any other value is kept.
                    if (!loadDeletedRecords && currentRecord.Deleted ==1) continue;
                    records.Add(currentRecord);
                }
            }

            return records;
        }

        /// <summary>
        /// Maps a raw table name to the record type built from its rows. The table name is also
        /// passed as the mapping set name, so only attributes tagged with that SetName fill
        /// properties, letting one property read different columns in different tables.
        /// </summary>
        public GenericRecord ParseRecord(DataRow row, string currentSetName)
        {
            switch (currentSetName)
            {
                case "AIMS_IntraopNotes":
                    return LoadMappedObject<NoteRecord>(row, currentSetName);
                case "AIMS_IntraopNoteDetails":
                    return LoadMappedObject<NoteDetailRecord>(row, currentSetName);
                case "AIMS_Preop":
                    return LoadMappedObject<PreopRecord>(row, currentSetName);
                case "AIMS_PreopDetails":
                    return LoadMappedObject<PreopDetailRecord>(row, currentSetName);
                case "AIMS_Outcomes":
                    return LoadMappedObject<OutcomeRecord>(row, currentSetName);
                case "AIMS_LabValues":
                    return LoadMappedObject<LabRecord>(row, currentSetName);
                case "AIMS_IntraopPhysiologic":
                    return LoadMappedObject<PhysioRecord>(row, currentSetName);
                case "AIMS_IntraopStaff":
                    return LoadMappedObject<StaffRecord>(row, currentSetName);
                case "AIMS_IntraopInputOutputs":
                    return LoadMappedObject<IORecord>(row, currentSetName);
                case "AIMS_IntraopMedications":
                    return LoadMappedObject<MedRecord>(row, currentSetName);
                case "AIMS_UncategorizedObservations":
                    return LoadMappedObject<UncategorizedObsRecord>(row, currentSetName);
                case "AIMS_UncategorizedObservationDetails":
                    return LoadMappedObject<UncategorizedObsDetailRecord>(row, currentSetName);
                case "AIMS_UncategorizedAdministrations":
                    return LoadMappedObject<UncategorizedMedRecord>(row, currentSetName);
                case "AIMS_BillingDiagnoses":
                    return LoadMappedObject<DiagnosisRecord>(row, currentSetName);
                case "AIMS_BillingProcedures":
                    return LoadMappedObject<ProcedureRecord>(row, currentSetName);
                case "AIMS_HospitalMortality":
                    return LoadMappedObject<MortalityRecord>(row, currentSetName);
                case "AIMS_MicrobiologyLabs":
                    return LoadMappedObject<MicrobiologyLabRecord>(row, currentSetName);
                case "AIMS_MicrobiologyLabSensitivities":
                    return LoadMappedObject<MicrobiologyLabDetailRecord>(row, currentSetName);
            }

            return null;
        }

        /// <summary>
        /// Unlike the lab and chart loaders, these rows are not sorted, so grouping depends on the
        /// server returning them ordered by category and then subcategory. A category name that
        /// reappears after a different one starts a second CategoryConfig with the same name.
        /// </summary>
        public void CachePreopConfig()
        {
            var rows = new List<CategoryConfigRow>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_GetPreopConfig";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var row = LoadMappedObject<CategoryConfigRow>(reader);
                    rows.Add(row);
                }
            }

            _preopConfigCache = new List<CategoryConfig>();
            // Both sentinels start as null, so a first row whose CategoryName is null creates no
            // category and the Last call below throws InvalidOperationException on the empty list.
            string categorySentinel = null;
            string subcategorySentinel = null;

            foreach (var row in rows)
            {
                if (row.CategoryName != categorySentinel)
                {
                    _preopConfigCache.Add(new CategoryConfig(row.CategoryName));
                    categorySentinel = row.CategoryName;
                    // Resetting the subcategory sentinel makes a subcategory name repeated under a
                    // new category start a fresh subcategory there.
                    subcategorySentinel = null;
                }

                var currentCategory = _preopConfigCache.Last();

                if (row.SubcategoryName != subcategorySentinel)
                {
                    currentCategory.Subcategories.Add(new SubcategoryConfig(row.SubcategoryName));
                    subcategorySentinel = row.SubcategoryName;
                }

                var currentSubCategory = currentCategory.Subcategories.Last();

                // A concept id missing from ConceptLookup throws KeyNotFoundException and aborts
                // the constructor.
                var concept = ConceptLookup[row.CyvavikConceptId];

                currentSubCategory.AllowedConcepts.Add(concept);
            }
        }

        /// <summary>
        /// This reads ConceptLookup, so CacheCyvavikConcepts must run first. ChartConfigCache stays
        /// null until this method is called.
        /// </summary>
        public void CacheChartConfig()
        {
            var rows = new List<ChartConfigDbRow>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_GetChartConfig";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var row = LoadMappedObject<ChartConfigDbRow>(reader);
                    rows.Add(row);
                }
            }

            // Sort uses ChartConfigDbRow's default comparer, so that type must implement
            // IComparable or Sort throws InvalidOperationException. Grouping below relies on the
            // sort placing rows with equal CategoryName next to each other.
            rows.Sort();

            //Sentinel algorithm
            ChartConfigCache = new List<ChartConfig>();
            string sentinel  = null;

            foreach (var row in rows)
            {
                // A new chart category starts on each change of name: sorted rows with categories
                // A, A, B give two ChartConfig entries, A holding two concepts and B one.
                if (row.CategoryName != sentinel)
                {
                    ChartConfigCache.Add(new ChartConfig(row.CategoryName));
                    sentinel = row.CategoryName;
                }

                var currentCategory = ChartConfigCache.Last();

                var concept = ConceptLookup[row.CyvavikConceptId];

                currentCategory.AllowedConcepts.Add(concept);
            }
        }

        /// <summary>
        /// Built entirely in code, with no database call. Documented outcomes take every cached
        /// concept whose id lies between 90000 and 90381 inclusive, in ConceptCache order. The
        /// mortality and registry subcategories match records by type instead of concept, and their
        /// names are the same strings LoadCaseData switches on when it adds registry placeholders.
        /// </summary>
        public void CacheOutcomeConfig()
        {
            _outcomeConfigCache = new List<CategoryConfig>();

            //Documented Outcomes
            var documentedOutcomesConfig = new CategoryConfig("Documented Outcomes");
            var outcomeConcepts          = ConceptCache.FindAll(x => x.ConceptId >= 90000 && x.ConceptId <= 90381);
            var outcomeSubcategory       = new SubcategoryConfig("Outcomes");
            outcomeSubcategory.AllowedConcepts = outcomeConcepts;
            documentedOutcomesConfig.Subcategories.Add(outcomeSubcategory);
            _outcomeConfigCache.Add(documentedOutcomesConfig);

            //Mortality
            var mortalityConfig = new CategoryConfig("Mortality");
            // This subcategory assigns a new list to AllowedTypes, while the registry
            // subcategories below use a collection initializer without new, which calls Add on the
            // list the SubcategoryConfig constructor already created.
            var deathSubcategory = new SubcategoryConfig("Date of Death")
            {
                AllowedTypes = new List<Type>
                {
                    typeof(MortalityRecord)
                }
            };
            mortalityConfig.Subcategories.Add(deathSubcategory);
            _outcomeConfigCache.Add(mortalityConfig);


            //Registries
            var registriesConfig = new CategoryConfig("Registries");
            var nsqipSubcategory   = new SubcategoryConfig("NSQIP"
            )
            {
                AllowedTypes =
                {
                    typeof(NsqipRecord)
                }
            };
            var stsThorSubcategory = new SubcategoryConfig("STS General Thoracic")
            {
                AllowedTypes =
                {
                    typeof(StsThoracicRecord)
                }
            };
            var stsCardiacSubcategory = new SubcategoryConfig("STS Adult Cardiac")
            {
                AllowedTypes =
                {
                    typeof(StsCardiacRecord)
                }
            };
            var stsCongenitalSubcategory = new SubcategoryConfig("STS Congenital Heart")
            {
                AllowedTypes =
                {
                    typeof(StsHeartRecord)
                }
            };
            var msqcSubcategory = new SubcategoryConfig("MSQC")
            {
                AllowedTypes =
                {
                    typeof(MsqcRecord)
                }
            };
            registriesConfig.Subcategories.Add(nsqipSubcategory);
            registriesConfig.Subcategories.Add(stsThorSubcategory);
            registriesConfig.Subcategories.Add(stsCardiacSubcategory);
            registriesConfig.Subcategories.Add(stsCongenitalSubcategory);
            registriesConfig.Subcategories.Add(msqcSubcategory);
            _outcomeConfigCache.Add(registriesConfig);
        }

        /// <summary>
        /// Same category and subcategory grouping as CachePreopConfig, except the rows are first
        /// sorted with CategoryConfigRow's default comparer, so it must implement IComparable and
        /// the sort decides the display order of lab categories.
        /// </summary>
        public void CacheLabConfig()
        {
            var rows = new List<CategoryConfigRow>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_GetLabConfig";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var row = LoadMappedObject<CategoryConfigRow>(reader);
                    rows.Add(row);
                }
            }

            rows.Sort();

            _labConfigCache = new List<CategoryConfig>();
            string categorySentinel = null;
            string subcategorySentinel = null;

            foreach (var row in rows)
            {
                if (row.CategoryName != categorySentinel)
                {
                    _labConfigCache.Add(new CategoryConfig(row.CategoryName));
                    categorySentinel = row.CategoryName;
                    subcategorySentinel = null;
                }

                var currentCategory = _labConfigCache.Last();

                if (row.SubcategoryName != subcategorySentinel)
                {
                    currentCategory.Subcategories.Add(new SubcategoryConfig(row.SubcategoryName));
                    subcategorySentinel = row.SubcategoryName;
                }

                var currentSubCategory = currentCategory.Subcategories.Last();

                var concept = ConceptLookup[row.CyvavikConceptId];

                currentSubCategory.AllowedConcepts.Add(concept);
            }
        }



        /// <summary>
        /// Turns a configuration tree into display categories by matching records against each
        /// subcategory. Every configured category and subcategory is added even when empty, but
        /// groups with no records are dropped. Both MappedAs and the allowed concepts come from the
        /// cached concept objects, so a record matches a concept when its first concept is that
        /// cached object.
        /// </summary>
        public List<DisplayCategory> GeneratePreopDisplayList(List<GenericRecord> input, List<CategoryConfig> configuration)
        {
            var preopList = new List<DisplayCategory>();

            foreach (var currentCategory in configuration)
            {
                var currentDisplayCategory = new DisplayCategory(currentCategory.Name);

                foreach (var currentSubcategory in currentCategory.Subcategories)
                {
                    var currentDisplaySubcategory = new DisplaySubcategory(currentSubcategory.Name);

                    foreach (var concept in currentSubcategory.AllowedConcepts)
                    {


                        // The as-cast yields null for records that are not MappedGenericRecord, so
                        // the null-conditional chain compares null and the record is left out
                        // unless its type is allowed. Records of an allowed type are included in
                        // every concept group of the subcategory. A mapped record with an empty
                        // Concepts list throws ArgumentOutOfRangeException here.
                        var conceptGrouping = new DisplaySubCategoryConceptGrouper(concept)
                        {
                            Records = input.Where(record => currentSubcategory.AllowedTypes.Contains(record.GetType()) ||
                                                            (record as
                                                                MappedGenericRecord)
                                                            ?.Concepts[0]
                                                            .MappedAs ==
                                                            concept).OrderBy(record => record.Value).ToList()
                        };
                        if (conceptGrouping.Records.Count > 0)
                            currentDisplaySubcategory.DisplaySubcategoryGroups.Add(conceptGrouping);
                    }

                    // Type groups carry an empty name and every record whose exact type is in
                    // AllowedTypes, ordered by Value.
                    foreach (var type in currentSubcategory.AllowedTypes)
                    {
                        var typeGrouping = new DisplaySubCategoryGrouper()
                        {
                            Name    = "",
                            Records = input.Where(record => currentSubcategory.AllowedTypes.Contains(record.GetType())).OrderBy(record => record.Value).ToList()
                        };

                        if (typeGrouping.Records.Count > 0)
                            currentDisplaySubcategory.DisplaySubcategoryGroups.Add(typeGrouping);
                    }



                    currentDisplayCategory.Subcategories.Add(currentDisplaySubcategory);
                }

                preopList.Add(currentDisplayCategory);
            }

            return preopList;
        }

        /// <summary>
        /// Builds one column per distinct record Time in ascending order, with a null record
        /// grouped under DateTime.MinValue. IsDateOfSurgery is true when the time falls on
        /// caseDate's calendar day, from its midnight up to the next midnight. DisplayDate marks
        /// the first column of each calendar day: times day D 08:00, D 14:00 and D+1 09:00 give
        /// true, false, true.
        /// </summary>
        public List<LabGridColumnHeader> GenerateLabGridColumnHeaders(List<LabRecord> input, DateTime caseDate)
        {
            var returnValue = new List<LabGridColumnHeader>();

            var distinctTimes = new List<DateTime>();

            distinctTimes = input.GroupBy(record => new { Time = record?.Time ?? DateTime.MinValue })
                .OrderBy(g => g.Key.Time)
                .Select(g => g.Key.Time)
                .ToList();

            // Starting the sentinel at DateTime.MinValue makes the first column show its date,
            // unless that column's own date is DateTime.MinValue.
            DateTime? sentinel = DateTime.MinValue;

            foreach (var time in distinctTimes)
            {
                var isSurgeryDay = time >= caseDate.Date && time < caseDate.Date.AddDays(1);

                returnValue.Add(new LabGridColumnHeader
                {
                    Time           = time,
                    IsDateOfSurgery = isSurgeryDay,
                    DisplayDate     = time.Date != sentinel
                });

                sentinel = time.Date;
            }

            return returnValue;
        }

        /// <summary>
        /// Builds one row per lab subcategory that has matching records, aligned to the columns
        /// from GenerateLabGridColumnHeaders. It reads _labConfigCache, which the constructor
        /// fills. rowCounter keeps alternating colours running across all categories, not
        /// restarting within each one.
        /// </summary>
        public List<LabGridGroup> GenerateLabGridRowHeaders(List<LabRecord> input, DateTime caseDate, List<LabGridColumnHeader> distinctTimes)
        {
            var returnValue = new List<LabGridGroup>();
            var rowCounter  = 0;

            //Divide categories
            foreach (var category in _labConfigCache)
            {
                var gridGroup = new LabGridGroup(category.Name);

                foreach (var subCategory in category.Subcategories)
                {
                    var gridSubGroup = new LabGridSubgroup(subCategory.Name);

                    // Records are matched on their first concept and ordered by Time; a record
                    // with no concepts throws ArgumentOutOfRangeException here.
                    gridSubGroup.OriginalValues = input.Where(record => subCategory.AllowedConcepts.Contains(record.Concepts[0].MappedAs))
                                                       .OrderBy(record => record.Time).ToList();

                    gridSubGroup.Values = new List<LabRecord>();

                    // Keeps a record only when its Time is strictly later than the previous
                    // record's, so only the first record at each time survives: times 08:00,
                    // 08:00, 09:00 keep the first 08:00 and the 09:00.
                    DateTime? sentinel = DateTime.MinValue;
                    foreach (var value in gridSubGroup.OriginalValues)
                    {
                        if (value.Time > sentinel)
                        {
                            gridSubGroup.Values.Add(value);
                        }

                        sentinel = value?.Time ?? DateTime.MinValue;
                    }

                    //We don't display lab categories that have no matching values
                    if (gridSubGroup.Values.Count > 0)
                    {
                        // Pads the row with null cells so position i lines up with column i. With
                        // columns [08:00, 09:00, 10:00] and values [09:00]: at i = 0 the times
                        // differ, so null is inserted, giving [null, 09:00]; at i = 1 they match;
                        // at i = 2 the list is too short, giving [null, 09:00, null].
                        for (var i = 0; i < distinctTimes.Count; i++)
                        {
                            if (gridSubGroup.Values.Count - 1 < i || gridSubGroup.Values[i].Time != distinctTimes[i].Time)
                            {
                                gridSubGroup.Values.Insert(i, null);
                            }
                        }

                        gridSubGroup.UseAlternateRowColor = rowCounter % 2 == 0;
                        rowCounter++;

                        gridGroup.Labs.Add(gridSubGroup);
                    }
                }

                //Note: I changed the behavior of the grid to show empty lab groups. I think this is what any user would expect and it isn't any longer, informationally, possible to do causally.
                if (gridGroup.Labs.Count == 0)
                {
                    // A category with no displayed subgroups still takes a colour and a counter
                    // step, so the rows after it keep alternating.
                    gridGroup.UseAlternateRowColor = rowCounter % 2 == 0;
                    rowCounter++;
                }

                returnValue.Add(gridGroup);
            }

            return returnValue;
        }

        /// <summary>
        /// Registry types are loaded once and sorted by RegistryName with culture-sensitive string
        /// comparison; exceptions propagate to the constructor.
        /// </summary>
        public void CacheCyvavikRegistries()
        {
            RegistryCache = new List<CyvavikRegistry>();

            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();

                var command = connection.CreateCommand();
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = "dbo.CaseViewerV2_LoadRegistryTypes";
                command.CommandTimeout = 60;

                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var newRecord = LoadMappedObject<CyvavikRegistry>(reader);
                    RegistryCache.Add(newRecord);
                }
            }

            RegistryCache.Sort((a, b) => a.RegistryName.CompareTo(b.RegistryName));
        }

        /// <summary>
        /// Fills public properties by reflection from the current reader row. Only the first
        /// ColumnMappingAttribute whose SetName equals setName applies, and the search callers use
        /// the default null. The column is read by name, so a missing column makes the reader throw
        /// IndexOutOfRangeException. DBNull becomes null; other values go through
        /// Convert.ChangeType to the property type, with Nullable&lt;T&gt; unwrapped, so a decimal
        /// 12 read into an int? property becomes 12.
        /// </summary>
        private T LoadMappedObject<T>(SqlDataReader reader, string setName = null) where T : new()
        {
            T returnValue = new T();

            var type = returnValue.GetType();

            var classProperties = returnValue.GetType().GetProperties();

            foreach (PropertyInfo prop in classProperties)
            {
                object[] attrs = prop.GetCustomAttributes(false);
                var      mapped = (ColumnMappingAttribute)attrs.FirstOrDefault(a => a.GetType() ==  typeof(ColumnMappingAttribute) && (a as ColumnMappingAttribute).SetName == setName);
                if (mapped != null)
                {
                    var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    var value      = reader[mapped.Name];
                    if (value == DBNull.Value) value =  null;
                    var safeValue = (value == null) ? null : Convert.ChangeType(value, targetType);
                    prop.SetValue(returnValue, safeValue);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same mapping for a DataTable row, with two extra behaviours. A property may carry
        /// several ColumnMappingAttribute entries: each DBNull column is skipped with continue, and
        /// the first non-null one is converted and set before the break, so a property with every
        /// mapped column null keeps its default. Then every ConceptColumnAttribute for the set
        /// appends one ConceptMetadata entry to the record's Concepts list.
        /// </summary>
        private T LoadMappedObject<T>(DataRow row, string setName = null) where T : new()
        {
            T returnValue = new T();

            var type = returnValue.GetType();

            var classProperties = returnValue.GetType().GetProperties();

            foreach (PropertyInfo prop in classProperties)
            {
                object[] attrs = prop.GetCustomAttributes(false);

                //Look for ColumnMappings first. There can be more than one so we may walk them here.
                foreach (var mapped in attrs.Where(a => a is ColumnMappingAttribute && (a as ColumnMappingAttribute).SetName == setName))
                {
                    var targetType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    var value      = row[((ColumnMappingAttribute)mapped).Name];
                    if (value == DBNull.Value)
                    {
                        value = null;
                        continue;
                    }

                    var safeValue = (value == null) ? null : Convert.ChangeType(value, targetType);
                    prop.SetValue(returnValue, safeValue);
                    break;
                }

                foreach (var mapped in attrs.Where(a => a is ConceptColumnAttribute && (a as ConceptColumnAttribute).SetName == setName))
                {

                    // The concept id is unboxed as decimal, so the column must be SQL decimal or
                    // numeric and non-null, and it is cast to int before the ConceptLookup index.
                    // The variable id and name go through Field<string>, which gives null for
                    // DBNull. The as-cast requires T to be a MappedGenericRecord whenever it
                    // carries concept columns.
                    var conceptId = (decimal)row[((ConceptColumnAttribute)mapped).CyvavikConceptId];
                    var origVarId = row.Field<string>(((ConceptColumnAttribute)mapped).AimsVariableId);
                    var origVarName = row.Field<string>(((ConceptColumnAttribute)mapped).AimsVariableName);
                    var typeLabel = ((ConceptColumnAttribute)mapped).TypeLabel;
                    var concept = ConceptLookup[(int)conceptId];
                    (returnValue as MappedGenericRecord).Concepts.Add(new ConceptMetadata
                    {
                        TypeLabel = typeLabel,
                        MappedAs  = concept,
                        OriginalVariableId = origVarId,
                        OriginalVariableName = origVarName
                    });

                }

            }

            return returnValue;
        }
    }
}
