using ImportManagerVariableMapper.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ImportManagerVariableMapper.Logic
{
    /// <summary>
    /// Searches source variables and concepts. Each filter method remembers its last filter
    /// arguments and the list they produced, and rebuilds that list only when an argument changes.
    /// </summary>
    public class VariableSearchEngine
    {

        List<SourceVariable> _sourceVariables;
        List<CyvavikConcept> _cyvavikConcepts;
        List<KeyValuePair<string, string>> _searchAliases;
        Dictionary<MappingType, List<String>> _searchExclusions;

        public List<SourceVariable> SourceVariables
        {
            get
            {
                return _sourceVariables;
            }
        }
        /// <summary>
        /// Initializes the class with variables, concepts, and search parameters
        /// </summary>
        /// <param name="sourceVariables"></param>
        /// <param name="cyvavikConcepts"></param>
        /// <param name="searchAliases"></param>
        /// <param name="searchExclusions"></param>
        public VariableSearchEngine(List<SourceVariable> sourceVariables,
            List<CyvavikConcept> cyvavikConcepts,
            Dictionary<string, List<string>> searchAliases,
            Dictionary<MappingType, List<String>> searchExclusions)
        {
            this._sourceVariables = sourceVariables;
            this._cyvavikConcepts = cyvavikConcepts;

            //Search aliases
            this._searchAliases = new List<KeyValuePair<string, string>>();
            _searchAliases.Add(new KeyValuePair<string, string>("bp", "blood pressure"));
            _searchAliases.Add(new KeyValuePair<string, string>("sys", "systolic"));
            _searchAliases.Add(new KeyValuePair<string, string>("dias", "diastolic"));
            _searchAliases.Add(new KeyValuePair<string, string>("prbc", "packed red blood cells"));
            _searchAliases.Add(new KeyValuePair<string, string>("ffp", "fresh frozen plasma"));
            _searchAliases.Add(new KeyValuePair<string, string>("plt", "platelets"));
            _searchAliases.Add(new KeyValuePair<string, string>("cryoprecipitate", "cryo"));
            _searchAliases.Add(new KeyValuePair<string, string>("neuraxial", "spinal"));
            _searchAliases.Add(new KeyValuePair<string, string>("neuraxial", "epidural"));
            _searchAliases.Add(new KeyValuePair<string, string>("pnb", "block"));
            _searchAliases.Add(new KeyValuePair<string, string>("pnb", "regional"));
            _searchAliases.Add(new KeyValuePair<string, string>("sirs", "systemic inflammatory response syndrome"));
            _searchAliases.Add(new KeyValuePair<string, string>("is", "incentive spirometer"));
            _searchAliases.Add(new KeyValuePair<string, string>("ett", "endotracheal tube"));
            _searchAliases.Add(new KeyValuePair<string, string>("nibp", "noninvasive blood pressure"));
            _searchAliases.Add(new KeyValuePair<string, string>("lma", "laryngeal mask airway"));
            _searchAliases.Add(new KeyValuePair<string, string>("bair hugger", "convective warmer"));
            _searchAliases.Add(new KeyValuePair<string, string>("forced air warmer", "convective warmer"));
            _searchAliases.Add(new KeyValuePair<string, string>("fhr", "fetal heart rate"));
            _searchAliases.Add(new KeyValuePair<string, string>("cpb", "cardiopulmonary bypass"));
            _searchAliases.Add(new KeyValuePair<string, string>("hr", "heart rate"));
            _searchAliases.Add(new KeyValuePair<string, string>("rr", "respiratory rate"));
            _searchAliases.Add(new KeyValuePair<string, string>("egd", "esophagogastroduodenoscopy"));
            _searchAliases.Add(new KeyValuePair<string, string>("o2", "oxygen"));
            _searchAliases.Add(new KeyValuePair<string, string>("nmb", "neuromuscular blockade"));
            _searchAliases.Add(new KeyValuePair<string, string>("ponv", "nausea"));
            _searchAliases.Add(new KeyValuePair<string, string>("ponv", "vomit"));
            _searchAliases.Add(new KeyValuePair<string, string>("vomit", "emesis"));
            _searchAliases.Add(new KeyValuePair<string, string>("ponv","emesis"));
            _searchAliases.Add(new KeyValuePair<string, string>("saline", "sodium chloride"));
            _searchAliases.Add(new KeyValuePair<string, string>("lr", "lactated ringer"));
            _searchAliases.Add(new KeyValuePair<string, string>("ns", "saline"));
            _searchAliases.Add(new KeyValuePair<string, string>("ebl", "blood loss"));
            _searchAliases.Add(new KeyValuePair<string, string>("tof","train of four"));
            _searchAliases.Add(new KeyValuePair<string, string>("flacc", "pain"));
            _searchAliases.Add(new KeyValuePair<string, string>("peep", "positive end expiratory pressure"));

            
            // The pairs are copied before the loop because adding to the list being enumerated
            // would throw. Afterwards every alias works both ways, so "bp" finds "blood pressure"
            // and "blood pressure" finds "bp".
            List<KeyValuePair<string, string>> aliasIntermediateList = _searchAliases.ToList();
            foreach(KeyValuePair<string,string> kvp in aliasIntermediateList)
            {
                _searchAliases.Add(new KeyValuePair<string, string>(kvp.Value, kvp.Key));

            }

            this._searchExclusions = searchExclusions;

            _intermediateVariableCache = new List<SourceVariable>();
            _intermediateConceptsCache = new List<CyvavikConcept>();
        }

        /// <summary>
        /// Given a target concept type and a search string, returns the matching concepts
        /// </summary>
        /// <param name="type">The target concept type</param>
        /// <param name="searchString">The search parameters</param>
        /// <returns>A filtered list of concepts that could be mapped to the target type, given search parameters</returns>
        public List<CyvavikConcept> FilterCyvavikConcepts(MappingType type, string searchString)
        {
            UpdateConceptCache(type);

            // Copied into a List<ISearchable> because GenericSearch.Search takes that type and
            // List<T> is not covariant.
            List<ISearchable> intermediateList = new List<ISearchable>(_intermediateConceptsCache);

            List<CyvavikConcept> initialResult = GenericSearch.Search(intermediateList, searchString, true).Cast<CyvavikConcept>().ToList();


            // A null search string skips alias expansion.
            if (searchString != null)
            {
                foreach (KeyValuePair<string, string> kvp in _searchAliases)
                {
                    // The key must stand alone, bounded by a character other than a lowercase
                    // letter or by either end of the string. Matching is case-sensitive and the
                    // key is inserted unescaped, so keys must be lowercase and free of regex
                    // metacharacters. For example "sys bp" matches both "sys" and "bp", while
                    // "bpm" matches neither.
                    Regex reg = new Regex("([^a-z]|^)" + kvp.Key + "([^a-z]|$)");

                    if (reg.Match(searchString).Success)
                    {
                        // Alias hits only add to the results; they never remove a concept found by
                        // the plain search.
                        List<CyvavikConcept> aliasResult = GenericSearch.Search(intermediateList, kvp.Value, false).Cast<CyvavikConcept>().ToList();
                        // Both lists hold objects from the same cached list, so a concept found by
                        // the plain search and by several aliases appears once, with the plain
                        // results first.
                        initialResult = initialResult.Union(aliasResult).ToList();
                    }
                }
            }

            return initialResult;
        }

        private List<CyvavikConcept> _intermediateConceptsCache;
        private MappingType _lastMappingTypeConcepts = null;
        private bool _conceptCacheBuilt = false;
        /// <summary>
        /// Updates the cache of concepts to limit the concepts that are searched against
        /// </summary>
        /// <param name="type">The target variable type</param>
        private void UpdateConceptCache(MappingType type)
        {
            //Update the cache if the mapping type request doesn't match what we have in cache 
            if (_conceptCacheBuilt && _lastMappingTypeConcepts == type)
                return; //No changes to cache, use cache
            // The cache is keyed on the MappingType reference; passing the same object again
            // reuses the list built last time.
            _lastMappingTypeConcepts = type;
            _conceptCacheBuilt = true;

            // Rebuilt from a copy so removals never touch _cyvavikConcepts. The loop runs
            // backwards for the same reason as in the variable cache. A null type keeps every
            // concept.
            _intermediateConceptsCache = new List<CyvavikConcept>(_cyvavikConcepts);

            //Remove all concepts that don't match the type request
            for (int i = (_intermediateConceptsCache.Count - 1); i >= 0; i--)
            {
                if (type != null && !type.AllowedCyvavikConceptTypes.Contains(_intermediateConceptsCache[i].TypeId))
                {
                    _intermediateConceptsCache.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Given a source instance, organization, mapping type, display mode, and search string returns the appropriate list of source variables
        /// </summary>
        /// <param name="instance">The source instance</param>
        /// <param name="organization">The source organization</param>
        /// <param name="type">The desired mapping type</param>
        /// <param name="mode">The display mode</param>
        /// <param name="searchString">The string to filter variable names by</param>
        /// <param name="conceptType">The desired concept type</param>
        /// <returns>A sorted list of source variables</returns>
        public List<SourceVariable> FilterSourceVariables(SourceInstance instance, SourceOrganization organization, MappingType type, DisplayMode mode, string searchString, CyvavikConceptType conceptType)
        {
            UpdateVariableCache(instance, organization, type, mode, conceptType);

            List<ISearchable> intermediateSearchableList = new List<ISearchable>(_intermediateVariableCache);

            List<ISearchable> intermediateList = GenericSearch.Search(intermediateSearchableList, searchString, true);
            return intermediateList.Cast<SourceVariable>().ToList<SourceVariable>();
        }

        private SourceOrganization _lastOrganizationVariables;
        private MappingType _lastMappingTypeVariables = null;
        private DisplayMode _lastDisplayModeVariables;
        private CyvavikConceptType _lastConceptType = null;
        private List<SourceVariable> _intermediateVariableCache;
        /// <summary>
        /// Given filters, updates the intermediate variable list
        /// </summary>
        /// <param name="instance">The source instance</param>
        /// <param name="organization">The source organization</param>
        /// <param name="type">The mapping type</param>
        /// <param name="mode">The display mode</param>
        /// <param name="conceptType">The concept type</param>
        private void UpdateVariableCache(SourceInstance instance, SourceOrganization organization, MappingType type, DisplayMode mode, CyvavikConceptType conceptType)
        {
            //Update the cache if the organization, type, displaymode, or cyvavik concept type request doesn't match what we have in cache 
            if (_lastOrganizationVariables == organization && _lastMappingTypeVariables == type && _lastDisplayModeVariables == mode && _lastConceptType == conceptType)
                return; //No changes to cache, use cache
            // Organization, mapping type and concept type are compared by reference, so an equal
            // but separately created object forces a rebuild.
            _lastOrganizationVariables = organization;
            _lastMappingTypeVariables = type;
            _lastDisplayModeVariables = mode;
            _lastConceptType = conceptType;

            // A fresh copy on each rebuild keeps removals out of _sourceVariables. The loop below
            // runs backwards so that RemoveAt never shifts an item that has not yet been checked.
            _intermediateVariableCache = new List<SourceVariable>(_sourceVariables);

            //The mapped...excluded...variables are determined by the organization and the type of variables to display
            //Process: 
            //  -First select the organization and type (this is a management directive)
            //  -Then go though all selected variables and remove all variables with a concept that does not match the concept type

            for (int i = (_intermediateVariableCache.Count - 1); i >= 0; i--)
            {
                // A variable is dropped if any clause holds. The ids "All" and "All (Merged)" turn
                // off the organization check, but the instance must still match. Excluded (-1) and
                // skipped (-2) variables count as mapped, so UnmappedOnly drops them and
                // MappedOnly keeps skipped ones. Every clause reading IsMapped, IsExcluded or
                // IsSkipped needs MappedAs to be non-null.
                if (_intermediateVariableCache[i].Type != type ||
                    (_intermediateVariableCache[i].Organization != organization && (organization.Id != "All") && (organization.Id != "All (Merged)")) ||
                    (_intermediateVariableCache[i].Organization.Instance.Id != instance.Id) ||
                    (_intermediateVariableCache[i].IsMapped && mode == DisplayMode.UnmappedOnly) ||
                    (!_intermediateVariableCache[i].IsMapped && mode == DisplayMode.MappedOnly) ||
                    (_intermediateVariableCache[i].IsExcluded && mode == DisplayMode.MappedOnly) ||   //Not excluded & not in mapped only mode
                    (!_intermediateVariableCache[i].IsPremapped && mode == DisplayMode.PremappedOnly) ||
                    (!_intermediateVariableCache[i].IsSkipped && mode == DisplayMode.SkippedOnly) || //Skipped only mode requires the variable be blank (which is our skipped area)
                    (!_intermediateVariableCache[i].IsExcluded && mode == DisplayMode.ExcludedOnly) ||
                    (conceptType != null && conceptType.Id != -99 && //-99 is primary data only
                        ((!_intermediateVariableCache[i].IsMapped) ||
                        (_intermediateVariableCache[i].MappedAs.TypeId != conceptType.Id))
                    )
                    )
                {
                    _intermediateVariableCache.RemoveAt(i);
                    continue;
                }
            }

            // Merging runs after filtering, so only variables that passed every filter are
            // combined, and a merged Count is the sum of its members' counts.
            if (_lastOrganizationVariables.Id == "All (Merged)")
            {
                _intermediateVariableCache = MergeVariables(_intermediateVariableCache);
            }

            // Highest count first, so counts 5, 12, 3 become 12, 5, 3. List.Sort is not stable, so
            // equal counts may change order between rebuilds.
            _intermediateVariableCache.Sort((a,b ) => b.Count.CompareTo(a.Count));
        }

       
        /// <summary>
        /// Collapses each run of adjacent mergeable variables into one SourceVariableMerged and
        /// passes other variables through unchanged. Sorted input A, A, B, C, C gives merged(A, A),
        /// B, merged(C, C). An empty list gives an empty list.
        /// </summary>
        List<SourceVariable> MergeVariables(List<SourceVariable> input)
        {
            List<SourceVariable> output = new List<SourceVariable>();

            // Sorting by source system, id and mapped concept id puts merge candidates next to
            // each other, so only neighbours need comparing. This reorders the caller's list in
            // place.
            input.Sort();

            SourceVariableMerged currentVariable = null;

            if(input.Count > 1 && IsMergable(input[0], input[1]))
            {
                currentVariable = new SourceVariableMerged(input[0]);
                output.Add(currentVariable);
            }
            else if(input.Count > 0)
            {
                output.Add(input[0]);
            }

            for(int i=1;i <input.Count; i++)
            {
                // currentVariable is never null here. Whenever items i-1 and i are mergeable, a
                // merged variable was already started at i-1, either before the loop or by the
                // look-ahead branch below.
                if(IsMergable(input[i-1], input[i]))
                {
                    currentVariable.Add(input[i]);
                }
                else if(i < input.Count-1 && IsMergable(input[i], input[i+1]))
                {
                    // Looks one item ahead, as the check before the loop does for index 0. A
                    // merged variable starts only when the next item belongs with this one, so a
                    // single variable is never wrapped.
                    currentVariable = new SourceVariableMerged(input[i]);
                    output.Add(currentVariable);
                }
                else
                {
                    output.Add(input[i]);
                }
            }

            return output;
        }

        bool IsMergable(SourceVariable a, SourceVariable b)
        {
            // Organization is not compared, so the same variable from different organizations of
            // one instance merges. MappedAs is compared by reference, so two concept objects with
            // equal ids do not merge.
            if(a.SourceSystem == b.SourceSystem &&
                a.Id == b.Id &&
                a.MappedAs == b.MappedAs &&
                (a.Organization.Instance.Id == b.Organization.Instance.Id))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Given information about a variable, returns the optimal string to filter the concept list by when attempting to match the concept
        /// </summary>
        /// <param name="searchString">The search string to scrub</param>
        /// <param name="type">The type of search being performed</param>
        /// <returns>An optimized search string for the given variable</returns>
        public string FindOptimalConceptSearchString(string searchString, MappingType type)
        {
            return GenericSearch.ScrubAutoSearchString(searchString);
        }
    }
}
