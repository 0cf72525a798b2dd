/*
 * Wraps each database call of the location-mapping code in a static method that opens a new
 * SqlConnection from the shared ConnectionString, runs one stored procedure and closes the
 * connection when its using block ends. Read methods turn result rows into Institution, Location
 * and Tag objects, grouping locations by parent and location ids by tag. Write methods pass ids
 * and values as parameters, and each first calls CheckIsReadyOnly, which throws before any
 * connection opens when the target is one of the guarded server and catalog pairs.
 * ObservableCollectionExtension sorts collections of IComparable items such as Location in place
 * and inserts new items in order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;

namespace BrideBex.LocationMapping
{
    static class DBAccessor
    {
        /// <summary>
        /// Every method reads this on each call, so it must be set before the first call. Changing
        /// it redirects all later calls, and the write guard parses this same value.
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// Runs Eval.GetInstitutions and builds one Institution per row, in reader order. An empty
        /// result gives an empty list.
        /// </summary>
        public static List<Institution> GetInstitutions()
        {
            List<Institution> results = new List<Institution>();

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Eval.GetInstitutions";
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // The unboxing cast needs the column to arrive as decimal, otherwise it throws
                    // InvalidCastException. Narrowing to int then truncates any fraction and
                    // throws OverflowException outside the int range.
                    var institutionID = (int)(decimal)reader["CYVAVIK_Institution_ID"];
                    var name = (string)reader["Institution_Name"];
                    Institution institution = new Institution { Id = institutionID, Name = name };
                    results.Add(institution);
                }
            }

            return results;
        }

        /// <summary>
        /// Builds the rooms from dbo.Locations_GetUnmappedRooms as Location objects with no Parent.
        /// List.Sort orders them by Name through Location.CompareTo before they are copied into a
        /// new ObservableCollection.
        /// </summary>
        public static ObservableCollection<Location> GetUnmappedRooms()
        {
            List<Location> results = new List<Location>();

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "dbo.Locations_GetUnmappedRooms";
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    var name = (string)reader["Location_Name"];
                    var id = (Guid)reader["CYVAVIK_Location_ID"];
                    var isProcedureRoom = (bool)reader["Is_Procedure_Room"];
                    // A NULL Location_Type becomes "Unspecified", the same default GetLocations
                    // uses. The other three columns are cast directly, so a NULL in any of them
                    // throws InvalidCastException.
                    var locationType = "Unspecified";
                    if (reader["Location_Type"] != DBNull.Value)
                    {
                        locationType = (string)reader["Location_Type"];
                    }
                    Location loc = new Location(name, id, isProcedureRoom, locationType);

                    results.Add(loc);
                }
            }
            // Sorting the plain list before wrapping it means the returned collection starts in
            // order and never needs reordering.
            results.Sort();

            return new ObservableCollection<Location>(results);
        }

        /// <summary>
        /// Returns one institution's locations as a map from parent id to direct children, in the
        /// shape needed to build a tree. Each Location is created with Parent null and Children
        /// empty.
        /// </summary>
        public static Dictionary<Guid, List<Location>> GetLocations(int institutionId)
        {
            Dictionary<Guid, List<Location>> results = new Dictionary<Guid, List<Location>>();

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_GetLocations";
                cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institutionId);
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // A NULL parent column leaves Guid.Empty, so all top-level locations share
                    // that key. Rows A (no parent), B (parent A) and C (parent A) give
                    // {Guid.Empty: [A], A's id: [B, C]}.
                    Guid parentId = Guid.Empty;

                    var name = (string)reader["Location_Name"];
                    var id = (Guid)reader["CYVAVIK_Location_ID"];
                    var isProcedureRoom = (bool)reader["Is_Procedure_Room"];
                    var locationType = "Unspecified";
                    if (reader["Location_Type"] != DBNull.Value)
                    {
                        locationType = (string)reader["Location_Type"];
                    }
                    Location loc = new Location(name, id, isProcedureRoom, locationType);
                    if (!reader.IsDBNull(reader.GetOrdinal("CYVAVIK_Parent_Location_ID")))
                    {
                        parentId = (Guid)reader["CYVAVIK_Parent_Location_ID"];
                    }

                    // The first child seen for a parent creates that parent's list and later
                    // children append to it. Each list therefore keeps the order of the
                    // procedure's rows.
                    if (!results.ContainsKey(parentId))
                    {
                        List<Location> locs = new List<Location>();
                        locs.Add(loc);
                        results.Add(parentId, locs);
                    }
                    else
                    {
                        results[parentId].Add(loc);
                    }

                    // Trimming after storing still changes the stored entry, because the list
                    // holds this same Location object. Names from GetUnmappedRooms are not
                    // trimmed.
                    loc.Name = loc.Name.Trim();
                }
            }

            return results;
        }

        public static void AddNewRooms(int institutionId)
        {
            // Any InvalidOperationException raised in this block, including the guard's, is caught
            // and dropped. Against a guarded database the call then returns quietly without
            // running dbo.Locations_AddNewRooms. Every other write method lets the guard's
            // exception reach its caller.
            try
            {
                CheckIsReadyOnly(ConnectionString);

                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "dbo.Locations_AddNewRooms";
                    cmd.Parameters.AddWithValue("@CYVAVIK_Institution_ID", institutionId);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (InvalidOperationException) { }
        }

        public static void DeleteLocation(Guid CyvavikLocationID)
        {
            CheckIsReadyOnly(ConnectionString);
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_DeleteLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationID", CyvavikLocationID);
                cmd.ExecuteNonQuery();
            }
        }

        public static void UnmapLocation(Guid CyvavikLocationID)
        {
            CheckIsReadyOnly(ConnectionString);
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_UnmapLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationID", CyvavikLocationID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A DataTable given to AddWithValue is sent as a table-valued parameter. This lets one
        /// call give every listed location the same parent, but the table's columns must match the
        /// table type the procedure declares.
        /// </summary>
        public static void MapLocations(DataTable CyvavikLocationIDs, Guid CyvavikParentLocationID)
        {
            CheckIsReadyOnly(ConnectionString);
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_MapLocations";
                cmd.Parameters.AddWithValue("CyvavikLocationIDs", CyvavikLocationIDs);
                cmd.Parameters.AddWithValue("CyvavikParentLocationID", CyvavikParentLocationID);
                cmd.ExecuteNonQuery();
            }
        }

        public static void MapLocation(Guid CyvavikLocationID, Guid CyvavikParentLocationID)
        {
            CheckIsReadyOnly(ConnectionString);

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_MapLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationID", CyvavikLocationID);
                cmd.Parameters.AddWithValue("CyvavikParentLocationID", CyvavikParentLocationID);
                cmd.ExecuteNonQuery();
            }
        }

        public static void AddLocation(Guid CyvavikLocationID, String Name, string locType, Guid? CyvavikParentLocationID, Int32 CyvavikInstitutionId)
        {
            CheckIsReadyOnly(ConnectionString);

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_AddLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationID", CyvavikLocationID);
                cmd.Parameters.AddWithValue("CyvavikInstitutionId", CyvavikInstitutionId);
                cmd.Parameters.AddWithValue("Name", Name);
                cmd.Parameters.AddWithValue("Location_Type", locType);
                // With no parent the parameter is left out entirely, rather than sent as NULL.
                if (CyvavikParentLocationID.HasValue) cmd.Parameters.AddWithValue("CyvavikParentLocationID", CyvavikParentLocationID.Value);
                cmd.ExecuteNonQuery();
            }
        }

        public static void RenameLocation(Guid CyvavikLocationID, string NewName)
        {
            CheckIsReadyOnly(ConnectionString);

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_RenameLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationID", CyvavikLocationID);
                cmd.Parameters.AddWithValue("NewName", NewName);
                cmd.ExecuteNonQuery();
            }
        }

        public static void RetypeLocation(Guid CyvavikLocationID, string NewType)
        {
            CheckIsReadyOnly(ConnectionString);

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_RetypeLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationID", CyvavikLocationID);
                cmd.Parameters.AddWithValue("NewType", NewType);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Maps each tag to the ids of the locations carrying it. Each row names a tag and
        /// optionally a location, and a tag whose only row has a NULL location id maps to an empty
        /// list.
        /// </summary>
        public static Dictionary<Tag, List<Guid>> GetTags()
        {
            Dictionary<Tag, List<Guid>> results = new Dictionary<Tag, List<Guid>>();

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_GetTags";
                SqlDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Records whether this row's tag ID already has a key, so a Tag object is
                    // built only for the first row of each ID.
                    bool exists = false;
                    // Matching is done on CYVAVIK_Location_Tag_ID by scanning the keys rather than
                    // by dictionary lookup. This costs one pass over the tags for each row.
                    foreach (Tag t in results.Keys)
                    {
                        // The ID column is unboxed as decimal both here and when the Tag is built,
                        // so both sides of this comparison are decimal values.
                        if (t.CyvavikLocationTagID == (decimal)reader["CYVAVIK_Location_Tag_ID"])
                        {
                            results[t].Add((Guid)reader["CYVAVIK_Location_ID"]);
                            exists = true;
                        }
                    }

                    if (!exists)
                    {
                        // The description falls back to null when the column is NULL. Tag_Name is
                        // cast directly and must be present.
                        string description = null;
                        if (reader["Tag_Description"] != DBNull.Value) description = (string)reader["Tag_Description"];

                        Tag tag = new Tag((decimal)reader["CYVAVIK_Location_Tag_ID"], (string)reader["Tag_Name"], description);
                        results.Add(tag, new List<Guid>());
                        // Only a tag's first row has its location id checked for NULL. Rows for an
                        // existing tag are cast straight to Guid above, so they must carry a
                        // location id.
                        if (!reader.IsDBNull(reader.GetOrdinal("CYVAVIK_Location_ID")))
                        {
                            results[tag].Add((Guid)reader["CYVAVIK_Location_ID"]);
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Sends only the two ids to the procedure. Neither object is changed, and no tag map from
        /// GetTags is updated here.
        /// </summary>
        public static void TagLocation(Tag tag, Location location)
        {
            CheckIsReadyOnly(ConnectionString);

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_TagLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationTagID", tag.CyvavikLocationTagID);
                cmd.Parameters.AddWithValue("CyvavikLocationID", location.CyvavikLocationID);
                cmd.ExecuteNonQuery();
            }
        }

        public static void RemoveTagMember(Tag tag, Location tagMember)
        {
            CheckIsReadyOnly(ConnectionString);

            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Locations_UntagLocation";
                cmd.Parameters.AddWithValue("CyvavikLocationTagID", tag.CyvavikLocationTagID);
                cmd.Parameters.AddWithValue("CyvavikLocationID", tagMember.CyvavikLocationID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This method throws InvalidOperationException if the db connection points to CYVAVIK Central
        /// </summary>
        private static void CheckIsReadyOnly(string conn)
        {
            // Only the connection string is parsed and no connection is opened. A malformed string
            // throws ArgumentException from the builder.
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(conn);

            String dataSource = sqlBuilder.DataSource;
            String databaseName = sqlBuilder.InitialCatalog;

            // Text up to the first ':' is dropped as a protocol prefix and text from the first ','
            // as a port. For example, "tcp:SomeHost,1433" reduces to "SomeHost".
            int prefixEnd = dataSource.IndexOf(':');
            if (prefixEnd >= 0) dataSource = dataSource.Substring(prefixEnd + 1);
            int portStart = dataSource.IndexOf(',');
            if (portStart >= 0) dataSource = dataSource.Substring(0, portStart);
            // Trimming removes spaces left around the name, so "tcp: SomeHost ,1433" also reduces
            // to "SomeHost".
            dataSource = dataSource.Trim();

            // The data source is compared without protocol prefix or port, ignoring case. The
            // catalog name is also compared case-insensitively.
            if (string.Equals(dataSource, "db-server.example", StringComparison.OrdinalIgnoreCase) && (databaseName.ToLower() == "cyvavik" || databaseName.ToLower() == "cyvavik_test"))
            {
                // Both tests must hold to throw, so the listed catalogs on another server and
                // other catalogs on that server pass. The exception comes before any write reaches
                // the server.
                throw new InvalidOperationException("Error - Cannot modify CYVAVIK Central or CYVAVIK Central Test");
            }
        }
    }

    /// <summary>
    /// Keeps an ObservableCollection ordered through its own Remove, Insert and Add calls, so each
    /// move raises the collection's change notifications. T must implement IComparable, otherwise
    /// the as cast yields null and CompareTo throws NullReferenceException.
    /// </summary>
    public static class ObservableCollectionExtension
    {
        /// <summary>
        /// Bubble sort in place: each pass of j carries the largest remaining item up to index i.
        /// [C, A, B] becomes [A, C, B] and then [A, B, C]. Equal neighbours are never swapped, so
        /// they keep their order.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection)
        {
            for (int i = collection.Count - 1; i >= 0; --i)
            {
                for (int j = 1; j <= i; ++j)
                {
                    T o1 = collection[j - 1];
                    T o2 = collection[j];
                    if ((o1 as IComparable).CompareTo(o2) > 0)
                    {
                        // Removing o1 from j - 1 and reinserting it at j puts it just after o2,
                        // which swaps the two neighbours.
                        collection.Remove(o1);
                        collection.Insert(j, o1);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts before the first item that compares greater, or appends when none does, so a
        /// sorted collection stays sorted and equal items keep arrival order. Adding B to [A, C]
        /// finds B not below A and not at the last index, then below C, giving [A, B, C].
        /// </summary>
        public static void AddWithSort<T>(this ObservableCollection<T> collection, T newElement)
        {                       
            if (collection.Count == 0)
            {
                // only choice :)
                collection.Add(newElement);
            }
            else
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    //compare items
                    if ((newElement as IComparable).CompareTo(collection[i]) < 0)
                    {
                        //insert
                        collection.Insert(i, newElement);
                        // Insert shifts the items right, so without the break the next index holds
                        // the same greater item and the element would be inserted again.
                        break;
                    }
                    //last item case
                    if (i == collection.Count - 1)
                    {
                        // Reached only when newElement is not below the last item. The break is
                        // needed because Add raises Count and the loop would otherwise continue.
                        collection.Add(newElement);
                        break;
                    }

                }
            }
        }
    }
}
