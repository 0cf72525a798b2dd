/*
 * Tests the location tree and its view model. It covers traversal and pruning on Location, sorted
 * insertion into collections, allowed child types, refused moves, expanding and collapsing, tag
 * membership, and a guard in the internal DBAccessor that refuses writes to certain databases. Loc
 * builds each node and links it into its parent's sorted children. ViewModel makes a
 * LocationMapping_ViewModel without running its constructor and fills the private fields and
 * collections the tested methods use, so those methods work on an in-memory tree. CallDb sets
 * DBAccessor's static ConnectionString before each call, so that value is shared between calls.
 */
using BrideBex.LocationMapping;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;

namespace BrideBex.Tests
{
    public class LocationMappingTests
    {
        static Location Loc(string name, Location parent = null, string type = "Unspecified", bool room = false)
        {
            // The constructor receives the parent, but the child joins the parent's Children
            // separately, and AddWithSort keeps the names in order.
            Location location = new Location(name, Guid.NewGuid(), room, type, parent);
            if (parent != null) parent.Children.AddWithSort(location);
            return location;
        }

        static void Set(object target, string field, object value)
        {
            // Only non-public instance fields are found, by exact name, including the
            // auto-property backing field used below.
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        // The constructor reads the database, so the view model is built empty and handed a tree.
        // Any path that reached the database would end in ErrorReportRequest's MessageBox, which
        // cannot load under Mono, so a passing test also shows no database call was made.
        static LocationMapping_ViewModel ViewModel(Location root, params Location[] unmapped)
        {
            // GetUninitializedObject skips every constructor and field initializer, so each field
            // the tested methods touch is set here by hand.
            LocationMapping_ViewModel vm = (LocationMapping_ViewModel)FormatterServices.GetUninitializedObject(typeof(LocationMapping_ViewModel));
            Set(vm, "tagMembers", new Dictionary<Tag, List<Guid>>());
            Set(vm, "selectedUnmappedRooms", new List<Location>());
            Set(vm, "markedLocations", new List<Location>());
            // SelectedLocations is filled through its backing field.
            Set(vm, "<SelectedLocations>k__BackingField", new ObservableCollection<Location>());
            vm.RootLocation = root;
            vm.RootLocations = new ObservableCollection<Location> { root };
            vm.UnmappedRooms = new ObservableCollection<Location>(unmapped);
            vm.Tags = new ObservableCollection<Tag>();
            return vm;
        }

        static object CallDb(string method, string connectionString, params object[] args)
        {
            Type db = typeof(Location).Assembly.GetType("BrideBex.LocationMapping.DBAccessor");
            // ConnectionString is a public static field, so the value stays set after the call.
            db.GetField("ConnectionString").SetValue(null, connectionString);
            try
            {
                return db.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void TreeIsWalkedPostOrderSearchedBelowItselfAndPrunedAtAnyDepth()
        {
            Location root = Loc("Root");
            Location a = Loc("A", root);
            Location a1 = Loc("A1", a, room: true);
            Location b = Loc("B", root);
            Location b1 = Loc("B1", b);
            Location b11 = Loc("B11", b1);

            // FindAllChildren lists descendants level by level, children A and B before the
            // grandchildren, and leaves out the node itself.
            Assert.Equal(new[] { "A", "B", "A1", "B1", "B11" }, root.FindAllChildren(x => true).Select(x => x.Name));
            Assert.Empty(b11.FindAllChildren(x => true));
            // The predicate is not applied to the node the search starts from.
            Assert.DoesNotContain(root, root.FindAllChildren(x => x.Name == "Root"));

            // RemoveDescendant finds B11 two levels down and also clears its Parent.
            root.RemoveDescendant(b11);
            Assert.Empty(b1.Children);
            Assert.Null(b11.Parent);
            // Removing a node outside the tree, or the root itself, changes nothing.
            root.RemoveDescendant(Loc("Stranger"));
            root.RemoveDescendant(root);
            Assert.Equal(2, root.Children.Count);

            // A has only a room child, so it stays collapsed; B has a non-room child and expands.
            a.ExpandIfHasNonroomChildren();
            Assert.False(a.LocationExpanded);
            b.ExpandIfHasNonroomChildren();
            Assert.True(b.LocationExpanded);

            // Each location's children are visited before it, and the action may detach them.
            List<string> visited = new List<string>();
            root.TraverseChildren(x => { visited.Add(x.Name); x.Children.Clear(); });
            // B11 was already removed, so the walk visits five nodes, each after its children.
            Assert.Equal(new[] { "A1", "A", "B1", "B", "Root" }, visited);
            Assert.Empty(root.Children);
        }

        [Fact]
        public void CollectionsSortInPlaceAndInsertAfterEqualNames()
        {
            ObservableCollection<Location> list = new ObservableCollection<Location> { Loc("C"), Loc("A"), Loc("B") };
            // Sort reorders the ObservableCollection itself by Name.
            list.Sort();
            Assert.Equal(new[] { "A", "B", "C" }, list.Select(x => x.Name));

            Location secondB = Loc("B");
            // An equal name goes after the existing one, so secondB lands at index 3.
            list.AddWithSort(secondB);
            list.AddWithSort(Loc("D"));
            // "0" sorts before the letters, and D goes to the end.
            list.AddWithSort(Loc("0"));
            Assert.Equal(new[] { "0", "A", "B", "B", "C", "D" }, list.Select(x => x.Name));
            Assert.Same(secondB, list[3]);
        }

        [Fact]
        public void AllowedTypesComeFromTheStoredChildrenOfParentsOfTheSameType()
        {
            Location root = Loc("Institution", type: "Institution");
            Location hs1 = Loc("HS1", root, "Health System");
            Location hospitalA = Loc("Hospital A", hs1, "Hospital");
            Location suite = Loc("Suite", hospitalA, "Department");
            Location room = Loc("OR 1", suite, "Operating Room", true);
            Location hs2 = Loc("HS2", root, "Health System");
            Loc("Clinic B", hs2, "Clinic");
            Loc("Old Wing", hs2, "Unspecified");
            Loc("Hospital C", hs2, "Hospital");
            LocationMapping_ViewModel vm = ViewModel(root);

            // With no parent, only the root's type is allowed.
            Assert.Equal(new[] { "Institution" }, vm.GetAllowedTypes(null));
            Assert.Equal(new[] { "Health System" }, vm.GetAllowedTypes(root));
            // HS1 has only a Hospital child, but HS2 is also a Health System, so its Clinic and
            // Hospital children count too; Unspecified is left out and the duplicate Hospital
            // appears once.
            Assert.Equal(new[] { "Clinic", "Hospital" }, vm.GetAllowedTypes(hs1));
            Assert.Equal(new[] { "Department" }, vm.GetAllowedTypes(hospitalA));
            // A room gets no child types, because no Operating Room has children.
            Assert.Empty(vm.GetAllowedTypes(room));
        }

        [Fact]
        public void MovesThatWouldBreakTheTreeAreRefusedWithoutADatabaseCall()
        {
            Location root = Loc("Institution", type: "Institution");
            Location hs = Loc("HS", root, "Health System");
            Location hospital = Loc("Hospital", hs, "Hospital");
            Location room = Loc("OR 1", hospital, "Operating Room", true);
            Location unmapped = Loc("OR 2", room: true);
            LocationMapping_ViewModel vm = ViewModel(root, unmapped);

            // These calls try to move a node onto itself, under a room, under a parent whose type
            // does not allow it, or to its current parent, or pass a null or non-Location
            // argument; the assertions below find the tree and the unmapped list unchanged.
            vm.MoveLocation(hs, hs);
            vm.MoveLocation(hs, room);
            vm.MoveLocation(hospital, root);
            vm.MoveLocation(room, hospital);
            vm.MoveLocation("not a location", hospital);
            vm.MoveLocation(unmapped, null);
            vm.MoveLocation(unmapped, "not a location");

            Assert.Same(hospital, room.Parent);
            Assert.Same(hs, hospital.Parent);
            Assert.Single(root.Children);
            Assert.Equal(new[] { unmapped }, vm.UnmappedRooms);

            // Mapping and pasting need exactly one selected target.
            vm.UpdateSelectedUnmappedRooms(new List<Location>(), new List<Location> { unmapped });
            vm.MarkSelectedLocations("UnmappedRoomListBox");
            vm.MapSelectedRooms();
            vm.ApplyMarkedLocations();
            Assert.Null(unmapped.Parent);
            Assert.Null(vm.GetSingleSelected());
        }

        [Fact]
        public void ExpandAndCollapseAllReachEveryLocation()
        {
            Location root = Loc("Institution");
            Location hs = Loc("HS", root);
            Location hospital = Loc("Hospital", hs);
            LocationMapping_ViewModel vm = ViewModel(root);

            // Expansion reaches the grandchild too.
            vm.ExpandAllLocations();
            Assert.True(root.LocationExpanded && hs.LocationExpanded && hospital.LocationExpanded);
            vm.CollapseAllLocations();
            Assert.False(root.LocationExpanded || hs.LocationExpanded || hospital.LocationExpanded);
        }

        [Fact]
        public void TagIsCheckedOnlyWhenEverySelectedLocationIsAMember_AndMembersAreListed()
        {
            Location root = Loc("Institution");
            Location hs = Loc("HS", root);
            Location hospital = Loc("Hospital", hs);
            Location ward = Loc("Ward", hospital);
            Location other = Loc("Other", hs);
            Location unmapped = Loc("OR 9", room: true);
            Tag tag = new Tag(1m, "Inpatient", null);
            LocationMapping_ViewModel vm = ViewModel(root, unmapped);
            // Membership is kept by location id and includes an unmapped room outside the tree.
            Set(vm, "tagMembers", new Dictionary<Tag, List<Guid>> { { tag, new List<Guid> { ward.CyvavikLocationID, unmapped.CyvavikLocationID } } });
            vm.Tags.Add(tag);

            vm.SelectedLocations.Add(ward);
            vm.LocationHierarchySelectionChanged();
            // The tag is checked when the only selected location is a member.
            Assert.True(tag.IsChecked);
            vm.SelectedLocations.Add(other);
            vm.LocationHierarchySelectionChanged();
            // Adding a non-member to the selection clears the check.
            Assert.False(tag.IsChecked);
            vm.SelectedLocations.Clear();
            vm.LocationHierarchySelectionChanged();
            // An empty selection leaves the tag unchecked.
            Assert.False(tag.IsChecked);

            // Tagging a member or untagging a non-member sends nothing.
            vm.SelectedLocations.Add(ward);
            vm.TagLocations(tag, vm.SelectedLocations);
            vm.UntagLocations(tag, new List<Location> { other });
            // The check is unchanged, since neither call altered membership.
            Assert.True(tag.IsChecked);

            vm.SelectedTag = tag;
            vm.ViewTagMembers();
            // Members are listed by name, OR 9 before Ward, including the unmapped room.
            Assert.Equal(new[] { unmapped, ward }, vm.TagMembers);
            // Each ancestor of a member in the tree is expanded so the member can be seen, while
            // Other, not an ancestor, stays collapsed.
            Assert.True(hospital.LocationExpanded && hs.LocationExpanded && root.LocationExpanded);
            Assert.False(other.LocationExpanded);
        }

        [Fact]
        public void WritesToTheCentralDatabaseAreRefusedBeforeConnecting()
        {
            // The refusal depends on both server and catalog: the same host with different casing,
            // a port or extra keys is still refused, and so is a test-suffixed catalog there,
            // while the last call shows the same catalog on localhost is not refused.
            Assert.Throws<InvalidOperationException>(() => CallDb("DeleteLocation", "Data Source=db-server.example;Initial Catalog=CYVAVIK", Guid.NewGuid()));
            Assert.Throws<InvalidOperationException>(() => CallDb("RenameLocation", "Data Source=db-server.example;Initial Catalog=cyvavik_TEST", Guid.NewGuid(), "x"));
            Assert.Throws<InvalidOperationException>(() => CallDb("DeleteLocation", "Data Source=DB-Server.example,1433;Initial Catalog=CYVAVIK;Connect Timeout=1", Guid.NewGuid()));
            // AddNewRooms swallows the refusal.
            CallDb("AddNewRooms", "Data Source=db-server.example;Initial Catalog=CYVAVIK", 1);
            // Any other database is written to (here it is not there).
            Assert.Throws<SqlException>(() => CallDb("UnmapLocation", "Data Source=localhost;Initial Catalog=CYVAVIK;Connect Timeout=1", Guid.NewGuid()));
        }
    }
}
