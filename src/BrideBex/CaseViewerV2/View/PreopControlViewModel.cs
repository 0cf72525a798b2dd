/*
 * Two view models for the preop view. The runtime one stores the display categories it is given
 * plus the currently selected record, raising a change notification whenever either is set. The
 * design one builds a fixed tree of categories, subcategories and concept groupers filled with
 * sample preop records.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.Helpers;
using System.Collections.Generic;

namespace BrideBex.CaseViewerV2.View
{
    public class PreopControlViewModel : NotificationObject
    {
        private List<DisplayCategory> _categories;
        public List<DisplayCategory> Categories
        {
            get { return _categories; }
            set { _categories = value; RaisePropertyChanged("Categories"); }
        }

        private GenericRecord _selectedRecord;
        public GenericRecord SelectedRecord
        {
            get { return _selectedRecord; }
            set { _selectedRecord = value; RaisePropertyChanged("SelectedRecord"); }
        }

        /// <summary>
        /// The list reference is stored as given, so later changes to it by the caller show through
        /// Categories.
        /// </summary>
        public PreopControlViewModel(List<DisplayCategory> categories) {
            Categories = categories;
        }
    }

    /// <summary>
    /// Unlike the runtime view model it has no SelectedRecord, only Categories.
    /// </summary>
    public class PreopControlViewModelDesign : NotificationObject
    {
        private List<DisplayCategory> _categories;
        public List<DisplayCategory> Categories
        {
            get { return _categories; }
            set { _categories = value; RaisePropertyChanged("Categories"); }
        }

        public PreopControlViewModelDesign() {

            Categories = new List<DisplayCategory>();

            // Adding two categories: 
            Categories.Add(new DisplayCategory("Category 1"));
            // Only the first category gets subcategories, so the second one shows up empty.
            Categories.Add(new DisplayCategory("Category 2"));

            // Adding two subcategories to the first category:
            Categories[0].Subcategories.Add(new DisplaySubcategory("Sub 1.1"));
            Categories[0].Subcategories.Add(new DisplaySubcategory("Sub 1.2"));

            CyvavikConcept concept1 = new CyvavikConcept { Alias = "Foo"};
            CyvavikConcept concept2 = new CyvavikConcept { Alias = "Bar" };
            CyvavikConcept concept3 = new CyvavikConcept { Alias = "Baz" };

            // Each grouper is created for one concept and held through the base
            // DisplaySubCategoryGrouper type.
            DisplaySubCategoryGrouper grouper1_1 = new DisplaySubCategoryConceptGrouper(concept1);
            DisplaySubCategoryGrouper grouper1_2 = new DisplaySubCategoryConceptGrouper(concept2);
            DisplaySubCategoryGrouper grouper2_1 = new DisplaySubCategoryConceptGrouper(concept3);

            grouper1_1.Records = new List<GenericRecord> { new PreopRecord { Value = "Hello" }, new PreopRecord { Value = "World" } };
            // The "123" record alone carries concept metadata, so the sample has a record with
            // metadata next to ones without it.
            grouper1_2.Records = new List<GenericRecord> { new PreopRecord { Value = "123", Concepts = new List<ConceptMetadata> { new ConceptMetadata { OriginalVariableId = "Hello"} } }, new PreopRecord { Value = "456" }, new PreopRecord { Value = "789" } } ;
            grouper2_1.Records = new List<GenericRecord> { new PreopRecord { Value = "ABC" }, new PreopRecord { Value = "DEF" } };

            // Resulting tree: Category 1 holds Sub 1.1 with Foo (2 records) and Bar (3 records)
            // and Sub 1.2 with Baz (2 records), while Category 2 holds nothing.
            Categories[0].Subcategories[0].DisplaySubcategoryGroups.Add(grouper1_1);
            Categories[0].Subcategories[0].DisplaySubcategoryGroups.Add(grouper1_2);
            Categories[0].Subcategories[1].DisplaySubcategoryGroups.Add(grouper2_1);

        }

    }
}
