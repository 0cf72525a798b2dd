/*
 * Data types for mapping source variables to concepts. Concepts, instances and organizations order
 * by Id, and organizations compare their instance first. A source variable's mapping state comes
 * from its MappedAs concept Id: non-zero means mapped, -1 excluded and -2 skipped. Setters raise
 * property-change notifications so bound views refresh. A merged variable groups several source
 * variables under one row, sums their counts and pushes any new mapping down to every member.
 */
using BrideBex.Helpers;
using System;
using System.Collections.Generic;

namespace ImportManagerVariableMapper.Data
{
    /// <summary>
    /// AllowedCyvavikConceptTypes holds concept TypeIds. The search engine's concept cache keeps
    /// only the concepts whose TypeId is in this list. IsExcludable defaults to true.
    /// </summary>
    public class MappingType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> AllowedCyvavikConceptTypes { get; set; }
        public bool IsExcludable { get; set; } = true;
    }

    /// <summary>
    /// Ordering and typed equality both use Id only, so two concepts with the same Id but different
    /// names count as equal.
    /// </summary>
    public class CyvavikConcept : ISearchable, IComparable, IEquatable<CyvavikConcept>
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int TypeId { get; set; }
        public string TypeName { get; set; }
        public string TypeShortname { get; set; }
        public string Definition { get; set; }

        #region ISearchable
        /// <summary>
        /// The field argument is ignored, so a concept is always searched by Name and identified by
        /// Id as a string.
        /// </summary>
        public string GetSearchField(string field = null)
        {
            return Name;
        }

        public string GetSearchId(string field = null)
        {
            return Id.ToString();
        }
        #endregion ISearchable

        #region IComparable
        /// <summary>
        /// A null argument sorts before this concept, and a non-concept argument throws. For Ids 3
        /// and 7 the result is negative.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            CyvavikConcept compareObject = obj as CyvavikConcept;
            if (compareObject != null)
            {
                return Id.CompareTo(compareObject.Id);
            }
            else
            {
                throw new ArgumentException("Object is not a CyvavikConcept");
            }
        }
        #endregion IComparable

        #region IEquatable
        public bool Equals(CyvavikConcept other)
        {
            if (other == null)
                return false;
            return this.Id == other.Id;
        }
        #endregion IEquatable

    }
    /// <summary>
    /// Each setter raises a change notification, even when the new value equals the old one.
    /// </summary>
    public class CyvavikConceptType : NotificationObject
    {
        int id;
        public int Id
        {
            get => this.id;
            set
            {
                this.id = value;
                RaisePropertyChanged("Id");
            }
        }

        string name;
        public string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                RaisePropertyChanged("Name");
            }
        }
    }
    /// <summary>
    /// Orders by Instance first, then by the string Id. Instance must be non-null on this object,
    /// or the comparison throws.
    /// </summary>
    public class SourceOrganization : IComparable
    {
        public SourceInstance Instance { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }

    

        #region IComparable
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            SourceOrganization compareObject = obj as SourceOrganization;
            if (compareObject != null)
            {
                int ret = Instance.CompareTo(compareObject.Instance);
                if(ret == 0)
                    ret = Id.CompareTo(compareObject.Id);

                return ret;
            }
            else
            {
                throw new ArgumentException("Object is not a SourceOrganization");
            }
        }
        #endregion IComparable
    }

    public class SourceInstance : IComparable
    {
        public int Id { get; set; }
        public string Name { get; set; }

        #region IComparable
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            SourceInstance compareObject = obj as SourceInstance;
            if (compareObject != null)
            {
                int ret = Id.CompareTo(compareObject.Id);

                return ret;
            }
            else
            {
                throw new ArgumentException("Object is not a SourceInstance");
            }
        }
        #endregion IComparable
    }
    /// <summary>
    /// A source-system variable to be mapped to a concept. Count is the weight the search engine
    /// sorts by, highest first.
    /// </summary>
    public class SourceVariable : NotificationObject, IComparable, ISearchable
    {
        #region Properties
        private CyvavikConcept _mappedAs;
        private bool _isPremapped;
        private bool _importEnabled;

        public SourceOrganization Organization { get; set; }
        public MappingType Type { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Virtual so that SourceVariableMerged can propagate mappings. Setting it also raises
        /// IsMapped, IsExcluded and IsSkipped, because those are computed from this value.
        /// </summary>
        public virtual CyvavikConcept MappedAs 
        {
            get
            {
                return _mappedAs;
            }
            set
            {
                _mappedAs = value; RaisePropertyChanged("MappedAs");
                RaisePropertyChanged("IsMapped");
                RaisePropertyChanged("IsExcluded");
                RaisePropertyChanged("IsSkipped");
            }
        }
        /// <summary>
        /// True for any non-zero Id, so excluded (-1) and skipped (-2) variables also count as
        /// mapped. MappedAs must be non-null, or this throws.
        /// </summary>
        public bool IsMapped
        {
            get
            {
                return MappedAs.Id != 0;
            }
        }
        public bool IsExcluded
        {
            get
            {
                return MappedAs.Id == -1;
            }
        }
        public bool IsSkipped
        {
            get
            {
                return MappedAs.Id == -2;
            }
        }
        public bool IsPremapped
        {
            get
            {
                return _isPremapped;
            }
            set
            {
                _isPremapped = value; RaisePropertyChanged("IsPremapped");
            }
        }

        public string SourceSystem { get; set; }

        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        public bool ImportEnabled { get { return _importEnabled; } set { _importEnabled = value; RaisePropertyChanged("ImportEnabled"); } }
        #endregion Properties
        #region Comparators
        /// <summary>
        /// Orders by SourceSystem, then Id, then the MappedAs concept Id. Sorting therefore places
        /// variables that share a system, Id and mapping next to each other. MergeVariables depends
        /// on this to find merge groups by comparing neighbours.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            SourceVariable compareObject = obj as SourceVariable;
            if (compareObject != null)
            {
                int ret = SourceSystem.CompareTo(compareObject.SourceSystem);
                if(ret == 0)
                    ret = Id.CompareTo(compareObject.Id);
                if(ret == 0)
                    ret = MappedAs.CompareTo(compareObject.MappedAs);



                return ret;
            }
            else
            {
                throw new ArgumentException("Object is not a SourceVariable");
            }
        }

        #endregion Comparators

        #region ISearchable
        /// <summary>
        /// Passing "MappedAs" searches by the mapped concept's name, which is null when MappedAs is
        /// null. Any other field searches by the variable's Name.
        /// </summary>
        public string GetSearchField(string field = null)
        {
            if(field == "MappedAs")
            {
                return MappedAs?.Name;
            }

            return Name;
        }

        /// <summary>
        /// Mirrors GetSearchField. "MappedAs" yields the concept Id as a string, and anything else
        /// yields the variable's own Id.
        /// </summary>
        public string GetSearchId(string field = null)
        {
            if (field == "MappedAs")
            {
                return MappedAs?.Id.ToString();
            }
            return Id;
        }
        #endregion ISearchable
    }

    /// <summary>
    /// A variable paired with a suggested concept and a flag saying whether to apply it. Both raise
    /// change notifications when set.
    /// </summary>
    public class SourceVariablePremappingConflict : SourceVariable
    {
        CyvavikConcept _recommendedMapping;
        public CyvavikConcept RecommendedMapping 
        {
            get
            {
                return _recommendedMapping;
            }
            set
            {
                _recommendedMapping = value; RaisePropertyChanged("RecommendedMapping");
            }
        }

        private bool _applyChange;
        public bool ApplyChange
        {
            get
            {
                return _applyChange;
            }
            set
            {
                _applyChange = value; RaisePropertyChanged("ApplyChange");
            }
        }
    }

    /// <summary>
    /// One row standing for several variables with the same system, Id, mapping and instance.
    /// </summary>
    public class SourceVariableMerged : SourceVariable
    {
        public List<SourceVariable> MergedList { get; set; }

        /// <summary>
        /// A separate backing field that hides the base one, so the base setter's field is not used
        /// for this object.
        /// </summary>
        private CyvavikConcept _mappedAs;
        public override CyvavikConcept MappedAs
        {
            get
            {
                return _mappedAs;
            }
            // Members are updated before notifications are raised, so listeners see a consistent
            // state across the group.
            set
            {
                _mappedAs = value;
                PropagateMapping();
                RaisePropertyChanged("MappedAs");
                RaisePropertyChanged("IsMapped");
                RaisePropertyChanged("IsExcluded");
            }
        }

        /// <summary>
        /// The MappedAs assignment runs PropagateMapping, which reassigns the starting variable its
        /// own concept. Organization becomes a new "All (Merged)" entry that keeps the original
        /// Instance, because the variable cache's instance filter reads Organization.Instance.Id.
        /// </summary>
        public SourceVariableMerged(SourceVariable startingVariable)
        {
            MergedList = new List<SourceVariable>();
            MergedList.Add(startingVariable);
            this.Count = startingVariable.Count;
            this.Id = startingVariable.Id;
            this.MappedAs = startingVariable.MappedAs;
            this.Name = startingVariable.Name;
            this.SourceSystem = startingVariable.SourceSystem;
            this.Type = startingVariable.Type;
            this.IsPremapped = startingVariable.IsPremapped;
            this.Organization = new SourceOrganization();
            this.Organization.Id = "All (Merged)";
            this.Organization.Name = "Multiple";
            this.Organization.Instance = startingVariable.Organization.Instance;
        }

        /// <summary>
        /// Adds a member and sums the counts: 10 plus 5 gives 15. The new member's MappedAs is left
        /// as it is.
        /// </summary>
        public void Add(SourceVariable input)
        {
            MergedList.Add(input);
            Count += input.Count;
        }

        /// <summary>
        /// Each member's own setter runs, so each member also raises its notifications.
        /// </summary>
        private void PropagateMapping()
        {
            foreach(SourceVariable variable in MergedList)
            {
                variable.MappedAs = this.MappedAs;
            }
        }
    }
}
