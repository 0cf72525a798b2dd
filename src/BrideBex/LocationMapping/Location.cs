/*
 * Models one node of a location tree: a named, typed location with a Guid id, a procedure-room
 * flag, a Parent link, an observable Children collection and three more bool flags. Every property
 * setter raises a change notification named after its property. Rename and Retype change the
 * object first and then write through DBAccessor, so they share its write guard and exceptions.
 * CompareTo orders by Name, which the sorting helpers rely on, and the remaining methods walk
 * Children in post-order or level order.
 */
using BrideBex.Helpers;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BrideBex.LocationMapping
{
    public class Location : NotificationObject, IComparable
    {
        private String _name;
        private Guid _cyvavikLocationId;
        private Boolean _isProcedureRoom;
        private Location _parent;
        private String _locationType;
        private ObservableCollection<Location> _children;
        private bool _wizardIncludeForAmbulatory;
        private bool _wizardConvertToFreestanding;
        private bool _locationExpanded;

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public Guid CyvavikLocationID
        {
            get
            {
                return _cyvavikLocationId;
            }
            set
            {
                _cyvavikLocationId = value;
                RaisePropertyChanged("CyvavikLocationID");
            }
        }

        public Boolean IsProcedureRoom
        {
            get
            {
                return _isProcedureRoom;
            }
            set
            {
                _isProcedureRoom = value;
                RaisePropertyChanged("IsProcedureRoom");
            }
        }

        public Location Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
                RaisePropertyChanged("Parent");
            }
        }

        public String LocationType
        {
            get
            {
                return _locationType;
            }
            set
            {
                _locationType = value;
                RaisePropertyChanged("LocationType");
            }
        }

        public ObservableCollection<Location> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
                RaisePropertyChanged("Children");
            }
        }

        public bool WizardIncludeForAmbulatory
        {
            get
            {
                return _wizardIncludeForAmbulatory;
            }
            set
            {
                _wizardIncludeForAmbulatory = value;
                RaisePropertyChanged("WizardIncludeForAmbulatory");
            }
        }

        public bool WizardConvertToFreestanding
        {
            get
            {
                return _wizardConvertToFreestanding;
            }
            set
            {
                _wizardConvertToFreestanding = value;
                RaisePropertyChanged("WizardConvertToFreestanding");
            }
        }

        public bool LocationExpanded 
        {
            get
            {
                return _locationExpanded;
            }
            set
            {
                _locationExpanded = value;
                RaisePropertyChanged("LocationExpanded");
            }
        }

        /// <summary>
        /// Children starts empty and Parent defaults to null. _locationExpanded is set through its
        /// field, so construction raises no LocationExpanded notification.
        /// </summary>
        public Location(String name, Guid cyvavikLocationID, Boolean isProcedureRoom, string locationType, Location parent = null)
        {
            Name = name;
            CyvavikLocationID = cyvavikLocationID;
            IsProcedureRoom = isProcedureRoom;
            LocationType = locationType;
            Children = new ObservableCollection<Location>();
            _locationExpanded = false;

            Parent = parent;
        }

        /// <summary>
        /// Procedure rooms are left unchanged. For any other location the name changes in memory
        /// before the database write, so if RenameLocation throws, the object keeps the new name.
        /// Name is notified twice, once by the setter and once explicitly.
        /// </summary>
        public void Rename(string newName)
        {
            if(!IsProcedureRoom)
            {
                Name = newName;
                this.RaisePropertyChanged("Name");
                DBAccessor.RenameLocation(CyvavikLocationID, Name);
            }
        }

        /// <summary>
        /// Unlike Rename this applies to procedure rooms too. It uses the same order: memory first,
        /// then the database.
        /// </summary>
        public void Retype(string locationType)
        {
            LocationType = locationType;
            DBAccessor.RetypeLocation(CyvavikLocationID, LocationType);
        }

        /// <summary>
        /// Uses the culture-sensitive String.CompareTo. An argument that is null or not a Location,
        /// or a null Name on this object, throws NullReferenceException, while a null Name on the
        /// other object sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.Name.CompareTo((obj as Location).Name);
        }

        /// <summary>
        /// Post-order walk in which each descendant gets the action before its parent and this node
        /// comes last. For root R with child A and grandchild B the calls run B, A, R.
        /// </summary>
        public void TraverseChildren(Action<Location> action)
        {
            // Loop through all children, call the function on each one
            // Make a copy of the collection in case something changed it while iterating
            ObservableCollection<Location> currentChildren = new ObservableCollection<Location>(Children);
            foreach (Location child in currentChildren)
            {
                child.TraverseChildren(action);
            }
            action.Invoke(this);
        }
        
        /// <summary>
        /// Searches all descendants breadth-first, excluding this node, and returns matches in
        /// level order. A node that fails the predicate still has its own children searched.
        /// </summary>
        public List<Location> FindAllChildren(Predicate<Location> p)
        {
            List<Location> results = new List<Location>();
            
            Queue<Location> queue = new Queue<Location>(Children);
            while (!queue.IsEmpty())
            {                
                Location childLocation = queue.Dequeue();

                if (p(childLocation))
                {
                    results.Add(childLocation);
                }
                
                childLocation.Children.ForEachDo(x => queue.Enqueue(x));
            }

            return results;
        }

        /// <summary>
        /// Searches breadth-first from this node for the node whose Children holds input, removes
        /// input there and clears its Parent. It stops at the first hit, and nothing changes if
        /// input is never found.
        /// </summary>
        public void RemoveDescendant(Location input)
        {
            Queue<Location> queue = new Queue<Location>();
            queue.Enqueue(this);
            while (!queue.IsEmpty())
            {
                Location childLocation = queue.Dequeue();
                
                if(childLocation.Children.Contains(input))
                {
                    childLocation.Children.Remove(input);
                    input.Parent = null;
                    break;
                }

                childLocation.Children.ForEachDo(x => queue.Enqueue(x));
            }
        }

        /// <summary>
        /// Sets LocationExpanded at the first child that is not a procedure room. It never sets the
        /// flag to false, so an expanded node stays expanded.
        /// </summary>
        public void ExpandIfHasNonroomChildren()
        {
            foreach (Location location in Children)
            {
                if (!location.IsProcedureRoom)
                {
                    this.LocationExpanded = true;
                    return;
                }
            }
        }
    }
}
