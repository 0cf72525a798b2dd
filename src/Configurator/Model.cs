using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Configuration;

using BrideBex.ConnectionManagement;

namespace Configurator
{
    public class Model : INotifyPropertyChanged
    {
        private CyvavikConnection m_mainConnection;
        private CyvavikConnection m_configConnection;
      
        /// <summary>
        /// The key is nullable so MappingGroup_Selected can index it directly. Indexing with a null
        /// key throws ArgumentNullException.
        /// </summary>
        public Dictionary<GroupType?, MappingGroupInfo> MappingGroups = new Dictionary<GroupType?, MappingGroupInfo>();

        // Neccesary for databinding
        public DataView _aimsMappedConcepts;
        public DataView _aimsUnmappedConcepts;
        private DataRowView _aimsUnmappedConcepts_Selected;
        private DataRowView _cyvavikConcepts_Selected;
        private String _searchString;
        private bool _useAutoSelect;
        private bool _useDefaultFilter;

        public Model(CyvavikConnection mainConnection, CyvavikConnection configConnection, bool isConfigurator = true)
        {
            // Starts at construction time, so a model with no edits counts as just saved.
            LastSaved = DateTime.Now;
            m_mainConnection = mainConnection;
            m_configConnection = configConnection;

            UseDefaultFilter = true;

            // Define mapping groups.
            {
                // int.Parse throws if the Vendor setting is not a number; a missing key throws on
                // ToString.
                VendorType vendor = (VendorType)(int.Parse(ConfigurationManager.AppSettings["Vendor"].ToString()));
                if (isConfigurator && vendor != VendorType.Centricity) throw new InvalidOperationException("Specified database vendor not supported");
                MappingGroupInfo newGroup = null;

                // Initialize groups with null entries so we can check at end for missing entries in code here.
                foreach(GroupType nextType in Enum.GetValues(typeof(GroupType)))
                {
                    // Pre-filling every enum value with null lets the ContainsValue check at the
                    // end catch any GroupType without a definition below.
                    MappingGroups.Add(nextType, null);
                }

                // Intraop Notes
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Intraop Notes";
                newGroup.SourceTableName = "Configuration_IntraopNotes";
                newGroup.DefaultFilter.Add(11); // PROCEDURE NOTE TYPE_R
                MappingGroups[GroupType.IntraopNotes] = newGroup;

                // Intraop Note Details
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Intraop Note Details";
                newGroup.SourceTableName = "Configuration_IntraopNoteDetails";
                newGroup.DefaultFilter.Add(11); // PROCEDURE NOTE TYPE_R
                MappingGroups[GroupType.IntraopNoteDetails] = newGroup;

                // Laboratory Flags
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Lab Flags";
                newGroup.SourceTableName = "Configuration_LaboratoryFlags";
                newGroup.DefaultFilter.Add(25); // LAB FLAG_R
                MappingGroups[GroupType.LabFlags] = newGroup;

                // Laboratory Variables
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Lab Variables";
                newGroup.SourceTableName = "Configuration_LaboratoryVariables";
                newGroup.DefaultFilter.Add(5); // LAB VARIABLE_R
                MappingGroups[GroupType.LabVariables] = newGroup;

                // Medication Units
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Medication Units";
                newGroup.SourceTableName = "Configuration_MedicationUnits";
                newGroup.DefaultFilter.Add(1); // MEDICATION UNIT_R
                MappingGroups[GroupType.MedicationUnits] = newGroup;

                // Medication Fluids
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Medications and Fluids";
                newGroup.SourceTableName = "Configuration_IntraopMedication";
                newGroup.DefaultFilter.Add(10); //  MEDICATION NAME_R
                newGroup.DefaultFilter.Add(22); //  FLUID UNIT_R
                newGroup.DefaultFilter.Add(23); //  FLUID TYPE_R
                newGroup.DefaultFilter.Add(24); //  FLUID COLLOID TYPE_R
                MappingGroups[GroupType.MedicationsFluids] = newGroup;

                // Outcomes
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Outcomes";
                newGroup.SourceTableName = "Configuration_Outcomes";
                newGroup.DefaultFilter.Add(9); // OUTCOME ELEMENT_R
                MappingGroups[GroupType.Outcomes] = newGroup;

                // Physiologic Variables
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Physiologic";
                newGroup.SourceTableName = "Configuration_PhysiologicVariableTranslation";
                newGroup.DefaultFilter.Add(3); // PHYSIOLOGIC RECORD_R
                MappingGroups[GroupType.Physiologic] = newGroup;

                // Preop
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Preop";
                newGroup.SourceTableName = "Configuration_PreoperativeConcepts";
                newGroup.DefaultFilter.Add(7); // PREOPERATIVE ELEMENT_R
                MappingGroups[GroupType.Preop] = newGroup;

                // Procedure Notes
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Procedure Notes";
                newGroup.SourceTableName = "Configuration_ProcedureNotes";
                newGroup.DefaultFilter.Add(11); // PROCEDURE NOTE TYPE_R
                MappingGroups[GroupType.ProcedureNotes] = newGroup;

                //Procedure Services
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Procedure Services";
                newGroup.SourceTableName = "Configuration_ProcedureServices";
                newGroup.DefaultFilter.Add(17); // PROCEDURE SERVICE_R
                MappingGroups[GroupType.ProcedureServices] = newGroup;

                // Races
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Races";
                newGroup.SourceTableName = "Configuration_Races";
                newGroup.DefaultFilter.Add(4); // RACE_R
                MappingGroups[GroupType.Races] = newGroup;

                // Room Types
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Room Types";
                newGroup.SourceTableName = "Configuration_ProcedureRoomTypes";
                newGroup.DefaultFilter.Add(8); // PROCEDURE ROOM TYPE_R
                MappingGroups[GroupType.RoomTypes] = newGroup;

                // Routes
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Routes";
                newGroup.SourceTableName = "Configuration_Routes";
                newGroup.DefaultFilter.Add(2); // MEDICATION ROUTE_R
                MappingGroups[GroupType.Routes] = newGroup;

                // Staff
                newGroup = new MappingGroupInfo();
                newGroup.Name = "Staff";
                newGroup.SourceTableName = "Configuration_Staff";
                newGroup.DefaultFilter.Add(6); // STAFF ROLE_R
                MappingGroups[GroupType.Staff] = newGroup;

                // Sites (IV Site)  ** SPECIAL **
                newGroup = new MappingGroupInfo();
                newGroup.Name = "IV Location";
                newGroup.SourceTableName = "Configuration_Sites";
                newGroup.DefaultFilter.Add(13); // INFUSION SITE_R
                MappingGroups[GroupType.SitesLocation] = newGroup;

                newGroup = new MappingGroupInfo();
                newGroup.Name = "IV Size";
                newGroup.SourceTableName = "Configuration_Sites";
                newGroup.DefaultFilter.Add(14); // INFUSION SITE (SIZE) R
                MappingGroups[GroupType.SitesSize] = newGroup;

                newGroup = new MappingGroupInfo();
                newGroup.Name = "IV Type";
                newGroup.SourceTableName = "Configuration_Sites";
                newGroup.DefaultFilter.Add(15); // INFUSION SITE (TYPE)_R
                MappingGroups[GroupType.SitesType] = newGroup;

                newGroup = new MappingGroupInfo();
                newGroup.Name = "IV Side";
                newGroup.SourceTableName = "Configuration_Sites";
                newGroup.DefaultFilter.Add(16); // INFUSION SITE (SIDE)_R
                MappingGroups[GroupType.SitesSide] = newGroup;

                // Adding a GroupType requires a definition above, and GetGroupType must also map
                // its table if column info lists that table.
                if (MappingGroups.ContainsValue(null)) throw new InvalidOperationException("Missing Mapping group definition");
            }

            // Load concept types
            {
                CyvavikConceptTypes = new List<string>();
                CyvavikConceptTypes.Add("(All Concepts)");

                using (SqlConnection conn = new SqlConnection(m_mainConnection.BuildConnectionString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "getConceptTypes";
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            CyvavikConceptTypes.Add(reader.GetString(0));
                        }
                    }
                }

                // Sort types
                CyvavikConceptTypes.Sort();

                // Initialize CYVAVIK Concepts list
                CyvavikConceptTypes_Selected = "(All Concepts)";
                // CyvavikConceptTypes_Selected is set first so that "(All Concepts)" is already
                // the selection when concepts are loaded.
                RefreshCyvavikConcepts();
            }

            // Load column visibility from table.
            {
                // Outside configurator mode the column visibility and AIMS ID type tables are
                // never read, so TableColumns stays empty and AimsIdIsNumeric keeps its default.
                if (!isConfigurator) return;

                String columnInfoProc = null;
                String aimsTypeProc = null;
                VendorType vendor = (VendorType)(int.Parse(ConfigurationManager.AppSettings["Vendor"].ToString()));

                switch (vendor)
                {
                    case VendorType.Centricity:
                        columnInfoProc = "getColumnInfo_Centricity";
                        aimsTypeProc = "getAimsType_Centricity";
                        break;
                    default:
                        throw new InvalidOperationException("Vendor not yet supported for column info retrieval");
                }

                using (SqlConnection conn = new SqlConnection(configConnection.BuildConnectionString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = columnInfoProc;
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlDataReader reader = cmd.ExecuteReader();
                        
                        Boolean anyData = false;
                        while (reader.Read())
                        {
                            MappingGroupInfo target = null;
                            // GetGroupType maps Configuration_Sites to SitesLocation, so that
                            // lookup always succeeds for Sites. The else branch below then copies
                            // the same ColumnInfo to all four IV groups.
                            GroupType targetType = GetGroupType((String)(reader["Config_Table"]));
                            target = MappingGroups[targetType];

                            if (target == null) throw new InvalidOperationException("Could not find matching group for table listed in columns info");

                            ColumnInfo colInfo = new ColumnInfo((String)(reader["Display_Name"]), (ColumnVisibility)(reader["Display_CD"])); 

                            if (target.SourceTableName != "Configuration_Sites")
                            {
                                target.TableColumns.Add((String)(reader["Sql_Name"]), colInfo);
                            }
                            else
                            {
                                MappingGroups[GroupType.SitesLocation].TableColumns.Add((String)(reader["Sql_Name"]), colInfo);
                                MappingGroups[GroupType.SitesSide].TableColumns.Add((String)(reader["Sql_Name"]), colInfo);
                                MappingGroups[GroupType.SitesSize].TableColumns.Add((String)(reader["Sql_Name"]), colInfo);
                                MappingGroups[GroupType.SitesType].TableColumns.Add((String)(reader["Sql_Name"]), colInfo);
                            }

                            anyData = true;
                        }

                        // An empty result is treated as a broken configuration rather than as "no
                        // columns".
                        if (!anyData) throw new InvalidOperationException("There is no data in the client column visibility table. This data is required for the program to function properly");
                    }
                }

                // Load Aims Id numeric values from table.
                using (SqlConnection conn = new SqlConnection(configConnection.BuildConnectionString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = aimsTypeProc;
                        cmd.CommandType = CommandType.StoredProcedure;

                        SqlDataReader reader = cmd.ExecuteReader();

                        Boolean anyData = false;
                        while (reader.Read())
                        {
                            // Configuration_Sites has one numeric flag that applies to all four IV
                            // groups.
                            if ((String)(reader["Mapping_Group"]) != "Configuration_Sites")
                            {
                                GroupType targetType = GetGroupType((String)(reader["Mapping_Group"]));
                                MappingGroups[targetType].AimsIdIsNumeric = (Boolean)(reader["isNumeric"]);
                            }
                            else
                            {
                                Boolean numericVal = (Boolean)(reader["isNumeric"]);

                                MappingGroups[GroupType.SitesLocation].AimsIdIsNumeric = numericVal;
                                MappingGroups[GroupType.SitesSide].AimsIdIsNumeric = numericVal;
                                MappingGroups[GroupType.SitesSize].AimsIdIsNumeric = numericVal;
                                MappingGroups[GroupType.SitesType].AimsIdIsNumeric = numericVal;
                            }

                            anyData = true;
                        }

                        if (!anyData) throw new InvalidOperationException("There is no data in the client aims id type table. This data is required for the program to function properly");
                    }
                }
            }
        }

        ////////////////////////////////////////////
        // Interface Members
        ////////////////////////////////////////////
        public DateTime LastSaved { get; set; }
        public GroupType? MappingGroup_Selected { get; set; }

        public DataView AimsMappedConcepts
        {
            get
            {
                return _aimsMappedConcepts;
            }
            set
            {
                _aimsMappedConcepts = value;
                OnPropertyChanged("AimsMappedConcepts");
            }
        }
        public DataRowView AimsMappedConcepts_Selected { get; set; }

        public DataView AimsUnmappedConcepts
        {
            get
            {
                return _aimsUnmappedConcepts;
            }
            set
            {
                _aimsUnmappedConcepts = value;
                OnPropertyChanged("AimsUnmappedConcepts");
            }
        }
        public DataRowView AimsUnmappedConcepts_Selected
        {
            get
            {
                return _aimsUnmappedConcepts_Selected;
            }
            set
            {
                _aimsUnmappedConcepts_Selected = value;
                OnPropertyChanged("AimsUnmappedConcepts_Selected");
            }
        }

        public List<String> CyvavikConceptTypes { get; set; }
        public String CyvavikConceptTypes_Selected { get; set; }
        public DataTable CyvavikConcepts { get; set; }
        public DataView CyvavikConcepts_View { get; set; }
        public DataRowView CyvavikConcepts_Selected
        {
            get
            {
                return _cyvavikConcepts_Selected;
            }
            set
            {
                _cyvavikConcepts_Selected = value;
                OnPropertyChanged("CyvavikConcepts_Selected");
            }
        }

        public String SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                _searchString = value;
                OnPropertyChanged("SearchString");
            }
        }

        public Boolean UseAutoSelect
        {
            get
            {
                return _useAutoSelect;
            }
            set
            {
                _useAutoSelect = value;
                OnPropertyChanged("UseAutoSelect");
            }
        }

        public Boolean UseAutoSearch { get; set; }

        public Boolean UseDefaultFilter
        {
            get
            {
                return _useDefaultFilter;
            }
            set
            {
                _useDefaultFilter = value;
                OnPropertyChanged("UseDefaultFilter");
            }
        }

        public Boolean UseDefaultFilter_Negated
        {
            get
            {
                return !_useDefaultFilter;
            }
            set
            {
                // Shares the backing field with UseDefaultFilter. This setter raises only its own
                // name, and the other setter raises only UseDefaultFilter.
                _useDefaultFilter = !value;
                OnPropertyChanged("UseDefaultFilter_Negated");
            }
        }

        /// <summary>
        /// Refreshes CYVAVIK concepts. Needs to be invoked whenever CYVAVIK concepts are updated during execution.
        /// </summary>
        public void RefreshCyvavikConcepts()
        {
            // Load CYVAVIK Concepts
            CyvavikConcepts = new DataTable();

            using (SqlConnection conn = new SqlConnection(m_mainConnection.BuildConnectionString()))
            {
                conn.Open();

                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT a.CYVAVIK_Concept_ID as [CYVAVIK ID], a.concept_desc as [CYVAVIK Desc], b.CYVAVIK_Concept_Type_ID AS [CYVAVIK Type ID], b.CYVAVIK_Concept_Type_Description AS [CYVAVIK Type Desc], a.active as [Active]" +
                        " FROM CYVAVIK_Concepts a JOIN CYVAVIK_Concept_Types b " +
                        "ON b.CYVAVIK_Concept_Type_ID = a.CYVAVIK_Concept_Type_ID";

                    cmd.CommandType = CommandType.Text;

                    SqlDataReader reader = cmd.ExecuteReader();

                    CyvavikConcepts.Load(reader);
                }
            }


            // Set primary key on CYVAVIK Concepts
            DataColumn[] cyvavikColKeys = new DataColumn[1];
            // The key on "CYVAVIK ID" is what Rows.Find in GetCyvavikDesc searches.
            cyvavikColKeys[0] = CyvavikConcepts.Columns["CYVAVIK ID"];
            CyvavikConcepts.PrimaryKey = cyvavikColKeys;

            // Add relevance column.
            CyvavikConcepts.Columns.Add("Relevance", typeof(int));

            // Map relevance descriptions
            foreach (DataRow cyvavikRow in CyvavikConcepts.Rows)
            {
                // 1 is the baseline that RejectChanges in UpdateConceptFilter restores. Each
                // search subtracts 1 from every row, so a row with no match ends at 0 and is
                // hidden by the view's "Relevance > 0" filter.
                cyvavikRow["Relevance"] = 1;
            }

            // Accepting here makes Relevance = 1 the original value. Later RejectChanges calls
            // undo scoring and filtering by returning to it.
            CyvavikConcepts.AcceptChanges();

            // Generate CYVAVIK Concept view
            CyvavikConcepts_View = CyvavikConcepts.AsDataView();
            // Hides concepts whose score falls to 0 or below; see the search methods for how
            // scores are built.
            CyvavikConcepts_View.RowFilter = "Relevance > 0";
            // The column name contains a space, so it must be bracketed in Sort.
            CyvavikConcepts_View.Sort = "[CYVAVIK Desc]";
        }

        /// <summary>
        /// Changes mapping group to the selection. Will generate new tables if none exist.
        /// </summary>
        public void ChangeMappingGroup()
        {
            // Check for selection
            GroupType? value = MappingGroup_Selected;

            if (!value.HasValue) return;

            // Never null here: the constructor throws if any group lacks a definition.
            MappingGroupInfo info = MappingGroups[value];

            // Check if table is non-null.
            if (info.Table == null) GenerateNewTable(value);

            // Populate column views.
            AimsUnmappedConcepts = new DataView(info.Table);
            AimsMappedConcepts = new DataView(info.Table);

            AimsUnmappedConcepts.RowFilter = "isMapped = false";
            // Deleted rows stay listed, for example ones moved to another group, until commit.
            // MapConcepts refuses to change them.
            AimsUnmappedConcepts.RowStateFilter = DataViewRowState.Unchanged | DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedCurrent;

            AimsMappedConcepts.RowFilter = "isMapped = true";
            AimsMappedConcepts.RowStateFilter = DataViewRowState.Unchanged | DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedCurrent;

            // Most used AIMS concepts come first in the unmapped list.
            AimsUnmappedConcepts.Sort = "AIMS_Usage desc";

            UpdateConceptFilter();
        }

        /// <summary>
        /// Discards all changes on the current table.
        /// </summary>
        public void RefreshMappingGroup()
        {
            if (!MappingGroup_Selected.HasValue) throw new InvalidOperationException("You need to select a mapping group in order to refresh.");

            // Dropping the table throws away uncommitted edits; ChangeMappingGroup reloads it from
            // the database.
            MappingGroups[MappingGroup_Selected].Table = null;

            ChangeMappingGroup();
        }

        /// <summary>
        /// Creates a new datatable for a given target based on the current configuration. 
        /// </summary>
        /// <param name="target">Target to select for.</param>
        private void GenerateNewTable(GroupType? target)
        {
            if (!target.HasValue) return;

            MappingGroupInfo targetGroup = MappingGroups[target];
            targetGroup.Table = new DataTable();

            // Fill reuses an existing column of the same name. Adding it first makes AIMS IDs load
            // as Decimal, so they compare and sort numerically; otherwise the column takes the
            // source type.
            if (targetGroup.AimsIdIsNumeric) targetGroup.Table.Columns.Add("AIMS_Concept_ID", typeof(Decimal));

            VendorType vendor = (VendorType)(int.Parse(ConfigurationManager.AppSettings["Vendor"]));

            // Select all in configuration table
            String sqlQuery = "SELECT * FROM " + targetGroup.SourceTableName;


            // Select for special cases
            switch (target)
            {
                case GroupType.SitesLocation:
                    // Configuration_Sites holds all four IV groups. The type IDs 13 to 16 here
                    // must stay in step with each group's DefaultFilter and with
                    // InsertIntoCurrentMapping.
                    sqlQuery += " WHERE CYVAVIK_Concept_Type_ID = 13";
                    break;
                case GroupType.SitesSize:
                    sqlQuery += " WHERE CYVAVIK_Concept_Type_ID = 14";
                    break;
                case GroupType.SitesType:
                    sqlQuery += " WHERE CYVAVIK_Concept_Type_ID = 15";
                    break;
                case GroupType.SitesSide:
                    sqlQuery += " WHERE CYVAVIK_Concept_Type_ID = 16";
                    break;
            }

            using (SqlConnection conn = new SqlConnection(m_configConnection.BuildConnectionString()))
            {
                conn.Open();

                using (SqlDataAdapter adapter = new SqlDataAdapter(sqlQuery, conn))
                {
                    // Fill table
                    adapter.Fill(targetGroup.Table);
                }
            }

            // Set primary key for table
            DataColumn[] colKeys = null;
            // These keys decide which rows count as duplicates. Rows.Add throws
            // ConstraintException on a repeated key, and key columns reject null.
            switch (target)
            {
                case GroupType.LabFlags:
                case GroupType.MedicationUnits:
                    colKeys = new DataColumn[1];
                    colKeys[0] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    break;
                case GroupType.MedicationsFluids:
                    colKeys = new DataColumn[3];
                    colKeys[0] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    colKeys[1] = targetGroup.Table.Columns["Active_From"];
                    colKeys[2] = targetGroup.Table.Columns["Active_To"];
                    break;
                case GroupType.Outcomes:
                    colKeys = new DataColumn[3];
                    colKeys[0] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    colKeys[1] = targetGroup.Table.Columns["Source_Table"];
                    colKeys[2] = targetGroup.Table.Columns["AIMS_Detail_Concept_ID"];
                    break;
                case GroupType.SitesSide:
                case GroupType.SitesSize:
                case GroupType.SitesLocation:
                case GroupType.SitesType:
                    colKeys = new DataColumn[2];
                    colKeys[0] = targetGroup.Table.Columns["CYVAVIK_Concept_Type_ID"];
                    colKeys[1] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    break;
                case GroupType.Staff:
                    colKeys = new DataColumn[2];
                    colKeys[0] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    colKeys[1] = targetGroup.Table.Columns["AIMS_Seniority_Level"];
                    break;
                case GroupType.LabVariables:
                    colKeys = new DataColumn[3];
                    colKeys[0] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    colKeys[1] = targetGroup.Table.Columns["Source_Table"];
                    colKeys[2] = targetGroup.Table.Columns["Source_Form"];
                    break;
                default:
                    colKeys = new DataColumn[1];
                    colKeys[0] = targetGroup.Table.Columns["AIMS_Concept_ID"];
                    break;
            }

            targetGroup.Table.PrimaryKey = colKeys;

            // Add isMapped column
            targetGroup.Table.Columns.Add("isMapped", typeof(Boolean));

            // Add rowStatus column
            targetGroup.Table.Columns.Add("rowStatus", typeof(DataRowState));

            // Add CYVAVIK description column
            targetGroup.Table.Columns.Add("CYVAVIK Desc", typeof(String));

            // Iterate through rows to populate most of table data.
            foreach (DataRow nextRow in targetGroup.Table.Rows)
            {
                // rowStatus is a display copy of the row's state kept in an ordinary column. It
                // rolls back with RejectChanges like any other field.
                nextRow.SetField("rowStatus", DataRowState.Unchanged);

                // A CYVAVIK_Concept_ID of 0 marks a row as unmapped. The column must come back as
                // a non-null decimal, or Field<Decimal> throws.
                if (nextRow.Field<Decimal>("CYVAVIK_Concept_ID") == 0) 
                    nextRow.SetField("isMapped", false); 
                else 
                    nextRow.SetField("isMapped", true);

                // This runs for unmapped rows too, so a concept with ID 0 must exist in
                // CyvavikConcepts or GetCyvavikDesc throws and the table is left half built.
                nextRow["CYVAVIK Desc"] = GetCyvavikDesc(nextRow.Field<Decimal>("CYVAVIK_Concept_ID"));
            }

            // Accepting here means the helper values just written are not changes, so TableIsDirty
            // is false for a freshly loaded group.
            targetGroup.Table.AcceptChanges();
        }

        /// <summary>
        /// Maps concept to the currently selected CYVAVIK Concept
        /// </summary>
        public void MapConcepts(System.Collections.IList selectedRows, int selectedIndex)
        {
            // ToInt32 drops any fractional part and throws OverflowException for IDs outside the
            // int range.
            Decimal id = Decimal.ToInt32(CyvavikConcepts_Selected.Row.Field<Decimal>("CYVAVIK ID"));
            String desc = CyvavikConcepts_Selected.Row.Field<String>("CYVAVIK Desc");

            // Make changes
            foreach (DataRowView row in selectedRows)
            {
                // Rows earlier in the list have already been changed when this throws, and they
                // are not rolled back.
                if (row.Row.RowState == DataRowState.Deleted) throw new InvalidOperationException("You cannot modify a deleted row. Canceling operation.");

                row.Row["rowStatus"] = DataRowState.Modified;
                row.Row["CYVAVIK_Concept_ID"] = id;
                row.Row["CYVAVIK Desc"] = desc;

                // Prevent labs from being excluded when mapped.
                if (MappingGroup_Selected == GroupType.LabVariables)
                {
                    // Only LabVariables clears the exclude flag; other groups keep their current
                    // value.
                    row.Row["Exclude_From_Extract"] = false;
                }
            }


            // Autoselect turned on, execute special mapping.
            if (UseAutoSelect && AimsUnmappedConcepts_Selected != null)
            {
                // Determine start spot in list.
                int startIndex = selectedIndex;

                // Mapped rows stay in the unmapped view until commit, so the walk skips them by
                // concept ID rather than by isMapped. It starts from the current selection, which
                // may be one of the rows just mapped.
                while (AimsUnmappedConcepts_Selected.Row.Field<Decimal>("CYVAVIK_Concept_ID") != 0)
                {
                    // Wraps around the view: with 5 rows, index 4 moves to 0.
                    selectedIndex = (selectedIndex + 1) % AimsUnmappedConcepts.Count;

                    // End search if we go around the entire list.
                    if (selectedIndex == startIndex)
                    {
                        // Every row in the view already has a concept; the selection is cleared
                        // and no auto-search runs.
                        AimsUnmappedConcepts_Selected = null;
                        return;
                    }

                    AimsUnmappedConcepts_Selected = AimsUnmappedConcepts[selectedIndex];
                }

                // Update search if allowed.
                if (UseAutoSearch)
                {
                    // CYVAVIK concepts will be updated on search, set selection back to null here.
                    CyvavikConcepts_Selected = null;

                    // Purging first gives the search only letters, digits and single spaces.
                    SearchString = PurgeSpecialCharacters(AimsUnmappedConcepts_Selected.Row.Field<String>("AIMS_Concept_Desc"));
                    UpdateConceptFilter();
                }
            }
        }

        /// <summary>
        /// Saves all have-changed tables to databse.
        /// </summary>
        public void CommitChanges()
        {
            // Iterate through all tables.
            foreach (MappingGroupInfo groupInfo in MappingGroups.Values)
            {
                // Check for nonexistent table
                if (groupInfo.Table == null) continue;

                // Update opens and closes the connection itself. Each group is written on its own
                // connection with no shared transaction, so an exception part way leaves earlier
                // groups saved and LastSaved unchanged.
                using (SqlConnection conn = new SqlConnection(m_configConnection.BuildConnectionString()))
                {
                    // Create data adapter
                    using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT TOP 0 * FROM " + groupInfo.SourceTableName, conn))
                    {
                        // The TOP 0 query returns no rows; it only gives SqlCommandBuilder the
                        // schema it builds INSERT, UPDATE and DELETE from. UPDATE and DELETE can
                        // only be built if the source table has a primary or unique key. The
                        // helper columns isMapped, rowStatus and CYVAVIK Desc are not in that
                        // schema, so they are never written.
                        adapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                        // Create command builder
                        using (SqlCommandBuilder builder = new SqlCommandBuilder(adapter))
                        {
                            // Retrieve command sets.
                            adapter.InsertCommand = builder.GetInsertCommand().Clone();
                            // The clones give the adapter its own command objects that outlive the
                            // builder's using block.
                            adapter.UpdateCommand = builder.GetUpdateCommand().Clone();
                            adapter.DeleteCommand = builder.GetDeleteCommand().Clone();
                        }

                        // Rows keep their RowState after Update, so the loop below can still tell
                        // Deleted rows apart and read rowStatus on the rest. The final
                        // AcceptChanges then clears everything at once.
                        adapter.AcceptChangesDuringUpdate = false;

                        // Commit changes.
                        adapter.Update(groupInfo.Table);
                    }
                }

                // Update rows that were just written.
                foreach (DataRow nextRow in groupInfo.Table.Rows)
                {
                    // RowState is checked first because reading a field of a deleted row throws.
                    if (nextRow.RowState != DataRowState.Deleted &&
                        (nextRow.Field<DataRowState>("rowStatus") == DataRowState.Added ||
                         nextRow.Field<DataRowState>("rowStatus") == DataRowState.Modified))
                    {
                        // Written rows with a concept move to the mapped view now. Until a commit,
                        // isMapped keeps its load-time value even after a row is given a concept.
                        nextRow["rowStatus"] = DataRowState.Unchanged;
                        nextRow["isMapped"] = nextRow.Field<Decimal>("CYVAVIK_Concept_ID") != 0;
                    }
                }

                // Tell datatable everything was saved (needed for deleted rows)
                groupInfo.Table.AcceptChanges();
            }

            LastSaved = DateTime.Now;
        }

        /// <summary>
        /// Clears all mapped rows. 
        /// </summary>
        /// <param name="mappingsToClear">Value of mappings to clear. Valid values are All, New and Updated (case sensitive).</param>
        public void ClearMappings(String mappingsToClear)
        {
            if (!MappingGroup_Selected.HasValue) throw new InvalidOperationException("Please select a mapping group.");

            if (mappingsToClear == "All")
            {
                // Undoes every change since the last load or commit, including moves and inserts.
                // Inserted rows are removed.
                MappingGroups[MappingGroup_Selected].Table.RejectChanges();
            }
            else if (mappingsToClear == "New")
            {
                // "New" acts on rows visible in the unmapped view; rows mapped but not yet
                // committed are still shown there.
                foreach (DataRowView nextRow in AimsUnmappedConcepts) nextRow.Row.RejectChanges();
            }
            else if (mappingsToClear == "Updated")
            {
                foreach (DataRowView nextRow in AimsMappedConcepts) nextRow.Row.RejectChanges();
            }
            else throw new ArgumentException("Given parameter not accepted (Acceptted Values: All, New, Updated)");
        }

        /// <summary>
        /// Clears all selected mappings
        /// </summary>
        /// <param name="selectedRows">Selected rows.</param>
        public void ClearMappings(System.Collections.IList selectedRows)
        {
            foreach (DataRowView nextRow in selectedRows)
            {
                // RejectChanges also restores rowStatus and CYVAVIK Desc, because they are
                // ordinary columns.
                nextRow.Row.RejectChanges();
            }
        }

        /// <summary>
        /// Searches CYVAVIK concepts by diff estimate. Method determined by setting UseDefaultFilter.
        /// </summary>
        /// <param name="threshold">Threshold for diff (% similarity)</param>
        /// <returns>Returns number of matches. Returns -1 if the search string is null.</returns>
        public int SearchConceptsByEditDistance(int threshold = 50)
        {
            // Check for empty or null search.
            if (String.IsNullOrEmpty(SearchString)) return -1;

            // Sort by relevance
            CyvavikConcepts_View.Sort = "Relevance Desc";

            // Shorten search string to individual words.
            List<String> conceptWords = new List<string>();
            char[] delimiters = new char[3];
            delimiters[0] = ' ';
            delimiters[1] = '\t';
            delimiters[2] = '-';


            // Search words are not purged of punctuation here. When MapConcepts sets SearchString
            // by auto-search, the text has already been through PurgeSpecialCharacters.
            foreach (String nextWord in SearchString.Trim().ToLower().Split(delimiters))
            {
                if (!String.IsNullOrEmpty(nextWord)) conceptWords.Add(nextWord);
            }

            // Count relevant concepts.
            int relevantFound = 0;

            // Update relevance descriptions and apply edit dist calc
            foreach (DataRow cyvavikRow in CyvavikConcepts.Rows)
            {
                // Lower concept name and remove all non alphanumeric characters

                if (cyvavikRow.Field<int>("Relevance") > 0)
                {
                    String conceptName = cyvavikRow.Field<String>("CYVAVIK Desc").ToLower().Trim();

                    conceptName = PurgeSpecialCharacters(conceptName);

                    //  For each nextWord in concept search string.
                    foreach (String nextWord in conceptWords)
                    {
                        //      For each word in the concept name (now lowercase without leading/ending space)
                        int maxSimilarity = 0;
                        foreach (String nextConceptWord in conceptName.Split(delimiters))
                        {
                            //          Get edit distance between the concept word and search word (scale 0-100 to determine % accuracy)
                            // If result is higher than stored result, use that instead.
                            int tempSim = (int)(EditDistance.GetSimilarity(nextConceptWord, nextWord) * 100);
                            // The similarity is truncated to an int before comparing, e.g. 0.756
                            // becomes 75. A word only counts if its best score is strictly above
                            // the threshold, so exactly 50 adds nothing with the default.
                            if (tempSim > maxSimilarity) maxSimilarity = tempSim;
                        }

                        // If higher than threshold, add score.  We will sort based on the total relevance, highest search string matching will be primary
                        // Sort order, then the concept that matches more words in the query will be higher than the first.
                        if (maxSimilarity > threshold) cyvavikRow["Relevance"] = (cyvavikRow["Relevance"] as int?) + maxSimilarity;
                    }
                }

                // Decrement relevance.
                cyvavikRow["Relevance"] = (cyvavikRow["Relevance"] as int?) - 1;

                // Add relevant found if above 0.
                if ((cyvavikRow["Relevance"] as int?) > 0) relevantFound++;
            }

            // Worked score: a concept whose best word similarities to two search words are 80 and
            // 40, with threshold 50, ends at 1 + 80 - 1 = 80. If both were 80 it would end at 160.
            // Rows removed by the type filter start at 0 and end at -1, so they stay hidden.
            return relevantFound;
        }

        /// <summary>
        /// Strictly searches concept by substrings (case and special character insensitive). Will not search any factors other than the exact substring. Will iterate each word (space and dash separated) separately.
        /// </summary>
        /// <param name="threshold">Not used by this search.</param>
        /// <returns>Returns number of matches. Returns -1 if the search string is null or empty.</returns>
        public int SearchConceptsBySubstring(int threshold = 50)
        {
            // Check for empty or null search.
            if (String.IsNullOrEmpty(SearchString)) return -1;

            // Sort by relevance
            CyvavikConcepts_View.Sort = "Relevance Desc";

            // Shorten search string to individual words.
            List<String> conceptWords = new List<string>();
            char[] delimiters = new char[3];
            delimiters[0] = ' ';
            delimiters[1] = '\t';
            delimiters[2] =  '-';


            foreach (String nextWord in SearchString.Trim().ToLower().Split(delimiters))
            {
                if (!String.IsNullOrEmpty(nextWord)) conceptWords.Add(nextWord);
            }

            // Update relevance descriptions and apply edit dist calc
            int relevantFound = 0;
            foreach (DataRow cyvavikRow in CyvavikConcepts.Rows)
            {
                // Lower concept name and remove all non alphanumeric characters

                if (cyvavikRow.Field<int>("Relevance") > 0)
                {
                    String conceptName = cyvavikRow.Field<String>("CYVAVIK Desc").ToLower().Trim();
                    
                    conceptName = PurgeSpecialCharacters(conceptName);

                    // Strictly compare substring
                    foreach (String nextWord in conceptWords)
                    {
                        // Adds 100 for each search word found anywhere in the purged name,
                        // including inside longer words. Two contained words give 1 + 200 - 1 =
                        // 200.
                        if (conceptName.Contains(nextWord)) cyvavikRow["Relevance"] = (cyvavikRow["Relevance"] as int?) + 100;
                    }
                }

                // Decrement relevance.
                cyvavikRow["Relevance"] = (cyvavikRow["Relevance"] as int?) - 1;

                // Add relevant found if above 0.
                if ((cyvavikRow["Relevance"] as int?) > 0) relevantFound++;
            }
            
            return relevantFound;
        }

        /// <summary>
        /// Gets all Cyvavik concepts with a matching ID.
        /// </summary>
        /// <param name="cyvavikConceptId">Id to search for</param>
        public void SearchByConceptId(Decimal cyvavikConceptId)
        {
            foreach (DataRow cyvavikRow in CyvavikConcepts.Rows)
            {
                if (cyvavikRow.Field<int>("Relevance") > 0)
                {
                    if (cyvavikRow.Field<Decimal>("CYVAVIK ID") == cyvavikConceptId)
                    {
                        // 101 minus the decrement below leaves 100 for the match. Every other row
                        // that was visible drops from 1 to 0 and is hidden.
                        cyvavikRow.SetField("Relevance", 101);
                    }
                }

                cyvavikRow["Relevance"] = (cyvavikRow["Relevance"] as int?) - 1;
            }
        }

        /// <summary>
        /// Gets all Cyvavik concepts within a certain range.
        /// </summary>
        /// <param name="cyvavikConceptIdStart">Lowend of range (inclusive)</param>
        /// <param name="cyvavikConceptIdEnd">Upper end of range (inclusive)</param>
        public void SearchByConceptId(Decimal cyvavikConceptIdStart, Decimal cyvavikConceptIdEnd)
        {
            foreach (DataRow cyvavikRow in CyvavikConcepts.Rows)
            {
                if (cyvavikRow.Field<int>("Relevance") > 0)
                {
                    if (cyvavikRow.Field<Decimal>("CYVAVIK ID") >= cyvavikConceptIdStart && 
                        cyvavikRow.Field<Decimal>("CYVAVIK ID") <= cyvavikConceptIdEnd)
                    {
                        // Same scoring as the single-ID search: each ID in the inclusive range
                        // ends at 100, everything else at 0 or below.
                        cyvavikRow.SetField("Relevance", 101);
                    }
                }

                cyvavikRow["Relevance"] = (cyvavikRow["Relevance"] as int?) - 1;
            }
        }

        /// <summary>
        /// Purges all special characters from the given string parameter and returns a new value (null if given is null)
        /// </summary>
        /// <param name="rawString">The string to be purged. </param>
        /// <returns>The string with only letters, digits and single separating spaces.</returns>
        public String PurgeSpecialCharacters(String rawString)
        {
            // Example: "N2O (nitrous)-oxide!" becomes "N2O nitrous oxide ". Leading separators are
            // dropped, runs collapse to one space, and a trailing space can remain.
            if (rawString == null) return null;

            StringBuilder tempResult = new StringBuilder();

            // Iterate processing each character for validity.
            for (int i = 0; i < rawString.Length; i++)
            {
                // Check if current character is letter/number
                if (Char.IsLetterOrDigit(rawString[i]))
                    tempResult.Append(rawString[i]);
                // Else check if it's a space ignoring duplicates
                else if (tempResult.Length > 0 && !Char.IsWhiteSpace(tempResult[tempResult.Length - 1]))
                    tempResult.Append(' ');
            }

            // Whitespace in the input counts as a separator like any other non-alphanumeric
            // character.
            return tempResult.ToString();
        }

        /// <summary>
        /// Updates cyvavik concept filter. Creates new filter based on UseDefaultFilter. Will attempt a second time if no matching concepts are found. 
        /// </summary>
        public void UpdateConceptFilter()
        {
            // Store status so we can attempt to search a second time if a mismatch occurs.
            int relevantFound = 0, pass = 0;

            // Return if the selected mapping group is null.
            if (!MappingGroup_Selected.HasValue) return;

            // At most two passes. Each pass first calls CyvavikConcepts.RejectChanges, which puts
            // every Relevance back to the 1 accepted at load. Pass 1 scores by edit distance. Pass
            // 2 runs only if pass 1 found nothing, and scores by substring. An empty search
            // returns -1, which also ends the loop, so every concept that passes the type filter
            // stays visible.
            while (relevantFound == 0 && pass < 2)
            {
                // Increment pass, if a match is found on the first search we return.
                pass++;

                // Clear relevancy
                CyvavikConcepts.RejectChanges();

                // Select filter type
                if (UseDefaultFilter)
                {
                    // Remove ttems outside of control view
                    foreach (DataRow nextRow in CyvavikConcepts.Rows)
                    {
                        // DefaultFilter holds concept type IDs. Rows of any other type get
                        // Relevance 0 and cannot come back within this pass, because each search
                        // only scores rows that are still above 0.
                        List<int> filterSet = MappingGroups[MappingGroup_Selected].DefaultFilter;

                        // If not in the default filter, remove from list.
                        if (!filterSet.Contains(Decimal.ToInt32(nextRow.Field<Decimal>("CYVAVIK Type ID")))) 
                        {
                            nextRow["Relevance"] = 0;
                        }
                    }
                }
                else
                {
                    // Set filter to default type, remove others from list.
                    if (CyvavikConceptTypes_Selected != "(All Concepts)")
                    {
                        foreach (DataRow nextRow in CyvavikConcepts.Rows)
                        {
                            // "(All Concepts)" must match the entry added in the constructor
                            // exactly; any other selection keeps only concepts whose type
                            // description is equal to it.
                            if (nextRow.Field<String>("CYVAVIK Type Desc") != CyvavikConceptTypes_Selected) nextRow["Relevance"] = 0;
                        }
                    }
                }

                // Set to cyvavik desc sorting to add alphabetical organization
                CyvavikConcepts_View.Sort = "[CYVAVIK Desc]";


                // Check for special search case
                if (SearchString != null && SearchString.Length > 3 && SearchString.Substring(0, 3) == "id:")
                {
                    // Set pass in arbitrary manner to skip second pass (we know this is the id search because the id: is present in the string).
                    pass = 2;

                    // Perform search
                    char[] delimiters = new char[1];
                    delimiters[0] = '-';

                    // Splitting on '-' allows "id:120" for one concept and "id:100-200" for a
                    // range. A leading minus such as "id:-5" yields an empty first part, which
                    // fails to parse.
                    String[] idPortion = SearchString.Substring(3).Split(delimiters);

                    if (idPortion.Length == 1)
                    {
                        Decimal id;

                        // If the text does not parse, no search runs and no decrement happens, so
                        // every concept passing the type filter stays visible. Sorting then stays
                        // alphabetical, because only the word searches switch to Relevance order.
                        if (Decimal.TryParse(idPortion[0], out id))
                        {
                            SearchByConceptId(id);
                        }

                    }
                    else if (idPortion.Length == 2) 
                    {
                        Decimal start, end;

                        if (Decimal.TryParse(idPortion[0], out start) && Decimal.TryParse(idPortion[1], out end))
                        {
                            // Reversed bounds are swapped, so "id:200-100" selects the same range
                            // as "id:100-200".
                            if (start > end)
                            {
                                Decimal swap = start;
                                start = end;
                                end = swap;
                            }

                            SearchByConceptId(start, end);
                        }
                    }
                }
                else
                {
                    // Search concepts according to settings.
                    if (pass < 2) relevantFound = SearchConceptsByEditDistance();
                    else relevantFound = SearchConceptsBySubstring();
                }
            }
        }
       
        /// <summary>
        /// Checks table for dirty changes.
        /// </summary>
        /// <param name="value">Nullable group whose table is checked.</param>
        /// <returns>True if the group's table has uncommitted changes.</returns>
        public Boolean TableIsDirty(GroupType? value)
        {
            // GetChanges returns null when nothing changed, so only real row states count, not
            // rowStatus.
            if (value.HasValue && MappingGroups[value].Table != null && MappingGroups[value].Table.GetChanges() != null) return true;
            return false;
        }

        /// <summary>
        /// Checks if any currently existing tables need to be commited.
        /// </summary>
        /// <returns>True if any loaded table has uncommitted changes.</returns>
        public Boolean NeedToSave()
        {
            foreach (MappingGroupInfo nextGroup in MappingGroups.Values)
            {
                if (nextGroup.Table != null && nextGroup.Table.GetChanges() != null) return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts row into the currently selected mapping table.
        /// </summary>
        /// <param name="row">Row to insert</param>
        public void InsertIntoCurrentMapping(DataRow row)
        {
            // Runs before the row joins the table, so an unknown concept ID throws and nothing is
            // added.
            row["CYVAVIK Desc"] = GetCyvavikDesc(row.Field<Decimal>("CYVAVIK_Concept_ID"));
            row["rowStatus"] = DataRowState.Added;
            row["isMapped"] = false;

            // Set sites table.
            switch (MappingGroup_Selected)
            {
                case GroupType.SitesLocation:
                    // The type ID is part of the Sites key and of the load filter; without it the
                    // row would belong to no IV group after a reload.
                    row["CYVAVIK_Concept_Type_ID"] = 13;
                    break;
                case GroupType.SitesSide:
                    row["CYVAVIK_Concept_Type_ID"] = 16;
                    break;
                case GroupType.SitesSize:
                    row["CYVAVIK_Concept_Type_ID"] = 14;
                    break;
                case GroupType.SitesType:
                    row["CYVAVIK_Concept_Type_ID"] = 15;
                    break;
                default:
                    break;
            }

            // Set sentinel value for AIMS detail concept ID
            if (MappingGroups[MappingGroup_Selected].Table.Columns.Contains("AIMS_Detail_Concept_ID") && String.IsNullOrEmpty(row.Field<String>("AIMS_Detail_Concept_ID"))) row["AIMS_Detail_Concept_ID"] = -1;

            // Adding enforces the primary key. A duplicate throws ConstraintException and a null
            // key column throws too, which is why AIMS_Detail_Concept_ID gets -1 above when empty.
            // The row must come from this table's NewRow so its columns match.
            MappingGroups[MappingGroup_Selected].Table.Rows.Add(row);
        }

        /// <summary>
        /// Retrieves CYVAVIK description based on given ID
        /// </summary>
        /// <param name="id">ID to look for</param>
        /// <returns>CYVAVIK description</returns>
        public String GetCyvavikDesc(Decimal id)
        {
            DataRow foundRow = CyvavikConcepts.Rows.Find(id);

            if (foundRow == null) throw new InvalidOperationException("Given CYVAVIK ID does not exist.");

            return foundRow["CYVAVIK Desc"].ToString();
        }

        /// <summary>
        /// Moves the currently selected row to a new table
        /// </summary>
        /// <param name="target">Target table to move to.</param>
        public void MoveRow(GroupType? target, String sourceTable = null, int detailConceptID = -1)
        {
            // Retrieve currently selected row
            DataRow toMove = null;

            // A mapped selection takes priority when both views have a selected row.
            if (AimsMappedConcepts_Selected != null) toMove = AimsMappedConcepts_Selected.Row;
            else if (AimsUnmappedConcepts_Selected != null) toMove = AimsUnmappedConcepts_Selected.Row;
            else throw new InvalidOperationException("No row selected");

            // Generate new table if necessary.
            if (MappingGroups[target].Table == null) GenerateNewTable(target);

            // Retrieve row to insert into
            DataRow moveInto = MappingGroups[target].Table.NewRow();

            // The target table must contain all five of these columns, or the indexer throws
            // before anything is moved.
            moveInto["AIMS_Concept_ID"] = toMove["AIMS_Concept_ID"];
            moveInto["AIMS_Concept_Desc"] = toMove["AIMS_Concept_Desc"];
            moveInto["CYVAVIK_Concept_ID"] = toMove["CYVAVIK_Concept_ID"];
            moveInto["Exclude_From_Extract"] = toMove["Exclude_From_Extract"];
            moveInto["AIMS_Usage"] = toMove["AIMS_Usage"];

            // Set new values to indicate row has been inserted.
            moveInto["rowStatus"] = DataRowState.Added;
            moveInto["isMapped"] = false;

            // Special case for outcomes. 
            if (target == GroupType.Outcomes)
            {
                moveInto["Source_Table"] = sourceTable;
                // Source_Table and AIMS_Detail_Concept_ID are key columns for Outcomes, so both
                // must be set before Add. The detail ID is -1, the same placeholder
                // InsertIntoCurrentMapping uses, unless the source table is iopdatadetails.
                moveInto["AIMS_Detail_Concept_ID"] = detailConceptID;
                moveInto["Centricity_Case_Linked"] = 1;
            }

            if (target == GroupType.Preop)
            {
                moveInto["Centricity_Case_Linked"] = 1;
            }

            // Add new row to group table and delete row from existing table.
            MappingGroups[target].Table.Rows.Add(moveInto);

            // rowStatus must be written before Delete, because a deleted row's fields cannot be
            // changed. The new row is added first, so if Add throws on a duplicate key the source
            // row is untouched.
            toMove["rowStatus"] = DataRowState.Deleted;
            // A row that was itself Added since the last commit is removed outright. Any other row
            // stays as Deleted until CommitChanges.
            toMove.Delete();
        }

        /// <summary>
        /// Retrieves group type from a table's name.
        /// </summary>
        /// <param name="tableName">Name of config table to retrieve from.</param>
        /// <returns>Group Type of a given table.</returns>
        private GroupType GetGroupType(String tableName)
        {

            // Only the first of the four IV groups is returned for Configuration_Sites; callers
            // copy values to the other three themselves.
            if (tableName == "Configuration_IntraopMedication") return GroupType.MedicationsFluids;
            else if (tableName == "Configuration_IntraopNoteDetails") return GroupType.IntraopNoteDetails;
            else if (tableName == "Configuration_IntraopNotes") return GroupType.IntraopNotes;
            else if (tableName == "Configuration_LaboratoryFlags") return GroupType.LabFlags;
            else if (tableName == "Configuration_LaboratoryVariables") return GroupType.LabVariables;
            else if (tableName == "Configuration_MedicationUnits") return GroupType.MedicationUnits;
            else if (tableName == "Configuration_Outcomes") return GroupType.Outcomes;
            else if (tableName == "Configuration_PhysiologicVariableTranslation") return GroupType.Physiologic;
            else if (tableName == "Configuration_PreoperativeConcepts") return GroupType.Preop;
            else if (tableName == "Configuration_ProcedureNotes") return GroupType.ProcedureNotes;
            else if (tableName == "Configuration_ProcedureRoomTypes") return GroupType.RoomTypes;
            else if (tableName == "Configuration_ProcedureServices") return GroupType.ProcedureServices;
            else if (tableName == "Configuration_Races") return GroupType.Races;
            else if (tableName == "Configuration_Routes") return GroupType.Routes;
            else if (tableName == "Configuration_Staff") return GroupType.Staff;
            else if (tableName == "Configuration_Sites") return GroupType.SitesLocation;
            else throw new System.ArgumentException("Given name is not mapped to a group type");
        }

        /// <summary>
        /// Gets internal ID for a target type string.
        /// </summary>
        /// <param name="typeName">Type name to search for.</param>
        /// <returns>The type ID, or -1 if no concept has that type.</returns>
        public Decimal GetTypeId(String typeName)
        {
            // -1 means no concept has that type description. When several concepts share it, the
            // first row's ID is used.
            Decimal result = Decimal.MinusOne; 
            
            foreach (DataRow foundRow in CyvavikConcepts.Rows)
            {
                if (foundRow.Field<String>("CYVAVIK Type Desc") == typeName)
                {
                    result = foundRow.Field<Decimal>("CYVAVIK Type ID");
                    break;
                }
            }

            return result;
        }

        //////////////////////////////////////////////////////////////////
        // Event Handling functionality for property changed
        //////////////////////////////////////////////////////////////////

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String name)
        {
            // Copying to a local keeps a handler removed on another thread from being called after
            // the null check.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
