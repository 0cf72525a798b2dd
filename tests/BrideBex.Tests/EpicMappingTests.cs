/*
 * Checks that the JSON concept-type and concept feeds deserialize into lists of CyvavikConceptType
 * and CyvavikConcept. It also checks that EpicMainWindow_ViewModel builds a browser from those
 * lists: a type list headed by an "All" entry, filtering by the selected type, and a
 * case-insensitive search that needs every word. Each test builds fresh objects from the two
 * constant feeds through ReadFeed, so the tests share no state.
 */
using BrideBex.EpicMappingUtility;
using BrideBex.EpicMappingUtility.Windows;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Xunit;

namespace BrideBex.Tests
{
    public class EpicMappingTests
    {
        const string TypesJson = "[{\"Id\":1,\"Name\":\"Medications\"},{\"Id\":2,\"Name\":\"Procedures\"}]";
        /// <summary>
        /// The first concept has a Definition, the second sets it to null and the third omits it;
        /// the first test expects null for the omitted one.
        /// </summary>
        const string ConceptsJson = "[" +
            "{\"Id\":10,\"Name\":\"Propofol Bolus\",\"TypeId\":1,\"TypeName\":\"Medications\",\"Definition\":\"IV bolus\"}," +
            "{\"Id\":11,\"Name\":\"Propofol Infusion\",\"TypeId\":1,\"TypeName\":\"Medications\",\"Definition\":null}," +
            "{\"Id\":20,\"Name\":\"Arterial Line Placement\",\"TypeId\":2,\"TypeName\":\"Procedures\"}]";

        // As the launcher reads each feed (SuiteMainWindow.GetCurrentCyvavikConcept(Type)s).
        static List<T> ReadFeed<T>(string json)
        {
            // The serializer reads directly from the UTF-8 bytes of the literal, and the JSON
            // literal null becomes a null list rather than an empty one.
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (List<T>)new DataContractJsonSerializer(typeof(List<T>)).ReadObject(stream);
        }

        [Fact]
        public void FeedsAreReadIntoConceptTypesAndConcepts()
        {
            List<CyvavikConceptType> types = ReadFeed<CyvavikConceptType>(TypesJson);
            Assert.Equal(new[] { 1, 2 }, types.Select(t => t.Id));
            Assert.Equal("Procedures", types[1].Name);

            List<CyvavikConcept> concepts = ReadFeed<CyvavikConcept>(ConceptsJson);
            Assert.Equal(3, concepts.Count);
            CyvavikConcept bolus = concepts[0];
            Assert.Equal(10, bolus.Id);
            Assert.Equal("Medications", bolus.TypeName);
            Assert.Equal("IV bolus", bolus.Definition);
            // GetTypeId and GetSearchField are expected to return TypeId and Name, so a concept is
            // searched by its name alone.
            Assert.Equal(1, bolus.GetTypeId());
            Assert.Equal("Propofol Bolus", bolus.GetSearchField());
            Assert.Null(concepts[2].Definition);

            // A JSON null feed gives a null list (the window takes it as empty).
            Assert.Null(ReadFeed<CyvavikConcept>("null"));
        }

        [Fact]
        public void ConceptsAreBrowsedByTypeAndSearchedByEveryWordIgnoringCase()
        {
            var vm = new EpicMainWindow_ViewModel(ReadFeed<CyvavikConceptType>(TypesJson), ReadFeed<CyvavikConcept>(ConceptsJson));
            Assert.Equal(new[] { "All", "Medications", "Procedures" }, vm.ConceptTypes.Select(t => t.Name));
            // With no type chosen, all three concepts appear in feed order.
            Assert.Equal(new[] { 10, 11, 20 }, vm.DisplayedConcepts.Select(c => c.Id));

            // Index 2 is Procedures because index 0 is the added All entry, so only concept 20
            // remains.
            vm.SelectedConceptType = vm.ConceptTypes[2];
            Assert.Equal(new[] { 20 }, vm.DisplayedConcepts.Select(c => c.Id));

            vm.SelectedConceptType = vm.ConceptTypes[1];
            // Mixed case and a double space still find only 11: both words must occur, in any
            // order, and Propofol Bolus (10) lacks infusion.
            vm.SearchText = "infUSION  propofol";
            Assert.Equal(new[] { 11 }, vm.DisplayedConcepts.Select(c => c.Id));

            vm.SearchText = "line";
            // The type filter and the search combine: line matches only concept 20, which is not a
            // medication.
            Assert.Empty(vm.DisplayedConcepts);

            vm.SelectedConceptType = vm.ConceptTypes[0];
            // Choosing All keeps the search text, so the same search now finds 20.
            Assert.Equal(new[] { 20 }, vm.DisplayedConcepts.Select(c => c.Id));
        }

        [Fact]
        public void NullFeedsOpenAnEmptyBrowser()
        {
            var vm = new EpicMainWindow_ViewModel(null, null);
            Assert.Equal("All", vm.ConceptTypes.Single().Name);
            Assert.Empty(vm.DisplayedConcepts);
        }
    }
}
