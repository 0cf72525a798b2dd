using System.Windows;
using System.Windows.Controls;

namespace BrideBex.CaseViewerV2.View.UtilityControls
{
    public class CollapsibleColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// The change callback routes values set through the dependency property, such as from a
        /// binding, into the CLR setter, which does the width swap.
        /// </summary>
        public static readonly DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(CollapsibleColumnDefinition),
                new FrameworkPropertyMetadata(false, (s, e) =>
                {
                    ((CollapsibleColumnDefinition)s).IsCollapsed = (bool)e.NewValue;
                }));

        private bool isCollapsed = false;

        public CollapsibleColumnDefinition()
        {
            // Whenever the user resizes the column we want to store this value as the expanded width.
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(WidthProperty, typeof(ColumnDefinition)).AddValueChanged(this, (sender, args) =>
            {
                if (!IsCollapsed)
                    ExpandedWidth = Width;
            });
        }

        /// <summary>
        /// Determines the width of the column when collapsed.
        /// </summary>
        public GridLength CollapsedWidth { get; set; }

        /// <summary>
        /// The width of the column when not collapsed.
        /// </summary>
        public GridLength ExpandedWidth { get; set; }

        /// <summary>
        /// Set to true to collapse the column.
        /// </summary>
        public bool IsCollapsed
        {
            get { return this.isCollapsed; }
            set
            {
                if (this.isCollapsed != value)
                {
                    // The flag changes before Width does, so the width listener ignores the
                    // collapse and never saves CollapsedWidth as ExpandedWidth.
                    this.isCollapsed = value;
                    Width = value ? this.CollapsedWidth : this.ExpandedWidth;
                }
            }
        }
    }
}
