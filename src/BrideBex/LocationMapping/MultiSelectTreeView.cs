/*
 * Keeps its own list of selected TreeViewItem containers beside the TreeView's single built-in
 * selection, marking them by background brush instead of IsSelected. Mouse presses are handled in
 * the preview phase, updating the list before the base class sees the click; after arrow, Home or
 * End keys the list is reset to the built-in selection. Replacing ItemsSource empties the list and
 * the anchor, since the old containers belong to the discarded items.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrideBex.LocationMapping
{
    /// <summary>
    /// TreeView that keeps several selected items: a click selects one, Ctrl+click toggles one and
    /// Shift+click selects the visible range from the last click. SelectedItems is up to date when
    /// SelectedItemChanged is raised.
    /// </summary>
    public class MultiSelectTreeView : TreeView
    {
        /// <summary>
        /// Containers rather than data items are stored; SelectedItems maps them to their
        /// DataContext in the order they were selected, and a container no longer owned by any
        /// ItemsControl is pruned on the next click.
        /// </summary>
        private readonly List<TreeViewItem> selectedContainers = new List<TreeViewItem>();
        /// <summary>
        /// Set by plain clicks, Ctrl+clicks and key moves but not by Shift+click, so repeated
        /// Shift+clicks all extend from the same start.
        /// </summary>
        private TreeViewItem anchor;

        public IList SelectedItems
        {
            get { return selectedContainers.Select(x => x.DataContext).ToList(); }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            TreeViewItem clicked = FindContainer(e.OriginalSource as DependencyObject);
            if (clicked != null)
            {
                // Containers of items that have left the tree are dropped first.
                selectedContainers.Where(x => ItemsControl.ItemsControlFromItemContainer(x) == null).ToList().ForEach(Unselect);

                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && anchor != null)
                {
                    List<TreeViewItem> visible = VisibleContainers(this).ToList();
                    // Example: visible containers A, B, C, D, E with anchor B (1) and a click on E
                    // (4) give Skip(1).Take(4), selecting B to E; if either is hidden under a
                    // collapsed parent its index is -1 and the selection is left alone.
                    int from = visible.IndexOf(anchor), to = visible.IndexOf(clicked);
                    if (from >= 0 && to >= 0)
                    {
                        Clear();
                        visible.Skip(System.Math.Min(from, to)).Take(System.Math.Abs(to - from) + 1).ToList().ForEach(Select);
                    }
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    if (selectedContainers.Contains(clicked)) Unselect(clicked); else Select(clicked);
                    anchor = clicked;
                }
                else
                {
                    Clear();
                    Select(clicked);
                    anchor = clicked;
                }
                // A click on the item the tree already holds as selected raises no change, so the
                // change is raised here for every click.
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(null, clicked.DataContext, SelectedItemChangedEvent));
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            // Arrow keys move the tree's own selection: the focused item is then selected alone.
            TreeViewItem focused = Keyboard.FocusedElement as TreeViewItem;
            // Only when the key moved the built-in selection to an item outside the list; a key
            // that leaves it on a listed item keeps the multi-selection.
            if (focused != null && focused.IsSelected && !selectedContainers.Contains(focused)
                && (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Home || e.Key == Key.End))
            {
                Clear();
                Select(focused);
                anchor = focused;
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(null, focused.DataContext, SelectedItemChangedEvent));
            }
            base.OnPreviewKeyUp(e);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            Clear();
            anchor = null;
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        private void Select(TreeViewItem container)
        {
            selectedContainers.Add(container);
            container.Background = Brushes.LightSteelBlue;
        }

        private void Unselect(TreeViewItem container)
        {
            selectedContainers.Remove(container);
            container.ClearValue(BackgroundProperty);
        }

        private void Clear()
        {
            // ToList copies first, because Unselect removes from the list being enumerated.
            selectedContainers.ToList().ForEach(Unselect);
        }

        private static TreeViewItem FindContainer(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                // Content elements that are not Visuals, such as a Run, have no visual parent, so
                // their logical parent is taken instead.
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element as TreeViewItem;
        }

        /// <summary>
        /// Yields containers depth-first in pre-order, which is their top-to-bottom order on
        /// screen; an item with no generated container is skipped along with its children.
        /// </summary>
        private static IEnumerable<TreeViewItem> VisibleContainers(ItemsControl parent)
        {
            foreach (object item in parent.Items)
            {
                TreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (container == null) continue;
                yield return container;
                if (container.IsExpanded)
                {
                    foreach (TreeViewItem child in VisibleContainers(container)) yield return child;
                }
            }
        }
    }
}
