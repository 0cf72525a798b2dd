/*
 * Shows a record's details in a user control and turns clicks inside it into RecordClicked events;
 * the control never sets its own DataContext, so whoever handles those events changes what is
 * shown. Drilling into a list value pushes the current DataContext onto a history stack, which
 * Back pops to return, and which Prev and Next need to be non-empty before they cycle through
 * sibling records. Siblings come from the parent note's details when there are at least two,
 * otherwise from the saved DataContext if it is a sequence of records. A separate class builds a
 * sample note with fixed values.
 */
using BrideBex.CaseViewerV2.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View.UtilityControls {
    /// <summary>
    /// Interaction logic for RecordInfoControl.xaml
    /// </summary>
    public partial class RecordInfoControl : UserControl {

        public RecordInfoControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the DataContext values that were current before each drill-in, most recent on top;
        /// while it is empty, Back, Prev and Next return without raising anything.
        /// </summary>
        private Stack<object> itemHistory = new Stack<object>();
        /// <summary>
        /// Replacing the stack and hiding all three navigation buttons puts the control back at a
        /// fresh starting point with no way back.
        /// </summary>
        public void ResetHistory() {
            itemHistory = new Stack<object>();
            BackButton.Visibility = Visibility.Hidden;
            PrevButton.Visibility = Visibility.Hidden;
            NextButton.Visibility = Visibility.Hidden;
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            this.CloseClicked?.Invoke(this, e);
        }

        public event EventHandler<RoutedEventArgs> CloseClicked;

        private void ListValue_Click(object sender, RoutedEventArgs e) {
            GenericRecord record = (sender as Button).DataContext as GenericRecord;

            // Need to store current item first so can go back to it
            itemHistory.Push(this.DataContext);

            // The buttons are revealed only after the push, because Back, Prev and Next all need
            // at least one history entry to act.
            BackButton.Visibility = Visibility.Visible;
            PrevButton.Visibility = Visibility.Visible;
            NextButton.Visibility = Visibility.Visible;
            // The record is null when the button's DataContext is not a GenericRecord; the event
            // is still raised with that null.
            this.RecordClicked?.Invoke(this, new DataPointClickedEventArgs() { RecordClicked = record});
        }

        public event EventHandler<DataPointClickedEventArgs> RecordClicked;

        private void Back_Click(object sender, RoutedEventArgs e) {
            if (this.itemHistory.Count == 0) { return; }

            // The popped value is whatever DataContext was current before the matching drill-in,
            // which need not be a GenericRecord, hence the object type.
            object recordOpened = itemHistory.Pop();
            this.RecordClicked?.Invoke(this, new DataPointClickedEventArgs() { RecordClicked = recordOpened, RecordExiting = this.DataContext});

            // Back stays visible while older entries remain, but Prev and Next are hidden after
            // every Back step, even if entries remain.
            if (itemHistory.Count == 0) {
                BackButton.Visibility = Visibility.Hidden;
            }
            PrevButton.Visibility = Visibility.Hidden;
            NextButton.Visibility = Visibility.Hidden;
        }

        private void Parent_Click(object sender, RoutedEventArgs e) {
            // Jumps to the parent of the detail shown on the button without pushing onto or
            // popping the history stack, and sends no RecordExiting value.
            var record = this.FindParent(sender);
            if (record == null) { return; }

            this.RecordClicked?.Invoke(this, new DataPointClickedEventArgs() { RecordClicked = record });

            if (itemHistory.Count == 0) {
                BackButton.Visibility = Visibility.Hidden;
            }
        }

        private void Prev_Click(object sender, RoutedEventArgs e) {
            if (this.itemHistory.Count == 0) { return; }

            List<GenericRecord> allRelatedRecords = null;

            // Siblings come from the parent note's details only when it has at least two; a parent
            // with a single detail falls through to the history source.
            var parentRecord = this.FindParent(sender);
            if ((parentRecord as NoteRecord)?.Details?.Count > 1) {
                allRelatedRecords = (parentRecord as NoteRecord).Details.Cast<GenericRecord>().ToList();
            }

            if (allRelatedRecords == null) {
                // Fallback source is the DataContext saved at the last drill-in, used only if it
                // is a sequence of GenericRecord; Peek leaves it on the stack so Back can still
                // return there.
                allRelatedRecords = (itemHistory.Peek() as IEnumerable<GenericRecord>)?.ToList();
                if (allRelatedRecords == null) { return; }
            }

            var record = (sender as Button).DataContext as GenericRecord;

            // Wraps backwards: with three records, index 0 goes to 2 and index 2 goes to 1; a
            // record not found in the list lands on index 0.
            int idx = allRelatedRecords.IndexOf(record);
            if (idx == -1) { idx = 0; }
            else if (idx == 0) { idx = allRelatedRecords.Count - 1; }
            else { idx--; }
            GenericRecord nextRecord = allRelatedRecords[idx];

            this.RecordClicked?.Invoke(this, new DataPointClickedEventArgs() { RecordClicked = nextRecord, RecordExiting = this.DataContext });

            if (itemHistory.Count == 0) {
                BackButton.Visibility = Visibility.Hidden;
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e) {
            if (this.itemHistory.Count == 0) { return; }

            List<GenericRecord> allRelatedRecords = null;

            var parentRecord = FindParent(sender);
            if ((parentRecord as NoteRecord)?.Details?.Count > 1) {
                allRelatedRecords = (parentRecord as NoteRecord).Details.Cast<GenericRecord>().ToList();
            }

            if (allRelatedRecords == null) {
                allRelatedRecords = (itemHistory.Peek() as IEnumerable<GenericRecord>)?.ToList();
                if (allRelatedRecords == null) { return; }
            }

            var record = (sender as Button).DataContext as GenericRecord;

            // Wraps forwards: with three records, index 2 goes to 0 and index 0 goes to 1; a
            // record not found in the list also lands on index 0.
            int idx = allRelatedRecords.IndexOf(record);
            if (idx == -1) { idx = 0; }
            else if (idx == allRelatedRecords.Count - 1) { idx = 0; }
            else { idx++; }
            GenericRecord nextRecord = allRelatedRecords[idx];

            this.RecordClicked?.Invoke(this, new DataPointClickedEventArgs() { RecordClicked = nextRecord, RecordExiting = this.DataContext });

            if (itemHistory.Count == 0) {
                BackButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Checks the button's DataContext against three detail record types in turn and returns
        /// the first non-null Parent, or null when none matches or every parent is null.
        /// </summary>
        private object FindParent(object sender) {
            NoteDetailRecord detailRecord = (sender as Button).DataContext as NoteDetailRecord;
            PreopDetailRecord preopRecord = (sender as Button).DataContext as PreopDetailRecord;
            UncategorizedObsDetailRecord uncatObsRecord = (sender as Button).DataContext as UncategorizedObsDetailRecord;

            object parentRecord = detailRecord?.Parent;
            if (parentRecord == null) {
                parentRecord = preopRecord?.Parent;
                if (parentRecord == null) {
                    parentRecord = uncatObsRecord?.Parent;
                }
            }
            return parentRecord;
        }

        public event EventHandler<HistoryBackEventArgs> BackClicked;

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e) {
            // Only the Value column is sorted by this code; for other columns Handled stays false
            // and the DataGrid sorts them itself.
            if (e.Column.Header.ToString() == "Value") {
                e.Handled = true;

                // A column that is unsorted or descending becomes ascending, and an ascending one
                // becomes descending.
                var direction = (e.Column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                e.Column.SortDirection = direction;

                DataGrid dataGrid = sender as DataGrid;

                ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);

                // Old sort descriptions are cleared first so they do not pile up; rows are then
                // ordered by NumericValue, with Value breaking ties between equal numeric values.
                dataView.SortDescriptions.Clear();
                SortDescription sd = new SortDescription("NumericValue", direction);
                dataView.SortDescriptions.Add(sd);
                sd = new SortDescription("Value", direction);
                dataView.SortDescriptions.Add(sd);
            }
        }
    }

    /// <summary>
    /// Supplies fixed sample data for the control: a note timestamped with the current time whose
    /// concept list holds the same metadata object twice.
    /// </summary>
    public class RecordInfoControlViewModelDesign {
        public String RecordType { get; set; }
        public GenericRecord Record { get; set; }

        public RecordInfoControlViewModelDesign() {
            this.RecordType = "Note";

            CyvavikConcept concept = new CyvavikConcept { ConceptId = -999, ConceptName = "Long fake concept name", Alias = "Fake concept" };

            ConceptMetadata conceptMetadata = new ConceptMetadata() {
                MappedAs = concept,
                OriginalVariableId = "12345",
                OriginalVariableName = "Some random variable"
            };

            this.Record = new NoteRecord() {
                Time = DateTime.Now, Value = "This is a fake note to preview the layout in the designer.", Comment = "This is a value I made up for testing purposes.", Concepts = new List<ConceptMetadata>() {
                    conceptMetadata, conceptMetadata
                }
            };
        }
    }
}
