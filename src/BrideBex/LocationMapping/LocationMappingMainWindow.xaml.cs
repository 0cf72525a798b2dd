/*
 * Code-behind for the location mapping window, which turns clicks, drags, dialogs and commands
 * into calls on one LocationMapping_ViewModel built from the given connection. The tree's
 * multi-selection is copied into the view model's SelectedLocations, and most handlers then act on
 * that shared list. Drag sources carry their bound object in the TextBlock Tag, and drop targets
 * read it back from the data object's first format. Export walks the location tree breadth-first,
 * turns each node into an ancestor path string, sorts the strings and writes them to one column of
 * an xlsx file.
 */
using GemBox.Spreadsheet;
using BrideBex.ConnectionManagement;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;

/** <summary>
 *  Logic for the location mapping viewer. The window translates user inputs
 *  to affected locations and passes them to the location mapping view model to perform.
 *  </summary>
 */

namespace BrideBex.LocationMapping
{
    public partial class LocationMappingMainWindow:Window
    {
        /// <summary>
        /// Created once in the constructor and shared by every handler; it is also the DataContext,
        /// so bindings and code-behind see the same state.
        /// </summary>
        LocationMapping_ViewModel viewModel;

        public LocationMappingMainWindow(CyvavikConnection connection)
        {
            // DataContext is set before InitializeComponent so that bindings resolve against the
            // view model as soon as the XAML elements are created.
            viewModel = new LocationMapping_ViewModel(connection);
            DataContext = viewModel;
            InitializeComponent();
        }

        #region Drag and Drop
        private void Location_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Starts the drag operation with the dragged location in the host location's
            //datacontext tracked
            DragDrop.DoDragDrop((TextBlock)sender, ((TextBlock)sender).Tag, DragDropEffects.Move);
        }

        private void Location_Drop(object sender, DragEventArgs e)
        {
            // The dragged object is read back through its first registered format, which is its
            // type's full name, so both Locations and other dragged items reach MoveLocation
            // untyped.
            viewModel.MoveLocation(e.Data.GetData(e.Data.GetFormats()[0]), ((TextBlock)sender).Tag);

            // The unmapped room list's selection is cleared only when the dragged object was a
            // Location.
            if (e.Data.GetFormats()[0] == "BrideBex.LocationMapping.Location")
            {
                UnmappedRoomListBox.UnselectAll();
            }
        }

        private void Add_Location(object sender, RoutedEventArgs e)
        {
            AddLocationDialogWindow_Viewmodel vm;
            AddLocationDialogWindow w;

            // A null result from GetSingleSelected leads to a root-level add offering only the
            // "Health System" type.
            Location target = viewModel.GetSingleSelected();
            if (target == null)
            {
                vm = new AddLocationDialogWindow_Viewmodel(new List<string> { "Health System" });
                w = new AddLocationDialogWindow(vm);
                if ((bool)w.ShowDialog())
                {
                    // add the location under the root node 
                    viewModel.AddLocation(vm.Name, vm.SelectedLocationType, null);
                }
                return;
            }

            // A child's allowed types come from its parent's type, so an untyped parent blocks the
            // add.
            if (target.LocationType == null || target.LocationType == "Unspecified")
            {
                MessageBox.Show("You cannot add a new location to the selected parent location, as it does not have a type. Please re-type the parent location first.");
                return;
            }

            List<string> types = viewModel.GetAllowedTypes(target);

            vm = new AddLocationDialogWindow_Viewmodel(types);
            w = new AddLocationDialogWindow(vm);
            if ((bool)w.ShowDialog())
            {
                viewModel.AddLocation(vm.Name, vm.SelectedLocationType, target);
            }
        }

        private void LocationHierarchy_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            viewModel.SelectedLocations.Clear();
            // The list is cleared and refilled from the tree on every change, so deselected items
            // drop out; LocationHierarchySelectionChanged runs only after the copy is complete.
            foreach (Location selectedItem in LocationHierarchy.SelectedItems)
            {
                viewModel.SelectedLocations.Add(selectedItem);
            }
            viewModel.LocationHierarchySelectionChanged();
        }

        private void Delete_Location(object sender, RoutedEventArgs e)
        {
            // Only the first selected location's children decide the prompt: with no children it
            // is deleted at once, otherwise the user must press OK.
            if (viewModel.SelectedLocations.Count == 0) return;
            if (viewModel.SelectedLocations[0].Children.Count == 0 || 
                MessageBox.Show("This will delete all sublocations and unmap all rooms in this location and all sublocations. Are you sure you want to proceed?",
                                "Warning", 
                                MessageBoxButton.OKCancel, 
                                MessageBoxImage.Warning)
                == MessageBoxResult.OK)
            {
                viewModel.DeleteLocation();
            }

        }

        /// <summary>
        /// Overload for the drop event on the unmapped list; the other Unmap_Location below handles
        /// the button and takes RoutedEventArgs.
        /// </summary>
        private void Unmap_Location(object sender, DragEventArgs e)
        {
            //Drop to the unmapped locations list unmaps the dragged location.
            //so move it to the null host.
            viewModel.MoveLocation(e.Data.GetData(e.Data.GetFormats()[0]), null);
        }

        /// <summary>
        /// Tag users can be dragged and dropped onto a location to add them to the tag members.
        /// This is mostly for convenience when adding tags after restructuring a hospital. 
        /// </summary>
        private void Tag_List_Drop(object sender, DragEventArgs e)
        {
            // Drops of anything other than a Location are ignored.
            object target = e.Data.GetData(e.Data.GetFormats()[0]);
            if (target is Location)
            {
                // The tag comes from the drop target's Tag, and the location comes from the drag
                // data.
                viewModel.Tag_Location((Tag)((TextBlock)sender).Tag, (Location)target);
            }
        }

        private void View_Tag_Members(object sender, RoutedEventArgs e)
        {
            viewModel.ViewTagMembers();
        }

        private void UnmappedRooms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the delta is passed, removed items then added items, so the view model keeps
            // its own running set of selected unmapped rooms.
            viewModel.UpdateSelectedUnmappedRooms(e.RemovedItems, e.AddedItems);
        }

        private void Map_Selected_Rooms(object sender, RoutedEventArgs e)
        {
            viewModel.MapSelectedRooms();
        }

        private void Tag_AddMember(object sender, RoutedEventArgs e)
        {
            // Acts on the whole current selection, not just one location; the tag comes from the
            // CheckBox's Tag.
            viewModel.TagLocations((Tag)((CheckBox)sender).Tag, viewModel.SelectedLocations);
        }
        private void Tag_RemoveMember(object sender, RoutedEventArgs e)
        {
            viewModel.UntagLocations((Tag)((CheckBox)sender).Tag, viewModel.SelectedLocations);
        }
        #endregion

        #region Single Element Events
        private void Unmap_Location(object sender, RoutedEventArgs e)
        {
            // With exactly one location selected, no prompt is shown; with more (or none), the
            // user must confirm with OK.
            if (viewModel.SelectedLocations.Count == 1 ||
                MessageBox.Show("This will unmap all selected rooms. Are you sure you want to proceed?",
                                "Warning",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning)
                == MessageBoxResult.OK)
            {
                viewModel.UnmapRooms(viewModel.SelectedLocations);
            }
        }

        private void Update_Location(object sender, RoutedEventArgs e)
        {
            UpdateLocationDialogWindow_Viewmodel vm;
            UpdateLocationDialogWindow w;

            Location target = viewModel.GetSingleSelected();
            if (target == null) return;
            //if you're updating the root note
            Location parent = target.Parent;
            // A root location has no parent, so it skips the type check and GetAllowedTypes is
            // called with null.
            if (parent == null)
            {
                //you can update institution names, but not types currently. 
            }
            else if (parent.LocationType == null || parent.LocationType == "Unspecified")
            {
                MessageBox.Show("You cannot retype the selected location because its parent location does not have a type. Please re-type the parent location first.");
                return;
            }

            List<string> types = viewModel.GetAllowedTypes(parent);

            vm = new UpdateLocationDialogWindow_Viewmodel(types, target.Name, target.LocationType);
            w = new UpdateLocationDialogWindow(vm);
            if ((bool)w.ShowDialog())
            {
                // Rename and retype are sent separately and only when the value changed; both act
                // on the view model's selection rather than on target.
                if (vm.Name != target.Name)
                {
                    viewModel.RenameLocation(vm.Name);
                }

                if (vm.SelectedLocationType != target.LocationType)
                {
                    viewModel.RetypeLocation(vm.SelectedLocationType);
                }
            }
        }

        #endregion

        private void Export(object sender, RoutedEventArgs e)
        {
            // The queue starts at the root's children, so the root gets no row of its own; its
            // name still appears as a prefix if it is on each child's Parent chain.
            Queue<Location> toProcess = new Queue<Location>(viewModel.RootLocation.Children);
            List<string> strings = new List<string>();
            Location current;
            string row;

            while (!toProcess.IsEmpty())
            {
                current = toProcess.Dequeue();
                row = ToFlatLocationString(current);
                strings.Add(row);

                foreach (Location child in current.Children)
                {
                    toProcess.Enqueue(child);
                }
            }

            // Each string starts with its ancestor path, so a parent sorts before its descendants,
            // since a string sorts before any longer string it prefixes: "North" comes before
            // "North > Ward A".
            strings.Sort();

            #region Export
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The default file name ends with today's date as year, month and day digits.
            saveFileDialog.FileName = "LocationMappings_" + DateTime.Now.ToString("yyyyMMdd");
            saveFileDialog.DefaultExt = ".xlsx";
            saveFileDialog.Filter = "Excel files (*.xlsx)|*.xlsx|All files (*.*)|*.*";

            Nullable<bool> result = saveFileDialog.ShowDialog();

            string saveFileName = null;

            if (result == true)
            {
                saveFileName = saveFileDialog.FileName;
            }
            else
            {
                // Cancelling the dialog ends the export before any workbook is built.
                return;
            }

            #endregion

            try
            {
                SpreadsheetInfo.SetLicense("YOUR-LICENSE-KEY");
                ExcelFile xlsx = new ExcelFile();
                ExcelWorksheet sheet = xlsx.Worksheets.Add("Locations");
                
                sheet.Cells[0, 0].Value = "Location Name";

                for (int i =0; i < strings.Count; i++)
                {
                    // Data starts at row 1 because row 0 holds the header.
                    sheet.Cells[i + 1, 0].Value = strings[i];
                }

                sheet.Columns[0].AutoFit();

                xlsx.Save(saveFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error was encountered while exporting location mappings. Please check the error log for more details.");
                CyvavikLogging.LogEvent("Failed to export location mappings", LogEventSeverity.Error, ex, "Location Mapping");
            }
        }

        private string ToFlatLocationString(Location input)
        {
            // The builder starts with the location's own name; each ancestor is then prepended.
            // For "Bed 3" under "Ward A" under "North", the steps give "Ward A > Bed 3", then
            // "North > Ward A > Bed 3".
            StringBuilder builder = new StringBuilder(input.Name);

            for (Location current = input.Parent; current != null; current = current.Parent)
            {
                // The separator is inserted before the name, so after both inserts at index 0 the
                // name comes first.
                builder.Insert(0, " > ");
                builder.Insert(0, current.Name);
            }

            return builder.ToString();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RunWizardCheck();
        }

        private void ExpandAll(object sender, RoutedEventArgs e)
        {
            viewModel.ExpandAllLocations();
        }

        private void CollapseAll(object sender, RoutedEventArgs e)
        {
            viewModel.CollapseAllLocations();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.UpdateDisplayedInstitution();
            // The view model is updated even during initialization; only the follow-up
            // RunWizardCheck waits until the window is loaded.
            if (!IsLoaded) return; // don't run if we're initializing the window.
            RunWizardCheck();
        }

        private void RunWizardCheck()
        {
            //disabling this because the user has asked me to stop doing it
        }

        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The sending control's Name is passed to MarkSelectedLocations; a sender that is not
            // a Control yields null and nothing is marked.
            string controlName = (sender as System.Windows.Controls.Control)?.Name;
            if (controlName is null) return;
            viewModel.MarkSelectedLocations(controlName);
        }

        private void PasteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is enabled only when exactly one location is selected; copy is always enabled.
            e.CanExecute = viewModel.SelectedLocations.Count == 1;
        }

        private void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.ApplyMarkedLocations();
        }
    }
}
