using System;
using System.Collections.Generic;

namespace BrideBex.CaseViewerV2.Model
{
    /// <summary>
    /// One chart section and the concepts charted in it.
    /// </summary>
    public class ChartConfig
    {
        public ChartConfig(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<CyvavikConcept> AllowedConcepts { get; set; } = new List<CyvavikConcept>();
    }

    public class ChartConfigDbRow : IComparable<ChartConfigDbRow>
    {
        [ColumnMapping("Category_Name")]
        public string CategoryName { get; set; }

        [ColumnMapping("CYVAVIK_Concept_ID")]
        public int CyvavikConceptId { get; set; }

        public int CompareTo(ChartConfigDbRow other)
        {
            return string.Compare(CategoryName, other.CategoryName, StringComparison.Ordinal);
        }
    }

    public class CategoryConfigRow : IComparable<CategoryConfigRow>
    {
        [ColumnMapping("Category_Name")]
        public string CategoryName { get; set; }

        [ColumnMapping("Subcategory_Name")]
        public string SubcategoryName { get; set; }

        [ColumnMapping("CYVAVIK_Concept_ID")]
        public int CyvavikConceptId { get; set; }

        /// <summary>
        /// By category, then subcategory.
        /// </summary>
        public int CompareTo(CategoryConfigRow other)
        {
            int result = string.Compare(CategoryName, other.CategoryName, StringComparison.Ordinal);
            return result != 0 ? result : string.Compare(SubcategoryName, other.SubcategoryName, StringComparison.Ordinal);
        }
    }

    public class CategoryConfig
    {
        public CategoryConfig(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<SubcategoryConfig> Subcategories { get; set; } = new List<SubcategoryConfig>();
    }

    /// <summary>
    /// Records join a subcategory by their first concept or by their type.
    /// </summary>
    public class SubcategoryConfig
    {
        public SubcategoryConfig(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<CyvavikConcept> AllowedConcepts { get; set; } = new List<CyvavikConcept>();

        public List<Type> AllowedTypes { get; set; } = new List<Type>();
    }

    public class DisplayCategory
    {
        public DisplayCategory(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<DisplaySubcategory> Subcategories { get; set; } = new List<DisplaySubcategory>();
    }

    public class DisplaySubcategory
    {
        public DisplaySubcategory(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<DisplaySubCategoryGrouper> DisplaySubcategoryGroups { get; set; } = new List<DisplaySubCategoryGrouper>();
    }

    public class DisplaySubCategoryGrouper
    {
        public string Name { get; set; }

        public List<GenericRecord> Records { get; set; } = new List<GenericRecord>();
    }

    /// <summary>
    /// A group of the records of one concept, named by its alias, or its name when it has none.
    /// </summary>
    public class DisplaySubCategoryConceptGrouper : DisplaySubCategoryGrouper
    {
        public DisplaySubCategoryConceptGrouper(CyvavikConcept concept)
        {
            Concept = concept;
            Name = concept.Alias ?? concept.ConceptName;
        }

        public CyvavikConcept Concept { get; set; }
    }
}
