/*
 * A user control that adds three dependency properties for its XAML and parent bindings to use: a
 * brush, any element to show as an icon, and a selection flag. None of them registers metadata, so
 * each starts at its type default. That default is null for the brush and the element and false
 * for the flag. The constructor only loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideBex.DataDiagnostics.Views
{
    public partial class DiagnosticListItem : UserControl
    {
        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("Color", typeof(Brush), typeof(DiagnosticListItem));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public static readonly DependencyProperty IconControlProperty =
        DependencyProperty.Register("IconControl", typeof(UIElement), typeof(DiagnosticListItem));

        /// <summary>
        /// Typed as UIElement rather than an image, so any visual tree can be placed in the icon
        /// slot.
        /// </summary>
        public UIElement IconControl
        {
            get { return (UIElement)GetValue(IconControlProperty); }
            set { SetValue(IconControlProperty, value); }
        }


        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(DiagnosticListItem));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public DiagnosticListItem()
        {
            InitializeComponent();
        }
    }
}
