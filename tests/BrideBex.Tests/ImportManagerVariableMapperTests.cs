/*
 * Covers the variable mapper's logic. It tests GenericSearch's scored and boolean query syntax,
 * VariableSearchEngine's filtering of source variables and concepts, and the workbook round trip
 * through ConfigurationExcelAccessor. The static fixtures are shared by all tests: one instance
 * with two organizations, two mapping types allowing concept types 10 and 20, and one concept. The
 * unmapped, excluded and skipped sentinel concepts come from a ConfigurationDbAccessor that is
 * never opened. The workbook test checks that these sentinels are the same objects whichever
 * accessor supplies them.
 */
using ImportManagerVariableMapper.Data;
using ImportManagerVariableMapper.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BrideBex.Tests
{
    public class ImportManagerVariableMapperTests
    {
        // The constructor stores the connection string only; the sentinels it exposes are shared.
        private static readonly ConfigurationDbAccessor Db = new ConfigurationDbAccessor("Data Source=nowhere");

        private static readonly SourceInstance Instance = new SourceInstance { Id = 7, Name = "Main" };
        private static readonly SourceOrganization North = new SourceOrganization { Instance = Instance, Id = "n", Name = "North Clinic" };
        private static readonly SourceOrganization South = new SourceOrganization { Instance = Instance, Id = "s", Name = "South" };
        /// <summary>
        /// Vitals allows only concept type 10 and Meds only type 20; concept filtering by mapping
        /// type goes by these lists.
        /// </summary>
        private static readonly MappingType Vitals = new MappingType { Id = 1, Name = "Vitals", AllowedCyvavikConceptTypes = new List<int> { 10 } };
        private static readonly MappingType Meds = new MappingType { Id = 2, Name = "Medications", AllowedCyvavikConceptTypes = new List<int> { 20 } };
        /// <summary>
        /// HeartRate has type 10, so it is allowed under Vitals.
        /// </summary>
        private static readonly CyvavikConcept HeartRate = new CyvavikConcept { Id = 3, Name = "Heart rate", TypeId = 10 };

        private static SourceVariable Variable(SourceOrganization org, MappingType type, string id, string name, int count, CyvavikConcept mappedAs)
        {
            return new SourceVariable { Organization = org, Type = type, SourceSystem = "EHR", Id = id, Name = name, Count = count, MappedAs = mappedAs };
        }

        private static List<ISearchable> Concepts(params string[] names)
        {
            // The ids are 1-based positions in the name list, and every concept gets type 10.
            return names.Select((n, i) => (ISearchable)new CyvavikConcept { Id = i + 1, Name = n, TypeId = 10 }).ToList();
        }

        private static string[] Ids(IEnumerable<ISearchable> rows)
        {
            // GetSearchId gives the string ids the asserts compare, for example "1" for the first
            // name.
            return rows.Select(x => x.GetSearchId()).ToArray();
        }

        [Fact]
        public void GenericSearchHonoursTermsExclusionsPhrasesIdsAndMappedPrefixes()
        {
            List<ISearchable> concepts = Concepts("Systolic Blood Pressure", "Diastolic blood pressure", "Heart rate", "Blood loss");

            // Scored: more matched terms rank first, rows matching nothing are dropped.
            Assert.Equal(new[] { "1", "2", "4" }, Ids(GenericSearch.Search(concepts, "blood PRESSURE")));
            // A minus term drops any row containing it, so the systolic concept (1) goes while
            // blood loss (4) stays as a match on blood.
            Assert.Equal(new[] { "2", "4" }, Ids(GenericSearch.Search(concepts, "blood -systolic")));
            // Quoted words match only as a phrase, so blood loss no longer matches.
            Assert.Equal(new[] { "1", "2" }, Ids(GenericSearch.Search(concepts, "\"blood pressure\"")));
            // id: matches the search id exactly.
            Assert.Equal(new[] { "3" }, Ids(GenericSearch.Search(concepts, "id:3")));
            // A blank query returns the very list that was passed in, not a copy.
            Assert.Same(concepts, GenericSearch.Search(concepts, "  "));

            // Boolean: every term must match, and excluded ids are left out.
            Assert.Equal(new[] { "1", "2" }, Ids(GenericSearch.Search(concepts, "blood pressure", false)));
            // A minus before id: removes that id, and blood loss (4) stays because boolean mode
            // needs only blood here.
            Assert.Equal(new[] { "1", "4" }, Ids(GenericSearch.Search(concepts, "blood -id:2", false)));

            // mapped: searches the concept a variable is mapped as.
            var variables = new List<ISearchable> { Variable(North, Vitals, "V1", "Pulse", 1, HeartRate), Variable(North, Vitals, "V2", "Pulse 2", 1, Db.UnmappedConcept) };
            // Only V1 is mapped as HeartRate, whose name contains heart.
            Assert.Equal(new[] { "V1" }, Ids(GenericSearch.Search(variables, "mapped:heart")));

            // Words, letter-digit runs such as CallMyField23 and each punctuation mark become
            // separate pieces, and the spaces are dropped.
            Assert.Equal(new[] { "Lab", "'", "s", "CallMyField23", ",", "do222re" }, GenericSearch.ParseStringIntoPieces("Lab's CallMyField23,do222re"));
            // Scrubbing lowercases, splits at the hyphen, and drops words such as The and for.
            Assert.Equal("blood pressure adults", GenericSearch.ScrubAutoSearchString("The Blood-Pressure for Adults"));
            // A whitespace-only string gives null rather than an empty string.
            Assert.Null(GenericSearch.ScrubAutoSearchString(" "));
        }

        [Fact]
        public void SourceVariablesFilterByDisplayModeOrganizationAndConceptType_AndMergeAcrossOrganizations()
        {
            SourceVariable northPulse = Variable(North, Vitals, "V1", "Heart Rate", 4, HeartRate);
            SourceVariable southPulse = Variable(South, Vitals, "V1", "Heart Rate", 7, HeartRate);
            SourceVariable temp = Variable(North, Vitals, "V2", "Temp", 5, Db.UnmappedConcept);
            // temp is both unmapped and premapped, so it appears under UnmappedOnly and
            // PremappedOnly alike.
            temp.IsPremapped = true;
            var all = new List<SourceVariable>
            {
                northPulse, southPulse, temp,
                Variable(North, Vitals, "V3", "Junk", 2, Db.ExcludedConcept),
                Variable(North, Vitals, "V4", "Later", 1, Db.SkippedConcept),
                Variable(North, Meds, "V5", "Aspirin", 9, Db.UnmappedConcept)
            };
            var engine = new VariableSearchEngine(all, new List<CyvavikConcept> { HeartRate }, null, null);
            Func<SourceOrganization, DisplayMode, string, CyvavikConceptType, string[]> filter = (org, mode, search, conceptType) =>
                engine.FilterSourceVariables(Instance, org, Vitals, mode, search, conceptType).Select(x => x.Id).ToArray();

            // Rows come out by Count, largest first (5, 4, 2, 1); V5 is a Meds variable and
            // South's V1 belongs to another organization, so both are left out.
            Assert.Equal(new[] { "V2", "V1", "V3", "V4" }, filter(North, DisplayMode.All, null, null));
            Assert.Equal(new[] { "V2" }, filter(North, DisplayMode.UnmappedOnly, null, null));
            // A skipped variable counts as mapped, but an excluded one does not.
            Assert.Equal(new[] { "V1", "V4" }, filter(North, DisplayMode.MappedOnly, null, null));
            Assert.Equal(new[] { "V3" }, filter(North, DisplayMode.ExcludedOnly, null, null));
            Assert.Equal(new[] { "V4" }, filter(North, DisplayMode.SkippedOnly, null, null));
            Assert.Equal(new[] { "V2" }, filter(North, DisplayMode.PremappedOnly, null, null));
            // A concept type keeps only variables mapped to a concept of that type, so the
            // sentinel-mapped ones drop out.
            Assert.Equal(new[] { "V1" }, filter(North, DisplayMode.All, null, new CyvavikConceptType { Id = 10 }));
            // An unknown type id such as -99 filters nothing out.
            Assert.Equal(new[] { "V2", "V1", "V3", "V4" }, filter(North, DisplayMode.All, null, new CyvavikConceptType { Id = -99 }));
            // The search text is matched against the variables, here the name Heart Rate.
            Assert.Equal(new[] { "V1" }, filter(North, DisplayMode.All, "heart", null));

            // The organization id All with instance -1 means every organization, so South's V1
            // (count 7) now leads.
            var allOrgs = new SourceOrganization { Id = "All", Instance = new SourceInstance { Id = -1 } };
            Assert.Equal(new[] { "V1", "V2", "V1", "V3", "V4" }, filter(allOrgs, DisplayMode.All, null, null));

            // All (Merged) folds variables sharing an id across organizations into one
            // SourceVariableMerged.
            var merged = new SourceOrganization { Id = "All (Merged)", Instance = new SourceInstance { Id = -1 } };
            List<SourceVariable> rows = engine.FilterSourceVariables(Instance, merged, Vitals, DisplayMode.All, null, null);
            var pulse = Assert.IsType<SourceVariableMerged>(rows[0]);
            // The counts add up, 4 + 7 = 11, and the four rows are the merged V1 with V2, V3 and
            // V4.
            Assert.Equal(11, pulse.Count);
            Assert.Equal(4, rows.Count);
            // Mapping the merged row maps each organization's variable.
            pulse.MappedAs = Db.SkippedConcept;
            Assert.Same(Db.SkippedConcept, northPulse.MappedAs);
            Assert.Same(Db.SkippedConcept, southPulse.MappedAs);
        }

        [Fact]
        public void ConceptsFilterByAllowedTypesAndExpandAliasesBothWays()
        {
            var concepts = new List<CyvavikConcept>
            {
                new CyvavikConcept { Id = 1, Name = "Blood pressure, systolic", TypeId = 10 },
                new CyvavikConcept { Id = 3, Name = "Heart rate", TypeId = 10 },
                new CyvavikConcept { Id = 5, Name = "Fetal heart rate", TypeId = 20 },
                new CyvavikConcept { Id = 6, Name = "NIBP cuff", TypeId = 10 },
                new CyvavikConcept { Id = 7, Name = "Cardiopulmonary bypass start", TypeId = 10 }
            };
            var engine = new VariableSearchEngine(new List<SourceVariable>(), concepts, null, null);
            Func<MappingType, string, int[]> filter = (type, search) => engine.FilterCyvavikConcepts(type, search).Select(x => x.Id).ToArray();

            // The first search, with no mapping type, looks through every concept.
            Assert.Equal(new[] { 3, 5 }, filter(null, "heart rate"));
            // bp finds NIBP cuff (6) first and also the blood pressure concept (1).
            Assert.Equal(new[] { 6, 1 }, filter(Vitals, "bp"));
            // Searching the long form ranks 1 first and still finds 6, so the expansion works in
            // both directions.
            Assert.Equal(new[] { 1, 6 }, filter(Vitals, "blood pressure"));
            // cpb finds the cardiopulmonary bypass concept by expansion as well.
            Assert.Equal(new[] { 7 }, filter(Vitals, "cpb"));
            // Under Vitals, the type-20 fetal heart rate concept is left out.
            Assert.Equal(new[] { 3 }, filter(Vitals, "heart rate"));
            // With no search, every allowed concept is listed in id order.
            Assert.Equal(new[] { 1, 3, 6, 7 }, filter(Vitals, null));
        }

        [Fact]
        public void WorkbookWrittenBySaveToNewSpreadsheetIsReadBackWithSharedObjects()
        {
            SourceVariable northPulse = Variable(North, Vitals, "V1", "Heart Rate", 4, HeartRate);
            // The merged row wraps North's variable and then gets South's, so three list entries
            // come back as four rows.
            var mergedPulse = new SourceVariableMerged(northPulse);
            mergedPulse.Add(Variable(South, Vitals, "V1", "Heart Rate", 7, HeartRate));
            var exported = new List<SourceVariable>
            {
                mergedPulse,
                Variable(North, Vitals, "V2", "Temp", 5, Db.UnmappedConcept),
                Variable(South, Meds, "M1", "Aspirin", 9, Db.ExcludedConcept)
            };
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                // SaveToNewSpreadsheet is static and creates the file at path.
                ConfigurationExcelAccessor.SaveToNewSpreadsheet(exported, path);

                var workbook = new ConfigurationExcelAccessor("Data Source=nowhere", path);
                // Mapping types come from the database; give the accessor its loaded list.
                var types = new List<MappingType> { Vitals, Meds };
                // The field is private to the base class, so it is set by reflection; read-back
                // variables can then resolve to Vitals and Meds, as the Same asserts check.
                typeof(BaseConfigurationAccessor).GetField("_mappingTypes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(workbook, types);

                List<SourceOrganization> orgs = workbook.GetAvailableOrganizations();
                Assert.Equal(new[] { "North Clinic", "South" }, orgs.Select(x => x.Name).OrderBy(x => x).ToArray());
                // Both organizations share one instance object, id 7, rebuilt from the sheet.
                Assert.Same(orgs[0].Instance, orgs[1].Instance);
                Assert.Equal(7, orgs[0].Instance.Id);

                List<SourceVariable> read = workbook.GetSourceVariables();
                Assert.Equal(4, read.Count);
                SourceVariable southPulse = read.Single(x => x.Id == "V1" && x.Organization.Name == "South");
                SourceVariable north = read.Single(x => x.Id == "V1" && x.Organization.Name == "North Clinic");
                Assert.Equal(7, southPulse.Count);
                Assert.Equal("Heart Rate", southPulse.Name);
                Assert.Equal("EHR", southPulse.SourceSystem);
                Assert.Same(Vitals, southPulse.Type);
                Assert.Same(orgs.Single(x => x.Name == "South"), southPulse.Organization);
                Assert.Equal("Heart rate", southPulse.MappedAs.Name);
                // Variables mapped to the same concept share one concept object after reading.
                Assert.Same(southPulse.MappedAs, north.MappedAs);
                Assert.False(southPulse.ImportEnabled);
                // Sentinels read back are the very objects every accessor hands out.
                Assert.Same(Db.UnmappedConcept, read.Single(x => x.Id == "V2").MappedAs);
                Assert.Same(workbook.ExcludedConcept, read.Single(x => x.Id == "M1").MappedAs);
                Assert.Same(Db.ExcludedConcept, workbook.ExcludedConcept);
                Assert.Same(Meds, read.Single(x => x.Id == "M1").Type);
            }
            finally
            {
                // The temporary workbook is deleted even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
