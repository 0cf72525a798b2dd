/*
 * Loads one institution's locations into a tree of Location nodes under a root built in memory,
 * together with the unmapped rooms and each tag's member IDs. UpdateDisplayedInstitution rebuilds
 * all of this and has to run before the edit methods, which rely on RootLocation and tagMembers.
 * Edits pass through Write, which runs the database call and the tree update as one action, so
 * when the call throws the tree is left alone and the user sees an error. Moves and mappings are
 * filtered by CanMove, and tag membership lives in lists of location IDs that also set each tag's
 * check box.
 */
using BrideBex.ConnectionManagement;
using BrideBex.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace BrideBex.LocationMapping
{
    /// <summary>
    /// Holds the displayed institution's location tree, the unmapped rooms and the tags. Each edit
    /// is written to the database first and then applied to the tree.
    /// </summary>
    public class LocationMapping_ViewModel : NotificationObject
    {
        // The root stands for the institution. It is no stored location: its children are the
        // locations stored without a parent.
        const string InstitutionType = "Institution";
        /// <summary>
        /// The only type GetAllowedTypes offers directly under the root.
        /// </summary>
        const string TopLevelType = "Health System";

        private List<Institution> _institutions;
        private Institution _selectedInstitution;
        private Location _rootLocation;
        private ObservableCollection<Location> _rootLocations;
        private ObservableCollection<Location> _unmappedRooms;
        private ObservableCollection<Tag> _tags;
        private Tag _selectedTag;
        private ObservableCollection<Location> _tagMembers;

        /// <summary>
        /// Maps each tag to the IDs of its member locations, mapped or not. The lists are changed
        /// in place by tagging and untagging, so no reload is needed; lookups work only with the
        /// same Tag instances that Tags holds.
        /// </summary>
        private Dictionary<Tag, List<Guid>> tagMembers = new Dictionary<Tag, List<Guid>>();
        /// <summary>
        /// Kept in step with the unmapped room list's selection through the removed and added
        /// deltas passed to UpdateSelectedUnmappedRooms.
        /// </summary>
        private List<Location> selectedUnmappedRooms = new List<Location>();
        /// <summary>
        /// A copy taken by MarkSelectedLocations and used by ApplyMarkedLocations, so selection
        /// changes in between don't alter it.
        /// </summary>
        private List<Location> markedLocations = new List<Location>();
        /// <summary>
        /// True only while LocationHierarchySelectionChanged sets the check boxes; TagLocations and
        /// UntagLocations do nothing meanwhile.
        /// </summary>
        private bool refreshingTags;

        public ObservableCollection<Location> SelectedLocations { get; } = new ObservableCollection<Location>();

        public List<Institution> Institutions
        {
            get { return _institutions; }
            set { _institutions = value; RaisePropertyChanged("Institutions"); }
        }

        public Institution SelectedInstitution
        {
            get { return _selectedInstitution; }
            set { _selectedInstitution = value; RaisePropertyChanged("SelectedInstitution"); }
        }

        public Location RootLocation
        {
            get { return _rootLocation; }
            set { _rootLocation = value; RaisePropertyChanged("RootLocation"); }
        }

        public ObservableCollection<Location> RootLocations
        {
            get { return _rootLocations; }
            set { _rootLocations = value; RaisePropertyChanged("RootLocations"); }
        }

        public ObservableCollection<Location> UnmappedRooms
        {
            get { return _unmappedRooms; }
            set { _unmappedRooms = value; RaisePropertyChanged("UnmappedRooms"); }
        }

        public ObservableCollection<Tag> Tags
        {
            get { return _tags; }
            set { _tags = value; RaisePropertyChanged("Tags"); }
        }

        public Tag SelectedTag
        {
            get { return _selectedTag; }
            set { _selectedTag = value; RaisePropertyChanged("SelectedTag"); }
        }

        public ObservableCollection<Location> TagMembers
        {
            get { return _tagMembers; }
            set { _tagMembers = value; RaisePropertyChanged("TagMembers"); }
        }

        public LocationMapping_ViewModel(CyvavikConnection connection)
        {
            // The static DBAccessor keeps this connection string, so it has to be set before the
            // first query.
            DBAccessor.ConnectionString = connection.BuildConnectionString();
            Institutions = DBAccessor.GetInstitutions();
            // The window's combo box applies this selection while it loads, which displays it.
            if (Institutions.Count > 0) SelectedInstitution = Institutions[0];
        }

        public void UpdateDisplayedInstitution()
        {
            if (SelectedInstitution == null) return;

            DBAccessor.AddNewRooms(SelectedInstitution.Id);
            // Keyed by parent ID, with the locations that have no parent under Guid.Empty, which
            // is why the root is built with Guid.Empty and the walk starts from it.
            Dictionary<Guid, List<Location>> locations = DBAccessor.GetLocations(SelectedInstitution.Id);
            Location root = new Location(SelectedInstitution.Name, Guid.Empty, false, InstitutionType);
            AddChildren(root, Guid.Empty, locations);
            root.TraverseChildren(x => x.ExpandIfHasNonroomChildren());

            // Cleared before the root is replaced, so no selected node belongs to the discarded
            // tree; TagMembers is reset below for the same reason.
            SelectedLocations.Clear();
            RootLocation = root;
            RootLocations = new ObservableCollection<Location> { root };
            UnmappedRooms = DBAccessor.GetUnmappedRooms();
            tagMembers = DBAccessor.GetTags();
            Tags = new ObservableCollection<Tag>(tagMembers.Keys);
            TagMembers = null;
        }

        /// <summary>
        /// Depth-first, giving each child its Parent and its sorted place before its own children
        /// are added. Example: {Empty: [A, B], A: [C]} puts A and B under the root and C under A.
        /// </summary>
        private static void AddChildren(Location parent, Guid parentId, Dictionary<Guid, List<Location>> locations)
        {
            List<Location> children;
            if (!locations.TryGetValue(parentId, out children)) return;
            foreach (Location child in children)
            {
                child.Parent = parent;
                parent.Children.AddWithSort(child);
                AddChildren(child, child.CyvavikLocationID, locations);
            }
        }

        /// <summary>
        /// Null when none or several are selected; MapLocations then does nothing.
        /// </summary>
        public Location GetSingleSelected()
        {
            return SelectedLocations.Count == 1 ? SelectedLocations[0] : null;
        }

        /// <summary>
        /// The root keeps its own type and only the top-level type goes under it. Below that, the
        /// types offered are those the stored tree already holds under a parent of the same type.
        /// </summary>
        public List<string> GetAllowedTypes(Location parent)
        {
            if (parent == null) return new List<string> { InstitutionType };
            if (parent == RootLocation) return new List<string> { TopLevelType };

            // Example: if nodes of type Building somewhere hold children of types Floor and Wing,
            // any Building parent gets [Floor, Wing]; a type under which no node has children gets
            // an empty list.
            List<string> types = new List<string>();
            RootLocation.TraverseChildren(x =>
            {
                if (x.Parent != null && x.Parent.LocationType == parent.LocationType
                    && x.LocationType != "Unspecified" && !types.Contains(x.LocationType))
                {
                    types.Add(x.LocationType);
                }
            });
            types.Sort();
            return types;
        }

        public void AddLocation(string name, string locationType, Location parent)
        {
            if (parent == null) parent = RootLocation;
            // The ID is made here so the same value goes to the database and to the new node.
            Guid id = Guid.NewGuid();
            Guid? parentId = parent == RootLocation ? (Guid?)null : parent.CyvavikLocationID;
            Write(() =>
            {
                DBAccessor.AddLocation(id, name, locationType, parentId, SelectedInstitution.Id);
                parent.Children.AddWithSort(new Location(name, id, false, locationType, parent));
                // Expanded so the new child is visible.
                parent.LocationExpanded = true;
            });
        }

        public void RenameLocation(string newName)
        {
            Location target = GetSingleSelected();
            Write(() =>
            {
                target.Rename(newName);
                // AddWithSort keeps siblings in order, so a renamed node is sorted again among
                // them; a node without a parent has no siblings to sort.
                if (target.Parent != null) target.Parent.Children.Sort();
            });
        }

        public void RetypeLocation(string newType)
        {
            Location target = GetSingleSelected();
            Write(() => target.Retype(newType));
        }

        /// <summary>
        /// Post-order, so every sublocation is gone before its parent is deleted. Rooms are
        /// unmapped instead and go back to the unmapped list.
        /// </summary>
        public void DeleteLocation()
        {
            // Only the first selected location is deleted, with its whole subtree.
            Location target = SelectedLocations[0];
            Write(() => target.TraverseChildren(x =>
            {
                // The root has no stored row, so selecting it deletes everything below it but not
                // the root.
                if (x == RootLocation) return;
                if (x.IsProcedureRoom)
                {
                    DBAccessor.UnmapLocation(x.CyvavikLocationID);
                    ReturnToUnmapped(x);
                }
                else
                {
                    DBAccessor.DeleteLocation(x.CyvavikLocationID);
                    RootLocation.RemoveDescendant(x);
                }
            }));
            // Cleared even when Write reported a failure.
            SelectedLocations.Clear();
        }

        /// <summary>
        /// Unmaps every room in the given locations and their sublocations; the locations stay.
        /// </summary>
        public void UnmapRooms(IList<Location> locations)
        {
            // Copied so the loop reads a fixed list while nodes move out of the tree.
            List<Location> targets = new List<Location>(locations);
            Write(() =>
            {
                foreach (Location location in targets)
                {
                    location.TraverseChildren(x =>
                    {
                        if (!x.IsProcedureRoom) return;
                        DBAccessor.UnmapLocation(x.CyvavikLocationID);
                        ReturnToUnmapped(x);
                    });
                }
            });
        }

        /// <summary>
        /// A null parent unmaps. Payloads other than locations are ignored.
        /// </summary>
        public void MoveLocation(object dragged, object newParent)
        {
            Location location = dragged as Location;
            if (location == null) return;

            if (newParent == null)
            {
                // A listed room dropped back on the list is already unmapped.
                if (UnmappedRooms.Contains(location)) return;
                UnmapRooms(new List<Location> { location });
                return;
            }

            Location parent = newParent as Location;
            // Dropping on something other than a Location, or a move CanMove refuses, does
            // nothing.
            if (parent == null || !CanMove(location, parent)) return;
            Write(() =>
            {
                DBAccessor.MapLocation(location.CyvavikLocationID, parent.CyvavikLocationID);
                Attach(location, parent);
            });
        }

        public void MapSelectedRooms()
        {
            MapLocations(selectedUnmappedRooms, GetSingleSelected());
        }

        public void UpdateSelectedUnmappedRooms(IList removed, IList added)
        {
            // Each item is cast to Location, so both lists have to hold only Locations.
            foreach (Location room in removed) selectedUnmappedRooms.Remove(room);
            foreach (Location room in added) selectedUnmappedRooms.Add(room);
        }

        /// <summary>
        /// controlName is the Name of the control the copy came from: the unmapped room list marks its
        /// selected rooms, the tree its selected locations.
        /// </summary>
        public void MarkSelectedLocations(string controlName)
        {
            markedLocations = new List<Location>(controlName == "UnmappedRoomListBox" ? selectedUnmappedRooms : SelectedLocations.ToList());
        }

        public void ApplyMarkedLocations()
        {
            MapLocations(markedLocations, GetSingleSelected());
        }

        private void MapLocations(IList<Location> locations, Location parent)
        {
            if (parent == null) return;
            // Locations CanMove refuses are dropped silently; if none remain, no database call is
            // made.
            List<Location> moving = locations.Where(x => CanMove(x, parent)).ToList();
            if (moving.Count == 0) return;

            // The IDs go to the database in one call as a one-column table of Guids.
            DataTable ids = new DataTable();
            ids.Columns.Add("CYVAVIK_Location_ID", typeof(Guid));
            foreach (Location location in moving) ids.Rows.Add(location.CyvavikLocationID);

            Write(() =>
            {
                DBAccessor.MapLocations(ids, parent.CyvavikLocationID);
                moving.ForEach(x => Attach(x, parent));
            });
        }

        // No location goes under itself, one of its descendants or its current parent, and the
        // root is no stored parent.
        private bool CanMove(Location location, Location parent)
        {
            // Example: moving Building A onto its own Floor 2 fails because Floor 2 is found among
            // A's descendants; moving Floor 2 onto another building passes.
            return parent != RootLocation && location != parent && location.Parent != parent
                && location.FindAllChildren(x => x == parent).Count == 0;
        }

        private void Attach(Location location, Location parent)
        {
            // The node may come from either side: Remove returns false when it was not an unmapped
            // room, and it is then detached from its place in the tree.
            if (!UnmappedRooms.Remove(location)) RootLocation.RemoveDescendant(location);
            location.Parent = parent;
            parent.Children.AddWithSort(location);
        }

        private void ReturnToUnmapped(Location room)
        {
            RootLocation.RemoveDescendant(room);
            UnmappedRooms.AddWithSort(room);
        }

        public void Tag_Location(Tag tag, Location location)
        {
            TagLocations(tag, new List<Location> { location });
        }

        public void TagLocations(Tag tag, IList<Location> locations)
        {
            if (refreshingTags) return;
            List<Guid> members = tagMembers[tag];
            Write(() =>
            {
                // ToList fixes the candidates before the loop adds to members, which the Where
                // filter reads; locations already members are skipped, so nothing is written
                // twice.
                foreach (Location location in locations.Where(x => !members.Contains(x.CyvavikLocationID)).ToList())
                {
                    DBAccessor.TagLocation(tag, location);
                    // Updated after each database call, so if a later call throws, the list still
                    // matches what was written.
                    members.Add(location.CyvavikLocationID);
                }
            });
            // Refreshes every tag's check box from the updated lists.
            LocationHierarchySelectionChanged();
        }

        public void UntagLocations(Tag tag, IList<Location> locations)
        {
            if (refreshingTags) return;
            List<Guid> members = tagMembers[tag];
            Write(() =>
            {
                foreach (Location location in locations.Where(x => members.Contains(x.CyvavikLocationID)).ToList())
                {
                    DBAccessor.RemoveTagMember(tag, location);
                    members.Remove(location.CyvavikLocationID);
                }
            });
            LocationHierarchySelectionChanged();
        }

        /// <summary>
        /// A tag is checked when every selected location is a member. Setting the boxes raises
        /// their Checked/Unchecked handlers, which must not tag or untag meanwhile.
        /// </summary>
        public void LocationHierarchySelectionChanged()
        {
            refreshingTags = true;
            foreach (Tag tag in Tags)
            {
                // Example: with A and B selected and a tag whose members include only A, the box
                // is cleared; with nothing selected every box is cleared.
                tag.IsChecked = SelectedLocations.Count > 0 && SelectedLocations.All(x => tagMembers[tag].Contains(x.CyvavikLocationID));
            }
            refreshingTags = false;
        }

        /// <summary>
        /// Lists the selected tag's members and opens the tree down to each of them.
        /// </summary>
        public void ViewTagMembers()
        {
            if (SelectedTag == null) return;
            List<Guid> members = tagMembers[SelectedTag];
            // Members are looked up in both the tree and the unmapped room list, since a tag can
            // hold rooms that are not mapped.
            List<Location> found = RootLocation.FindAllChildren(x => members.Contains(x.CyvavikLocationID));
            found.AddRange(UnmappedRooms.Where(x => members.Contains(x.CyvavikLocationID)));
            found.Sort();
            foreach (Location member in found)
            {
                // Walks up through Parent, expanding every ancestor up to and including the root,
                // so each mapped member is reachable in the tree.
                for (Location parent = member.Parent; parent != null; parent = parent.Parent) parent.LocationExpanded = true;
            }
            TagMembers = new ObservableCollection<Location>(found);
        }

        public void ExpandAllLocations()
        {
            RootLocation.TraverseChildren(x => x.LocationExpanded = true);
        }

        public void CollapseAllLocations()
        {
            RootLocation.TraverseChildren(x => x.LocationExpanded = false);
        }

        // A failed change, such as one refused on the central database, is reported to the user.
        private void Write(Action change)
        {
            // An exception stops the change where it was thrown: steps done before it, such as
            // earlier iterations of a loop, stay in place.
            try
            {
                change();
            }
            catch (Exception ex)
            {
                ErrorReportRequest.AlertUser("The location change could not be saved: " + ex.Message, LogEventSeverity.Error, ex, "Location Mapping");
            }
        }
    }
}
