/*
 * Forwards the button and record-panel clicks of the all-observations search to its
 * GlobalSearchViewModel, which is read from DataContext on each click. Cart changes save an undo
 * state first, so Undo can reverse them.
 */
using BrideBex.CaseViewerV2.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View
{
    /// <summary>
    /// Interaction logic for GlobalSearchControl.xaml (the all-observations search).
    /// </summary>
    public partial class GlobalSearchControl : UserControl
    {
        public GlobalSearchControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read on each use, so a new DataContext takes effect at once.
        /// </summary>
        private GlobalSearchViewModel ViewModel => DataContext as GlobalSearchViewModel;

        private void Preset_Click(object sender, RoutedEventArgs e)
        {
            // Each preset button's DataContext is a name/text pair, and the text becomes the
            // search string.
            ViewModel.SearchString = ((KeyValuePair<string, string>)((Button)sender).DataContext).Value;
        }

        private void AddToCart_Click(object sender, RoutedEventArgs e)
        {
            // Date headers are not records to keep.
            var record = ((Button)sender).DataContext as GenericRecord;
            if (record == null || record is DateRecord) return;
            // The state is saved before the change, so ApplyUndo returns the cart to how it was
            // before this click.
            ViewModel.SaveUndoState();
            ViewModel.AddRecordToCart(record);
        }

        private void RemoveFromCart_Click(object sender, RoutedEventArgs e)
        {
            var record = ((Button)sender).DataContext as GenericRecord;
            if (record == null || record is DateRecord) return;
            ViewModel.SaveUndoState();
            ViewModel.RemoveItemFromCart(record);
        }

        private void Undo_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ApplyUndo();
        }

        private void RecordInfoControl_CloseClicked(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedItem = null;
        }

        private void RecordInfoControl_RecordClicked(object sender, DataPointClickedEventArgs e)
        {
            // The shown item becomes the previous one before the clicked record replaces it.
            ViewModel.PreviousSelectedItem = ViewModel.SelectedItem;
            ViewModel.SelectedItem = e.RecordClicked;
        }
    }
}
