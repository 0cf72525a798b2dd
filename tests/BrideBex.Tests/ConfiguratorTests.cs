/*
 * Exercises the configurator Model without a database. NewModel creates a Model without running
 * any constructor and fills in the concept table, its filtered and sorted view, and three mapping
 * groups with the columns their loaders would build. It then calls ChangeMappingGroup so the
 * unmapped and mapped lists can be read. Each test sets search, filter or selection properties and
 * calls UpdateConceptFilter, MapConcepts, ClearMappings, InsertIntoCurrentMapping or MoveRow. It
 * then reads the outcome back through the concept view, the Relevance column and the group tables.
 * Shown, Relevance and Concept are small read helpers over that view and table.
 */
using Configurator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Xunit;

namespace BrideBex.Tests
{
    public class ConfiguratorTests
    {
        // The Model constructor reads SQL Server; the test model gets the tables its loaders would
        // build (concepts with key and Relevance 1, group tables with the helper columns).
        private static Model NewModel(GroupType selected)
        {
            // GetUninitializedObject skips the Model constructor, and with it every field
            // initializer of Model, so each Model member a test touches has to be assigned below
            // before use.
            Model model = (Model)FormatterServices.GetUninitializedObject(typeof(Model));
            model.MappingGroups = new Dictionary<GroupType?, MappingGroupInfo>();
            // Default filters hold concept type IDs. Preop's 7 matches the three PREOPERATIVE
            // concepts, so while UseDefaultFilter is on, the medication concept 201 (type 10)
            // stays out of the Preop view.
            model.MappingGroups[GroupType.Preop] = new MappingGroupInfo { Name = "Preop" };
            model.MappingGroups[GroupType.Preop].DefaultFilter.Add(7);
            model.MappingGroups[GroupType.Outcomes] = new MappingGroupInfo { Name = "Outcomes" };
            model.MappingGroups[GroupType.Outcomes].DefaultFilter.Add(9);
            model.MappingGroups[GroupType.SitesSize] = new MappingGroupInfo { Name = "IV Size" };
            model.MappingGroups[GroupType.SitesSize].DefaultFilter.Add(14);

            DataTable concepts = new DataTable();
            concepts.Columns.Add("CYVAVIK ID", typeof(decimal));
            concepts.Columns.Add("CYVAVIK Desc", typeof(string));
            concepts.Columns.Add("CYVAVIK Type ID", typeof(decimal));
            concepts.Columns.Add("CYVAVIK Type Desc", typeof(string));
            concepts.PrimaryKey = new[] { concepts.Columns["CYVAVIK ID"] };
            concepts.Columns.Add("Relevance", typeof(int));
            // Concept 0 is the Unmapped entry that unmapped group rows point to. Its type 0 keeps
            // it out of any type filter, but it appears under (All Concepts). Every concept starts
            // at Relevance 1, which passes the view's "Relevance > 0" filter.
            concepts.Rows.Add(0m, "Unmapped", 0m, "NONE", 1);
            concepts.Rows.Add(101m, "Apple", 7m, "PREOPERATIVE ELEMENT_R", 1);
            concepts.Rows.Add(102m, "Banana", 7m, "PREOPERATIVE ELEMENT_R", 1);
            concepts.Rows.Add(103m, "Blood Pressure", 7m, "PREOPERATIVE ELEMENT_R", 1);
            concepts.Rows.Add(201m, "Apple Juice", 10m, "MEDICATION NAME_R", 1);
            concepts.AcceptChanges();
            model.CyvavikConcepts = concepts;
            model.CyvavikConcepts_View = new DataView(concepts); // AsDataView is not supported under Mono
            // This filter and sort are the view's state without a search. The id test expects Sort
            // to be back at "[CYVAVIK Desc]" after an id search that does not parse, while word
            // searches switch it to "Relevance Desc".
            model.CyvavikConcepts_View.RowFilter = "Relevance > 0";
            model.CyvavikConcepts_View.Sort = "[CYVAVIK Desc]";
            model.CyvavikConceptTypes_Selected = "(All Concepts)";
            model.UseDefaultFilter = true;

            DataTable preop = GroupTable(false);
            // Values follow GroupTable's column order. Rows 1 and 2 point at concept 0 and so are
            // unmapped. Row 3 ("Pie") is mapped to Banana, which makes it the row the MoveRow test
            // takes from AimsMappedConcepts.
            preop.Rows.Add(1m, "Apple!", 0m, 30, false, 1, false, DataRowState.Unchanged, "Unmapped");
            preop.Rows.Add(2m, "Blood-Pressure", 0m, 20, false, 1, false, DataRowState.Unchanged, "Unmapped");
            preop.Rows.Add(3m, "Pie", 102m, 10, false, 1, true, DataRowState.Unchanged, "Banana");
            // AcceptChanges leaves all three rows Unchanged, so any dirty state the tests see
            // comes from their own calls.
            preop.AcceptChanges();
            model.MappingGroups[GroupType.Preop].Table = preop;
            model.MappingGroups[GroupType.Outcomes].Table = GroupTable(true);

            DataTable sites = GroupTable(false);
            // The sites table gets a concept type column, and its key becomes type plus AIMS id.
            // The insert test expects the type to be filled from the group's default filter 14.
            sites.Columns.Add("CYVAVIK_Concept_Type_ID", typeof(decimal));
            sites.PrimaryKey = new[] { sites.Columns["CYVAVIK_Concept_Type_ID"], sites.Columns["AIMS_Concept_ID"] };
            model.MappingGroups[GroupType.SitesSize].Table = sites;

            // Tests read AimsUnmappedConcepts and AimsMappedConcepts right after NewModel returns,
            // so ChangeMappingGroup is called last, once every group table is in place.
            model.MappingGroup_Selected = selected;
            model.ChangeMappingGroup();
            return model;
        }

        /// <summary>
        /// Builds the columns all mapping groups share, keyed on AIMS_Concept_ID. An outcomes table
        /// adds Source_Table and AIMS_Detail_Concept_ID and widens the key to all three, so one
        /// AIMS concept may appear once per source table and detail value.
        /// </summary>
        private static DataTable GroupTable(bool outcomes)
        {
            DataTable table = new DataTable();
            table.Columns.Add("AIMS_Concept_ID", typeof(decimal));
            table.Columns.Add("AIMS_Concept_Desc", typeof(string));
            table.Columns.Add("CYVAVIK_Concept_ID", typeof(decimal));
            table.Columns.Add("AIMS_Usage", typeof(int));
            table.Columns.Add("Exclude_From_Extract", typeof(bool));
            table.Columns.Add("Centricity_Case_Linked", typeof(int));
            table.Columns.Add("isMapped", typeof(bool));
            table.Columns.Add("rowStatus", typeof(DataRowState));
            table.Columns.Add("CYVAVIK Desc", typeof(string));
            table.PrimaryKey = new[] { table.Columns["AIMS_Concept_ID"] };
            if (outcomes)
            {
                table.Columns.Add("Source_Table", typeof(string));
                // The detail ID is a string column: MoveRow's detail 42 is expected back as "42",
                // and an insert with no detail gets "-1".
                table.Columns.Add("AIMS_Detail_Concept_ID", typeof(string));
                table.PrimaryKey = new[] { table.Columns["AIMS_Concept_ID"], table.Columns["Source_Table"], table.Columns["AIMS_Detail_Concept_ID"] };
            }
            return table;
        }

        private static List<decimal> Shown(Model model)
        {
            // Returns IDs in view order, so list asserts check the sort as well as the filter.
            return model.CyvavikConcepts_View.Cast<DataRowView>().Select(r => r.Row.Field<decimal>("CYVAVIK ID")).ToList();
        }

        private static int Relevance(Model model, decimal id)
        {
            // Rows.Find relies on the primary key set in NewModel. It reads rows the view hides
            // too, such as the -1 given to concept 201.
            return model.CyvavikConcepts.Rows.Find(id).Field<int>("Relevance");
        }

        private static DataRowView Concept(Model model, decimal id)
        {
            // First throws if the concept is not in the current view, so callers pick only
            // concepts the active filter shows.
            return model.CyvavikConcepts_View.Cast<DataRowView>().First(r => r.Row.Field<decimal>("CYVAVIK ID") == id);
        }

        [Fact]
        public void EditDistanceSearch_ScoresAsInTheWorkedExamples()
        {
            Assert.Equal(1.0, EditDistance.GetSimilarity("", ""));
            Assert.Equal(0.0, EditDistance.GetSimilarity("apple", ""));
            // kitten to sitting takes 3 edits over the longer length 7, so the similarity is 1 -
            // 3/7, about 0.571.
            Assert.Equal(1 - 3 / 7.0, EditDistance.GetSimilarity("kitten", "sitting"), 10);

            // Best word similarities 80 ("apply") and 40 ("apxyz"): 1 + 80 - 1 = 80; both 80: 160.
            Model model = NewModel(GroupType.Preop);
            model.SearchString = "apply apxyz";
            model.UpdateConceptFilter();
            Assert.Equal(new List<decimal> { 101m }, Shown(model));
            Assert.Equal(80, Relevance(model, 101m));
            Assert.Equal("Relevance Desc", model.CyvavikConcepts_View.Sort);

            // "ample" is one substitution from "apple", so it also scores 80 and the total is 160.
            // "Apply" scoring like "apply" shows that case is ignored.
            model.SearchString = "Apply ample";
            model.UpdateConceptFilter();
            Assert.Equal(160, Relevance(model, 101m));
            // Apple Juice matches too, but is not of the Preop default filter type.
            Assert.Equal(-1, Relevance(model, 201m));
        }

        [Fact]
        public void SubstringPass_RunsWhenNoWordScoresAboveFifty()
        {
            // "essu" and "ssur" are each exactly 50% similar to "pressure", which adds nothing;
            // the substring pass then gives 1 + 200 - 1 = 200.
            Model model = NewModel(GroupType.Preop);
            model.SearchString = "essu ssur";
            model.UpdateConceptFilter();
            // Only Blood Pressure contains both substrings, so Apple and Banana drop out of the
            // view.
            Assert.Equal(new List<decimal> { 103m }, Shown(model));
            Assert.Equal(200, Relevance(model, 103m));

            // A term that matches by neither pass leaves the view empty rather than showing every
            // concept.
            model.SearchString = "zzzz";
            model.UpdateConceptFilter();
            Assert.Empty(Shown(model));
        }

        [Fact]
        public void TypeFilter_UsesGroupDefaultOrChosenType()
        {
            Model model = NewModel(GroupType.Preop);
            // Under the Preop default type 7, the three preoperative concepts show in description
            // order.
            Assert.Equal(new List<decimal> { 101m, 102m, 103m }, Shown(model));

            // With the default filter off, the type is chosen by its description in
            // CyvavikConceptTypes_Selected.
            model.UseDefaultFilter_Negated = true;
            model.CyvavikConceptTypes_Selected = "MEDICATION NAME_R";
            model.UpdateConceptFilter();
            Assert.Equal(new List<decimal> { 201m }, Shown(model));

            model.CyvavikConceptTypes_Selected = "(All Concepts)";
            model.UpdateConceptFilter();
            // (All Concepts) drops the type filter. The description sort gives Apple, Apple Juice,
            // Banana, Blood Pressure, Unmapped.
            Assert.Equal(new List<decimal> { 101m, 201m, 102m, 103m, 0m }, Shown(model));
        }

        [Fact]
        public void IdSearch_SingleRangeReversedAndUnparsable()
        {
            Model model = NewModel(GroupType.Preop);
            // The type filter is turned off so id searches cover concepts of every type.
            model.UseDefaultFilter = false;

            model.SearchString = "id:102";
            model.UpdateConceptFilter();
            Assert.Equal(new List<decimal> { 102m }, Shown(model));
            Assert.Equal(100, Relevance(model, 102m));

            // A reversed range is read as 100 to 200, which holds 101 to 103. The test sorts the
            // result because the order is not asserted.
            model.SearchString = "id:200-100";
            model.UpdateConceptFilter();
            Assert.Equal(new List<decimal> { 101m, 102m, 103m }, Shown(model).OrderBy(id => id).ToList());

            // The test treats "-5" as unparsable: all five concepts stay shown and the description
            // sort is kept.
            model.SearchString = "id:-5";
            model.UpdateConceptFilter();
            Assert.Equal(5, Shown(model).Count);
            Assert.Equal("[CYVAVIK Desc]", model.CyvavikConcepts_View.Sort);
        }

        [Fact]
        public void MapConcepts_MapsThenAutoSelectsAndSearchesNextUnmapped_ClearUndoes()
        {
            Model model = NewModel(GroupType.Preop);
            // With both flags on, MapConcepts is expected to move on after mapping: it selects the
            // next unmapped row, clears the concept selection, and searches on that row's
            // description, so Blood-Pressure becomes the search Blood Pressure.
            model.UseAutoSelect = true;
            model.UseAutoSearch = true;
            DataRowView first = model.AimsUnmappedConcepts[0];
            Assert.Equal("Apple!", first["AIMS_Concept_Desc"]);
            model.AimsUnmappedConcepts_Selected = first;
            model.CyvavikConcepts_Selected = Concept(model, 101m);

            model.MapConcepts(new List<DataRowView> { first }, 0);

            Assert.Equal(101m, first.Row["CYVAVIK_Concept_ID"]);
            Assert.Equal("Apple", first.Row["CYVAVIK Desc"]);
            // rowStatus records the edit as Modified, separately from the DataRow's own RowState.
            Assert.Equal(DataRowState.Modified, first.Row.Field<DataRowState>("rowStatus"));
            Assert.Equal("Blood-Pressure", model.AimsUnmappedConcepts_Selected["AIMS_Concept_Desc"]);
            Assert.Equal("Blood Pressure", model.SearchString);
            Assert.Null(model.CyvavikConcepts_Selected);
            Assert.Equal(103m, Shown(model)[0]);
            Assert.True(model.TableIsDirty(GroupType.Preop));
            Assert.True(model.NeedToSave());

            // Clearing restores concept 0 and "Unmapped". With the row back at its original
            // values, NeedToSave is expected to report false.
            model.ClearMappings(new List<DataRowView> { first });
            Assert.Equal(0m, first.Row["CYVAVIK_Concept_ID"]);
            Assert.Equal("Unmapped", first.Row["CYVAVIK Desc"]);
            Assert.False(model.NeedToSave());

            // Mapping a deleted row is refused; "All" rejects the delete too.
            DataRowView mapped = model.AimsMappedConcepts[0];
            // Deleting through the view marks the Unchanged row Deleted, and MapConcepts then
            // refuses it.
            mapped.Delete();
            model.CyvavikConcepts_Selected = Concept(model, 103m);
            Assert.Throws<InvalidOperationException>(() => model.MapConcepts(new List<DataRowView> { mapped }, 0));
            model.ClearMappings("All");
            Assert.False(model.TableIsDirty(GroupType.Preop));
            // Only known scope names are accepted; any other string throws ArgumentException.
            Assert.Throws<ArgumentException>(() => model.ClearMappings("Everything"));
        }

        [Fact]
        public void InsertIntoCurrentMapping_SetsSitesTypeAndDetailPlaceholder_RejectsBadRows()
        {
            Model model = NewModel(GroupType.SitesSize);
            DataTable sites = model.MappingGroups[GroupType.SitesSize].Table;
            DataRow row = sites.NewRow();
            row["AIMS_Concept_ID"] = 5m;
            row["CYVAVIK_Concept_ID"] = 103m;
            // The insert is expected to fill the type from default filter 14, look up 103's
            // description, mark rowStatus Added and put the row first in the unmapped list.
            model.InsertIntoCurrentMapping(row);

            Assert.Equal(14m, row["CYVAVIK_Concept_Type_ID"]);
            Assert.Equal("Blood Pressure", row["CYVAVIK Desc"]);
            Assert.Equal(DataRowState.Added, row.Field<DataRowState>("rowStatus"));
            Assert.Same(row, model.AimsUnmappedConcepts[0].Row);

            DataRow duplicate = sites.NewRow();
            duplicate["AIMS_Concept_ID"] = 5m;
            duplicate["CYVAVIK_Concept_ID"] = 0m;
            // Type 14 with AIMS id 5 repeats the inserted row's composite key, so the insert fails
            // with ConstraintException.
            Assert.Throws<ConstraintException>(() => model.InsertIntoCurrentMapping(duplicate));
            DataRow unknown = sites.NewRow();
            unknown["AIMS_Concept_ID"] = 6m;
            unknown["CYVAVIK_Concept_ID"] = 999m;
            // Concept 999 is not in the concept table. Neither rejected row is added, so the table
            // keeps its one row.
            Assert.Throws<InvalidOperationException>(() => model.InsertIntoCurrentMapping(unknown));
            Assert.Equal(1, sites.Rows.Count);

            model.MappingGroup_Selected = GroupType.Outcomes;
            model.ChangeMappingGroup();
            DataRow outcome = model.MappingGroups[GroupType.Outcomes].Table.NewRow();
            outcome["AIMS_Concept_ID"] = 7m;
            outcome["CYVAVIK_Concept_ID"] = 0m;
            outcome["Source_Table"] = "flowdata";
            // No detail ID is given, so the third key column is expected to get the placeholder
            // "-1".
            model.InsertIntoCurrentMapping(outcome);
            Assert.Equal("-1", outcome["AIMS_Detail_Concept_ID"]);
        }

        [Fact]
        public void MoveRow_CopiesIntoTargetWithOutcomesKeys_AndDeletesSource()
        {
            Model model = NewModel(GroupType.Preop);
            // Before the test selects any row, MoveRow throws instead of moving anything.
            Assert.Throws<InvalidOperationException>(() => model.MoveRow(GroupType.Outcomes, "iopdata", -1));

            DataRow source = model.AimsMappedConcepts[0].Row;
            model.AimsMappedConcepts_Selected = model.AimsMappedConcepts[0];
            // Moves Pie (AIMS 3, mapped to Banana) into Outcomes with source table iopdatadetails
            // and detail 42.
            model.MoveRow(GroupType.Outcomes, "iopdatadetails", 42);

            DataRow moved = model.MappingGroups[GroupType.Outcomes].Table.Rows[0];
            Assert.Equal(3m, moved["AIMS_Concept_ID"]);
            Assert.Equal(102m, moved["CYVAVIK_Concept_ID"]);
            Assert.Equal("iopdatadetails", moved["Source_Table"]);
            Assert.Equal("42", moved["AIMS_Detail_Concept_ID"]);
            Assert.Equal(1, moved["Centricity_Case_Linked"]);
            Assert.Equal(DataRowState.Added, moved.Field<DataRowState>("rowStatus"));
            // The source row was Unchanged, so it is marked Deleted rather than removed.
            Assert.Equal(DataRowState.Deleted, source.RowState);

            // Moving the added row back removes it outright from Outcomes.
            model.MappingGroup_Selected = GroupType.Outcomes;
            model.ChangeMappingGroup();
            model.AimsMappedConcepts_Selected = null;
            model.AimsUnmappedConcepts_Selected = model.AimsUnmappedConcepts[0];
            // The moved row is Added in Outcomes, so deleting it there detaches it. Preop then
            // holds its 3 rows (one still Deleted) plus the returned row, giving 4.
            model.MoveRow(GroupType.Preop, null, -1);
            Assert.Equal(DataRowState.Detached, moved.RowState);
            Assert.Equal(4, model.MappingGroups[GroupType.Preop].Table.Rows.Count);
        }
    }
}
