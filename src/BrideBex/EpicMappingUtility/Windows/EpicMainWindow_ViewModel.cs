using BrideBex.EpicMappingUtility.Data;
using BrideBex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideBex.EpicMappingUtility.Windows {
    /// <summary>
    /// Browses the published concepts by type and searches them by name.
    /// </summary>
    public class EpicMainWindow_ViewModel : NotificationObject {
        /// <summary>
        /// Type id of the "All" entry: no type filter
        /// </summary>
        public const int AllTypesId = -99;

        private readonly List<CyvavikConcept> _concepts;

        public List<CyvavikConceptType> ConceptTypes { get; private set; }

        CyvavikConceptType selectedConceptType;
        public CyvavikConceptType SelectedConceptType {
            get => selectedConceptType;
            set {
                selectedConceptType = value;
                RaisePropertyChanged("SelectedConceptType");
                UpdateDisplayedConcepts();
            }
        }

        string searchText;
        public string SearchText {
            get => searchText;
            set {
                searchText = value;
                RaisePropertyChanged("SearchText");
                UpdateDisplayedConcepts();
            }
        }

        List<CyvavikConcept> displayedConcepts;
        public List<CyvavikConcept> DisplayedConcepts {
            get => displayedConcepts;
            private set {
                displayedConcepts = value;
                RaisePropertyChanged("DisplayedConcepts");
            }
        }

        /// <param name="conceptTypes">Either list may be null when the feed held JSON null.</param>
        public EpicMainWindow_ViewModel(List<CyvavikConceptType> conceptTypes, List<CyvavikConcept> concepts) {
            _concepts = concepts ?? new List<CyvavikConcept>();
            ConceptTypes = new List<CyvavikConceptType> { new CyvavikConceptType { Id = AllTypesId, Name = "All" } };
            if (conceptTypes != null) ConceptTypes.AddRange(conceptTypes);
            SelectedConceptType = ConceptTypes[0];
        }

        private void UpdateDisplayedConcepts() {
            int typeId = selectedConceptType == null ? AllTypesId : selectedConceptType.Id;
            DisplayedConcepts = Search(_concepts, typeId, searchText);
        }

        /// <summary>
        /// Items of the given type (any type for AllTypesId) whose search field contains every word of the text, ignoring case.
        /// </summary>
        public static List<T> Search<T>(IEnumerable<T> items, int typeId, string text) where T : ISearchable {
            string[] words = (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return items.Where(i => typeId == AllTypesId || i.GetTypeId() == typeId)
                .Where(i => words.All(w => (i.GetSearchField() ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();
        }
    }
}
