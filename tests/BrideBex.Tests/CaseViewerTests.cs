/*
 * Exercises the case viewer's logic: loading raw tables into linked records and case fields,
 * grouping outcomes for display, sorting records, searching observations, building case-search
 * parameters, opening cases, and laying out the lab grid. A DbAccessor is created without its
 * constructor and given a fixed set of concepts, one institution, and empty location, tag and
 * registry caches, so concept ids in the test rows resolve against those objects alone. Private
 * members are reached through Call and through reflection on fields. Table builds DataTables whose
 * column names and types match what the loader reads.
 */
using BrideBex.CaseViewerV2.Logic;
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace BrideBex.Tests
{
    public class CaseViewerTests
    {
        /// <summary>
        /// The preop row in the loading test maps to this concept id, and its value is expected
        /// back converted to centimetres.
        /// </summary>
        static readonly CyvavikConcept Height = new CyvavikConcept { ConceptId = 70258, ConceptName = "Height" };
        /// <summary>
        /// The alias lets the cyvavik:hr search term match heart-rate records even though the
        /// concept name does not contain hr.
        /// </summary>
        static readonly CyvavikConcept HeartRate = new CyvavikConcept { ConceptId = 3000, ConceptName = "Heart Rate", Alias = "HR" };
        static readonly CyvavikConcept Propofol = new CyvavikConcept { ConceptId = 10000, ConceptName = "Propofol" };
        /// <summary>
        /// The medication row's unit concept id, 5, points to this concept.
        /// </summary>
        static readonly CyvavikConcept Mg = new CyvavikConcept { ConceptId = 5, ConceptName = "MG" };
        /// <summary>
        /// The note row and its detail row map to these two concepts through their concept id
        /// columns.
        /// </summary>
        static readonly CyvavikConcept Note = new CyvavikConcept { ConceptId = 600, ConceptName = "Event Note" };
        static readonly CyvavikConcept NoteText = new CyvavikConcept { ConceptId = 601, ConceptName = "Note Text" };
        static readonly CyvavikConcept Sodium = new CyvavikConcept { ConceptId = 400, ConceptName = "Sodium" };
        static readonly CyvavikConcept Potassium = new CyvavikConcept { ConceptId = 401, ConceptName = "Potassium" };
        /// <summary>
        /// The outcome test expects its Documented Outcomes group to be named after this concept.
        /// </summary>
        static readonly CyvavikConcept Stroke = new CyvavikConcept { ConceptId = 90010, ConceptName = "Stroke" };

        // The loader is built without its constructor, which would call the server.
        static DbAccessor NewAccessor()
        {
            var accessor = (DbAccessor)FormatterServices.GetUninitializedObject(typeof(DbAccessor));
            var concepts = new[] { Height, HeartRate, Propofol, Mg, Note, NoteText, Sodium, Potassium, Stroke };
            // Loaded rows carry their concept ids as decimals, and the lookup here is keyed by
            // ConceptId.
            accessor.ConceptLookup = concepts.ToDictionary(c => c.ConceptId);
            accessor.ConceptCache = concepts.ToList();
            accessor.InstitutionCache = new List<CyvavikInstitution> { new CyvavikInstitution { ID = 7, Name = "General", ShortName = "GEN" } };
            // These caches start empty, so no location, tag or registry data is available to the
            // tests.
            accessor.LocationCache = new List<CyvavikLocation>();
            accessor.LocationTagCache = new List<CyvavikLocationTag>();
            accessor.RegistryCache = new List<CyvavikRegistry>();
            return accessor;
        }

        static object Call(object target, string method, params object[] args)
        {
            try
            {
                // Public is included as well as NonPublic, so one helper reaches private loaders
                // and public methods alike.
                return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception means assertions see the real exception type.
                throw ex.InnerException;
            }
        }

        // A data set with the given string columns, plus typed ones named "name:type".
        static DataTable Table(string name, params string[] columns)
        {
            var table = new DataTable(name);
            foreach (var column in columns)
            {
                var parts = column.Split(':');
                // A column written as "CYVAVIK_Deleted:Int32", for example, becomes an Int32
                // column named CYVAVIK_Deleted, while a name with no colon becomes a string
                // column.
                var type = parts.Length == 1 ? typeof(string) : Type.GetType("System." + parts[1]);
                table.Columns.Add(parts[0], type);
            }
            return table;
        }

        [Fact]
        public void LoadedSetsBecomeLinkedConvertedRecordsAndTheCaseFields()
        {
            var accessor = NewAccessor();
            var caseId = Guid.NewGuid();
            var noteId = Guid.NewGuid();
            var model = new CaseModel(accessor);

            var notes = Table("AIMS_IntraopNotes", "AIMS_Value_Observation_DT:DateTime", "AIMS_Value_Text", "CYVAVIK_Deleted:Int32", "AIMS_User_Comment",
                              "CYVAVIK_Note_ID:Guid", "CYVAVIK_Concept_ID:Decimal", "AIMS_Concept_ID", "AIMS_Concept_Desc");
            // The note is marked deleted with 1, so only the call that includes deleted records
            // returns it.
            notes.Rows.Add(new DateTime(2020, 1, 1, 8, 0, 0), "Induction", 1, null, noteId, 600m, "N", "Note");
            var details = Table("AIMS_IntraopNoteDetails", "AIMS_Value_Text", "CYVAVIK_Deleted:Int32", "CYVAVIK_Note_ID:Guid",
                                "CYVAVIK_Component_Concept_ID:Decimal", "AIMS_Component_Concept_ID", "AIMS_Component_Concept_Desc");
            // The detail row has no time column and a DBNull deleted flag, and it is tied to the
            // note above through CYVAVIK_Note_ID.
            details.Rows.Add("smooth", DBNull.Value, noteId, 601m, "NT", "Text");
            var meds = Table("AIMS_IntraopMedications", "AIMS_Start_DT:DateTime", "AIMS_Value_Numeric:Decimal", "CYVAVIK_Deleted:Int32", "AIMS_Med_Comment",
                             "CYVAVIK_Concept_ID:Decimal", "AIMS_Med_Concept_ID", "AIMS_Med_Concept_Desc", "CYVAVIK_Unit_Concept_ID:Decimal", "AIMS_Unit_ID", "AIMS_Unit_Desc");
            // A numeric value of 200 with unit description mg is expected to display as "200 mg".
            meds.Rows.Add(new DateTime(2020, 1, 1, 8, 5, 0), 200m, DBNull.Value, null, 10000m, "P", "Propofol", 5m, "U", "mg");
            var preop = Table("AIMS_Preop", "AIMS_Value_Observation_DT:DateTime", "AIMS_Value_Text", "AIMS_Value_Numeric:Decimal", "AIMS_Value_Code",
                              "CYVAVIK_Deleted:Int32", "AIMS_User_Comment", "CYVAVIK_Preop_Note_ID:Guid", "CYVAVIK_Concept_ID:Decimal", "AIMS_Concept_ID", "AIMS_Concept_Desc");
            // This undated preop value of 70 is mapped to Height, and 70 × 2.54 = 177.8 gives the
            // converted text checked below.
            preop.Rows.Add(DBNull.Value, "70", 70m, null, DBNull.Value, null, Guid.NewGuid(), 70258m, "HT", "Height");
            var caseInfo = Table("AIMS_IntraopCaseInfo", "AIMS_Scheduled_DT:DateTime", "AIMS_Room_Name", "AIMS_Surgical_Service", "AIMS_Actual_Procedure_Text", "CYVAVIK_Institution_ID:Decimal");
            // Institution id 7 matches the one cached institution, which the model should pick by
            // reference.
            caseInfo.Rows.Add(new DateTime(2020, 1, 1, 7, 30, 0), "OR 5", "Ortho", "Knee Arthroplasty", 7m);
            var patients = Table("AIMS_Patients", "AIMS_reg_num", "AIMS_sex", "AIMS_dob:DateTime");
            patients.Rows.Add("MRN1", "F", new DateTime(1970, 1, 1));
            foreach (var table in new[] { notes, details, meds, preop, caseInfo, patients })
            {
                // RawTables is keyed by table name, and each table's name here is the one the
                // loader looks up.
                model.RawTables.Add(table.TableName, table);
            }

            // Passing false leaves out deleted records, while passing true keeps them.
            var kept = (List<GenericRecord>)Call(accessor, "GetGenericRecords", model, false);
            var all = (List<GenericRecord>)Call(accessor, "GetGenericRecords", model, true);
            // PopulateProperties reads the case-info and patient tables for the scalar case fields
            // and stores caseId.
            model.PopulateProperties(caseId);

            // The deleted note is filtered out but still takes its detail, which copies its time.
            Assert.Equal(3, kept.Count);
            // The four records are the note, its detail, the medication and the preop value, and
            // only the deleted note is missing from kept.
            Assert.Equal(4, all.Count);
            Assert.DoesNotContain(kept, r => r is NoteRecord);
            var detail = kept.OfType<NoteDetailRecord>().Single();
            var note = detail.Parent;
            Assert.Equal(1, note.Deleted);
            Assert.Same(detail, note.Details.Single());
            Assert.True(note.HasDetails);
            // The detail has no time of its own and is expected to take its parent note's time.
            Assert.Equal(note.Time, detail.Time);
            Assert.Equal("200 mg", kept.OfType<MedRecord>().Single().Value);
            // string.Format is used so the decimal separator follows the current culture, as the
            // code's own formatting does.
            Assert.Equal(string.Format("Value in cm: {0:0.0}", 177.8), kept.OfType<PreopRecord>().Single().ConvertedValue);

            Assert.Equal(caseId, model.CyvavikCaseId);
            Assert.Equal("MRN1", model.MRN);
            Assert.Equal("F", model.Sex);
            Assert.Equal("OR 5", model.RoomName);
            Assert.Equal("Ortho", model.AimsSurgicalService);
            Assert.Same(accessor.InstitutionCache[0], model.Institution);
            // The birth date falls fifty years before the scheduled time, and the age is compared
            // to one decimal place.
            Assert.Equal(50.0, model.AgeInYears.Value, 1);
        }

        [Fact]
        public void OutcomesGroupDocumentedOutcomesByConceptAndMortalityByType()
        {
            var accessor = NewAccessor();
            // The outcome categories this builds are read back below from the private
            // _outcomeConfigCache field.
            accessor.CacheOutcomeConfig();
            // A collection initializer calls Add on the existing Concepts list, so these records
            // must create that list themselves.
            var outcome = new OutcomeRecord { Value = "Yes", Concepts = { new ConceptMetadata { MappedAs = Stroke } } };
            var death = new MortalityRecord { Value = "Died" };
            var other = new PhysioRecord { Value = "80", Concepts = { new ConceptMetadata { MappedAs = HeartRate } } };
            var config = (List<CategoryConfig>)typeof(DbAccessor).GetField("_outcomeConfigCache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(accessor);

            // The heart-rate record fits none of the outcome categories, and the assertions below
            // expect it to appear in no group.
            var display = accessor.GeneratePreopDisplayList(new List<GenericRecord> { outcome, death, other }, config);

            // The categories come out in this configured order, and the Registries category is
            // present even though it holds no records.
            Assert.Equal(new[] { "Documented Outcomes", "Mortality", "Registries" }, display.Select(c => c.Name));
            // Documented outcomes have one subcategory, grouped by mapped concept, so the stroke
            // outcome yields a single group named Stroke.
            var documented = display[0].Subcategories.Single().DisplaySubcategoryGroups.Single();
            Assert.Equal("Stroke", documented.Name);
            Assert.Same(outcome, documented.Records.Single());
            // The mortality record has no concepts, yet it is expected in the single Mortality
            // group.
            Assert.Same(death, display[1].Subcategories.Single().DisplaySubcategoryGroups.Single().Records.Single());
            // No registry records are given, so every Registries subcategory has an empty group
            // list.
            Assert.All(display[2].Subcategories, s => Assert.Empty(s.DisplaySubcategoryGroups));
        }

        [Fact]
        public void RecordsSortByTimeUndatedFirstWithTheDayHeaderBeforeItsRecords()
        {
            var midnight = new DateTime(2020, 1, 2);
            var atMidnight = new GenericRecord { Time = midnight };
            var later = new GenericRecord { Time = midnight.AddHours(3) };
            var undated = new GenericRecord();
            var header = new DateRecord { Time = midnight };
            var list = new List<GenericRecord> { later, atMidnight, header, undated };

            // Sort uses GenericRecord's own ordering, not insertion order.
            list.Sort();

            // An undated record sorts first, and a DateRecord header with the same time as a
            // record comes before that record.
            Assert.Equal(new[] { undated, header, atMidnight, later }, list);

            var caseTime = new DateTime(2020, 1, 1, 7, 30, 0);
            var search = new GlobalSearchViewModel(new List<GenericRecord>(), caseTime);
            // caseTime is boxed as a DateTime? so reflection can match the method's nullable
            // parameter.
            var shown = (List<GenericRecord>)Call(search, "ConvertRecords", new List<GenericRecord> { later, atMidnight, undated }, (DateTime?)caseTime);
            // The four records are the undated one, a single day header for the day both dated
            // records share, and those two records.
            Assert.Equal(4, shown.Count);
            Assert.Same(undated, shown[0]);
            // The header's day is one day after the case day, which gives an offset of 1.
            Assert.Equal(1, ((DateRecord)shown[1]).SurgeryOffset);
            Assert.Equal(new GenericRecord[] { atMidnight, later }, shown.Skip(2));
        }

        [Fact]
        public void AllObservationsSearchMatchesTermsByValueConceptAndSourceVariable()
        {
            var rate = new PhysioRecord { Value = "80", Concepts = { new ConceptMetadata { MappedAs = HeartRate, OriginalVariableId = "hr1", OriginalVariableName = "Pulse" } } };
            var height = new PreopRecord { Value = "3000 ft", Concepts = { new ConceptMetadata { MappedAs = Height } } };
            var plain = new MortalityRecord { Value = "heart failure", Time = new DateTime(2020, 2, 1) };
            var search = new GlobalSearchViewModel(new List<GenericRecord> { rate, height, plain }, new DateTime(2020, 1, 1));
            // The search text is written straight to the private field, and SearchRecords is then
            // called explicitly.
            var field = typeof(GlobalSearchViewModel).GetField("_searchString", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<string, List<GenericRecord>> find = terms =>
            {
                field.SetValue(search, terms);
                search.SearchRecords();
                // Day headers are dropped so only matching records are compared, and the
                // null-conditional keeps a null DisplayedRecords as null.
                return search.DisplayedRecords?.Where(r => !(r is DateRecord)).ToList();
            };

            // A bare term matches rate through its concept name Heart Rate and plain through its
            // value, but not height.
            Assert.Equal(new GenericRecord[] { rate, plain }, find("heart"));
            // The cyvavik: prefix limits the match to concepts, so plain, whose match is only in
            // its value, is left out.
            Assert.Equal(new GenericRecord[] { rate }, find("cyvavik:heart"));
            // Under cyvavik:, 3000 matches rate's concept id 3000 rather than height's value "3000
            // ft".
            Assert.Equal(new GenericRecord[] { rate }, find("cyvavik:3000"));
            // The prefix is case-insensitive, a space after the colon is allowed, and | separates
            // alternatives: hr matches the alias and height matches the concept name.
            Assert.Equal(new GenericRecord[] { rate, height }, find("CYVAVIK: hr | cyvavik:height"));
            // The value: prefix searches values only, so 3000 now finds height and not rate's
            // concept id.
            Assert.Equal(new GenericRecord[] { height }, find("value:3000"));
            // The aims: prefix searches the original variable: hr1 matches the id and puls matches
            // part of the name Pulse, with a comma between the terms.
            Assert.Equal(new GenericRecord[] { rate }, find("aims:hr1,aims:puls"));
            // hr is only part of the id hr1 and does not occur in Pulse, so an id has to match
            // whole.
            Assert.Empty(find("aims:hr"));
            // A search of whitespace only leaves DisplayedRecords null, not an empty list.
            Assert.Null(find("  "));
        }

        [Fact]
        public void FindCasesSendsEveryFilterAsAParameterWithOffFiltersAsNull()
        {
            var accessor = NewAccessor();
            var location = new CyvavikLocation { CyvavikLocationId = Guid.NewGuid(), LocationName = "   Main OR" };
            var vm = new FindCasesControlViewModel(accessor, null);

            // With no filter enabled, every parameter is sent with a DBNull value.
            Assert.All(vm.BuildSearchParameters(), p => Assert.Equal(DBNull.Value, p.Value));
            // TwoMonthsAgo is the first day of the current month moved back two months.
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-2), vm.TwoMonthsAgo);

            vm.ProcedureTextFilterEnabled = true;
            vm.ProcedureSearchTerm = " Knee Arthroplasty ";
            vm.AgeFilterEnabled = true;
            vm.AgeSearchStart = 18;
            vm.AgeSearchEnd = 90;
            vm.SurgeryDateFilterEnabled = true;
            // The 15:00 start is expected back as that day's midnight.
            vm.SurgeryDateSearchStart = new DateTime(2020, 1, 1, 15, 0, 0);
            // The end date is widened to the last tick of its day, that is, the next midnight
            // minus one tick.
            vm.SurgeryDateSearchEnd = new DateTime(2020, 1, 31);
            // This start date is set but its filter is never enabled, so it is sent as DBNull.
            vm.OpenedDateSearchStart = new DateTime(2020, 1, 1);
            vm.SelectedInstitution = accessor.InstitutionCache[0];
            vm.SelectedLocation = location;
            vm.SelectedLocationTag = new CyvavikLocationTag { Id = 3, Name = "Cardiac" };
            // A selection alone is not enough: the institution is sent only once its filter is
            // enabled.
            Assert.Equal(DBNull.Value, vm.BuildSearchParameters().Single(p => p.Key == "@CYVAVIK_Institution_ID").Value);
            vm.InstitutionFilterEnabled = true;
            vm.LocationFilterEnabled = true;
            // The registry filter is enabled with nothing selected, so the registry name is still
            // sent as DBNull.
            vm.RegistryFilterEnabled = true;
            var parameters = vm.BuildSearchParameters().ToDictionary(p => p.Key, p => p.Value);

            // The procedure term is sent with its surrounding spaces trimmed.
            Assert.Equal("Knee Arthroplasty", parameters["@ProcedureText"]);
            Assert.Equal(18, parameters["@AgeStart"]);
            Assert.Equal(90, parameters["@AgeEnd"]);
            Assert.Equal(new DateTime(2020, 1, 1), parameters["@SurgeryDateStart"]);
            Assert.Equal(new DateTime(2020, 2, 1).AddTicks(-1), parameters["@SurgeryDateEnd"]);
            Assert.Equal(DBNull.Value, parameters["@OpenedDateStart"]);
            Assert.Equal(7, parameters["@CYVAVIK_Institution_ID"]);
            Assert.Equal(location.CyvavikLocationId, parameters["@CYVAVIK_Location_ID"]);
            // The tag is selected but its filter is not yet enabled, so its parameter stays
            // DBNull.
            Assert.Equal(DBNull.Value, parameters["@CYVAVIK_Location_Tag_ID"]);
            Assert.Equal(DBNull.Value, parameters["@Registry_Name"]);

            vm.InstitutionFilterEnabled = false;
            vm.LocationTagFilterEnabled = true;
            parameters = vm.BuildSearchParameters().ToDictionary(p => p.Key, p => p.Value);
            Assert.Equal(DBNull.Value, parameters["@CYVAVIK_Institution_ID"]);
            // Enabling the tag filter sends the tag's Id of 3, and turning off the institution
            // filter returns that parameter to DBNull.
            Assert.Equal(3, parameters["@CYVAVIK_Location_Tag_ID"]);
        }

        [Fact]
        public void OpeningAFoundCaseOrACaseListRaisesTheRequest()
        {
            var vm = new FindCasesControlViewModel(NewAccessor(), null);
            var requested = new List<CaseSearchResult>();
            vm.CaseRequested += (s, e) => requested.Add(e.Case);

            // With no case selected, this call raises no request, so only the second call is
            // counted.
            vm.OpenSelectedCase();
            vm.SelectedCase = new CaseSearchResult { CyvavikCaseId = Guid.NewGuid() };
            vm.OpenSelectedCase();
            Assert.Equal(new[] { vm.SelectedCase }, requested);

            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var file = Path.GetTempFileName();
            try
            {
                // Blank lines are skipped, surrounding spaces are trimmed, and upper-case text
                // still parses to the same Guids.
                File.WriteAllLines(file, new[] { ids[0].ToString(), "", " " + ids[1].ToString().ToUpper() + " " });
                Assert.Equal(ids, FindCasesControlViewModel.ReadCaseList(file));
                File.WriteAllLines(file, new[] { ids[0].ToString(), "case 2" });
                // A line that is not a GUID makes the whole read fail rather than being skipped.
                Assert.Throws<FormatException>(() => FindCasesControlViewModel.ReadCaseList(file));
                File.WriteAllText(file, "");
                // An empty file is an error of its own, distinct from a bad line.
                Assert.Throws<InvalidDataException>(() => FindCasesControlViewModel.ReadCaseList(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LabGridHasAColumnPerTimeAndARowPerLabPaddedToTheColumns()
        {
            var accessor = NewAccessor();
            var chemistry = new CategoryConfig("Chemistry");
            // Each subcategory admits only the concepts listed in AllowedConcepts, so each of
            // these becomes one lab row.
            chemistry.Subcategories.Add(new SubcategoryConfig("Sodium") { AllowedConcepts = { Sodium } });
            chemistry.Subcategories.Add(new SubcategoryConfig("Potassium") { AllowedConcepts = { Potassium } });
            var blood = new CategoryConfig("Blood Gas");
            // pH lists no allowed concepts, so no record can land in it.
            blood.Subcategories.Add(new SubcategoryConfig("pH"));
            // The lab configuration is injected into the private cache that the lab view model
            // reads.
            typeof(DbAccessor).GetField("_labConfigCache", BindingFlags.NonPublic | BindingFlags.Instance)
                              .SetValue(accessor, new List<CategoryConfig> { chemistry, blood });

            var day1 = new DateTime(2020, 1, 1, 6, 0, 0);
            var day2 = new DateTime(2020, 1, 2, 6, 0, 0);
            Func<DateTime, CyvavikConcept, string, LabRecord> lab = (t, c, v) => new LabRecord { Time = t, Value = v, Concepts = { new ConceptMetadata { MappedAs = c } } };
            // The case time falls on day2, which decides which columns count as the date of
            // surgery.
            var model = new CaseModel(accessor) { CaseTime = new DateTime(2020, 1, 2, 12, 0, 0) };
            model.CaseRecords.AddRange(new GenericRecord[]
            {
                lab(day2, Sodium, "140"), lab(day1, Sodium, "138"), lab(day1, Sodium, "139"),
                lab(day2.AddHours(4), Potassium, "4.1"), new PhysioRecord { Time = day1 }
            });

            var vm = new LabControlViewmodel(accessor, model);

            // Columns are the distinct lab times in order: the two sodium values at day1 share one
            // column, giving three columns in all.
            Assert.Equal(new[] { day1, day2, day2.AddHours(4) }, vm.ColumnHeaders.Select(h => h.Time));
            Assert.Equal(new[] { false, true, true }, vm.ColumnHeaders.Select(h => h.IsDateOfSurgery));
            // Only the first column of each day shows its date, so the second column on day2 does
            // not.
            Assert.Equal(new[] { true, true, false }, vm.ColumnHeaders.Select(h => h.DisplayDate));
            // Time groups are per day, and each one holds that day's columns: 1 on day1 and 2 on
            // day2.
            Assert.Equal(new[] { 1, 2 }, vm.TimeGroups.Select(g => g.Values.Count));

            var rows = vm.LabGroups[0].Labs;
            // Of the two sodium values at day1, 138 fills the cell and 139 does not, and the row
            // is padded with null for the column where sodium has no value.
            Assert.Equal(new[] { "138", "140", null }, rows[0].Values.Select(v => v?.Value));
            // Potassium has a value only in the last column, so the earlier two are null.
            Assert.Equal(new[] { null, null, "4.1" }, rows[1].Values.Select(v => v?.Value));
            // Row shading alternates within the group, starting with the alternate colour.
            Assert.Equal(new[] { true, false }, rows.Select(r => r.UseAlternateRowColor));
            Assert.Empty(vm.LabGroups[1].Labs);
            // A group with no rows still gets its own alternate-colour flag.
            Assert.True(vm.LabGroups[1].UseAlternateRowColor);
        }
    }
}
