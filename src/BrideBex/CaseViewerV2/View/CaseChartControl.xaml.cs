/*
 * Code-behind for the case chart view that turns chart, menu and record-panel events into changes
 * on the CaseChartControlViewModel held in DataContext. Most handlers cast DataContext to that
 * view model on every call rather than caching it, so the DataContext must already be set when
 * they fire. Clicks on charts and labels replace SelectedItem. Clicks inside the record panel
 * first copy the current selection into PreviousSelectedItem. Back navigation restores the object
 * carried by its event args, and a DataContext change clears RecordList's history.
 */
using BrideBex.CaseViewerV2.Model;
using BrideBex.CaseViewerV2.View.ContentAreas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for CaseChartControl.xaml
    /// </summary>
    public partial class CaseChartControl : UserControl
    {
        public CaseChartControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A single data-point click replaces any current selection with just that record.
        /// </summary>
        private void CaseViewerChartList_DataPointClicked(object sender, DataPointClickedEventArgs e)
        {
            (DataContext as ContentAreas.CaseChartControlViewModel).SelectedItem = e.RecordClicked;
        }

        /// <summary>
        /// Builds a list selection from a clicked label, narrowing the list's element type when
        /// every record shares one subtype.
        /// </summary>
        private void CaseViewerChartList_ChartLabelClicked(object sender, ChartLabelClickedEventArgs e)
        {
            List<GenericRecord> selectedObject = null;

            var currentSelection = (DataContext as ContentAreas.CaseChartControlViewModel).SelectedItem;
            selectedObject = e.ListClicked;
            // With Append, the existing list selection is merged with the clicked list, and Union
            // drops duplicates. For example, current [A, B] plus clicked [B, C] gives [A, B, C]. A
            // previous List<MedRecord> selection passes both type checks through interface
            // covariance.
            if (e.Append && currentSelection is IEnumerable<object>)
                selectedObject = (currentSelection as IEnumerable<GenericRecord>).ToList().Union(e.ListClicked).ToList();
            //if we are dealing with pure med or pure staff lists, convert them to those lists.
            bool isMed = true;
            // isMed stays true only if no record fails the MedRecord check. An empty list leaves
            // both flags true, so it becomes an empty List<MedRecord>.
            foreach(GenericRecord rec in selectedObject)
            {
                if (!(rec is MedRecord))
                {
                    isMed = false;
                    break;
                }
            }
            bool isStaff = true;
            foreach(GenericRecord rec in selectedObject)
            {
                if (!(rec is StaffRecord))
                {
                    isStaff = false;
                    break;
                }
            }
            // The med check runs first, and a list that is neither all-med nor all-staff stays a
            // List<GenericRecord>.
            if (isMed)
            {
                (DataContext as ContentAreas.CaseChartControlViewModel).SelectedItem = selectedObject.Cast<MedRecord>().ToList();
            }
            else if (isStaff)
            {
                (DataContext as ContentAreas.CaseChartControlViewModel).SelectedItem = selectedObject.Cast<StaffRecord>().ToList();
            }
            else (DataContext as ContentAreas.CaseChartControlViewModel).SelectedItem = selectedObject;
        }

        private void RecordInfoControl_CloseClicked(object sender, RoutedEventArgs e)
        {
            (DataContext as ContentAreas.CaseChartControlViewModel).SelectedItem = null;
        }

        /// <summary>
        /// Saves the current selection before replacing it, so the panel can navigate back.
        /// </summary>
        private void RecordInfoControl_RecordClicked(object sender, DataPointClickedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            dataContext.PreviousSelectedItem = dataContext.SelectedItem;
            // A DerivedDuration is not shown itself; its OriginalValues become the selection.
            if (e.RecordClicked is DerivedDuration duration)
            {
                dataContext.SelectedItem = duration.OriginalValues;
                return;
            }
            dataContext.SelectedItem = e.RecordClicked;
        }

        /// <summary>
        /// The restored selection comes from the event args, not from the view model's
        /// PreviousSelectedItem.
        /// </summary>
        private void RecordInfoControl_BackClicked(object sender, HistoryBackEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            dataContext.SelectedItem = e.PreviousObject;
        }

        private void ZoomPreset_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            // The menu item's header text is used as the preset name, so the header must match a
            // name ZoomPreset accepts.
            string preset = (sender as MenuItem).Header.ToString();
            dataContext.ZoomPreset(preset);
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            dataContext.ZoomIn();
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            dataContext.ZoomOut();
        }

        /// <summary>
        /// Reset uses the same "Anesthesia" preset as a double-click on the chart list.
        /// </summary>
        private void ZoomReset_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            dataContext.ZoomPreset("Anesthesia");
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            // Frozen and scrolling groups are both closed so the two panes stay consistent.
            foreach (var group in dataContext.FrozenChartGroups)
            {
                group.IsOpen = false;
            }
            foreach (var group in dataContext.ChartGroups)
            {
                group.IsOpen = false;
            }
        }

        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            foreach (var group in dataContext.FrozenChartGroups)
            {
                group.IsOpen = true;
            }
            foreach (var group in dataContext.ChartGroups)
            {
                group.IsOpen = true;
            }
        }

        private void ScrollViewer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// A new view model gets a fresh back history, so back navigation never returns records
        /// from the previous context.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            RecordList.ResetHistory();
        }

        /// <summary>
        /// Scrolls to a chart section by breadth-first search of the visual tree under
        /// UnfrozenScrollViewer.
        /// </summary>
        private void SectionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (e.Source != null)
            {
                var group = ((e.Source as MenuItem).DataContext as ChartGroup);

                Queue<DependencyObject> queue = new Queue<DependencyObject>();
                queue.Enqueue(UnfrozenScrollViewer);
                FrameworkElement elementToBringIntoView = null;

                while (queue.Count > 0)
                {
                    var currentItem = queue.Dequeue();
                    var currentFrameworkElement = currentItem as FrameworkElement;
                    //is this the element for the group? stop looking
                    if (currentFrameworkElement?.DataContext == group)
                    {
                        elementToBringIntoView = currentFrameworkElement;
                        break;
                    }

                    //Otherwise, look at this element
                    int count = VisualTreeHelper.GetChildrenCount(currentItem);

                    //try any children
                    for (int i = 0; i < count; i++)
                    {
                        queue.Enqueue(VisualTreeHelper.GetChild(currentItem, i));
                    }
                }

                //bring it into view.
                elementToBringIntoView?.BringIntoView();
            }
        }

        private void NoteShortcut_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            // First throws InvalidOperationException if no group is named "Notes".
            var noteGroup = dataContext.ChartGroups.First(x => x.GroupName == "Notes");
            List<GenericRecord> notes = new List<GenericRecord>();

            foreach(var chart in noteGroup.Charts)
            {
                // Charts with null or empty OriginalRecords add nothing.
                if (chart.OriginalRecords == null || chart.OriginalRecords.Count == 0)
                {
                    continue;
                }

                notes.AddRange(chart.OriginalRecords);
            }

            // Nullable.Compare puts records with a null ListingTime before any with a value. A
            // null, 10:00 and 09:00 sort as null, 09:00, 10:00.
            notes.Sort((a, b) => Nullable.Compare(a.ListingTime, b.ListingTime));
            dataContext.SelectedItem = notes;
        }

        /// <summary>
        /// A double-click on the chart list resets the zoom to the "Anesthesia" preset.
        /// </summary>
        private void CaseViewerChartList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var dataContext = DataContext as ContentAreas.CaseChartControlViewModel;
            dataContext.ZoomPreset("Anesthesia");
        }
    }
}
