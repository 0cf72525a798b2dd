/*
 * Defines a Button subclass whose label, tooltip text, tooltip image path and tooltip on/off
 * switch are WPF dependency properties, so styles, templates and bindings can target them. The
 * static constructor points the default style key at this type, so WPF applies a style keyed on
 * AppLauncherButton instead of the plain Button look.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrideBex
{
    /// <summary>
    /// A reusable button that can become a rounded app launcher button with a description and image tooltip.
    /// </summary>
    public class AppLauncherButton : Button
    {
        /// <summary>
        /// Defaults when nothing is set: label "Button", empty strings for both tooltip fields, and
        /// tooltip enabled true.
        /// </summary>
        public static readonly DependencyProperty ButtonLabelProperty
            = DependencyProperty.Register("ButtonLabel", typeof(string), typeof(AppLauncherButton), new PropertyMetadata("Button"));
        public static readonly DependencyProperty ToolTipDescriptionProperty
            = DependencyProperty.Register("ToolTipDescription", typeof(string), typeof(AppLauncherButton), new PropertyMetadata(""));
        /// <summary>
        /// The image source is held as a plain string path rather than an ImageSource.
        /// </summary>
        public static readonly DependencyProperty ToolTipImageSourceProperty
            = DependencyProperty.Register("ToolTipImageSource", typeof(string), typeof(AppLauncherButton), new PropertyMetadata(""));
        /// <summary>
        /// Declared as a nullable bool, so null is a third state apart from true and false.
        /// </summary>
        public static readonly DependencyProperty ToolTipEnabledProperty
            = DependencyProperty.Register("ToolTipEnabled", typeof(bool?), typeof(AppLauncherButton), new PropertyMetadata(true));

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue; bindings and styles set the
        /// dependency property directly, so extra logic placed in a setter would not run for them.
        /// </summary>
        public string ButtonLabel
        {
            get { return (string)GetValue(ButtonLabelProperty); }
            set { SetValue(ButtonLabelProperty, value); }
        }

        public string ToolTipDescription
        {
            get { return (string)GetValue(ToolTipDescriptionProperty); }
            set { SetValue(ToolTipDescriptionProperty, value); }
        }

        public string ToolTipImageSource
        {
            get { return (string)GetValue(ToolTipImageSourceProperty); }
            set { SetValue(ToolTipImageSourceProperty, value); }
        }

        public bool? ToolTipEnabled
        {
            get { return (bool?)GetValue(ToolTipEnabledProperty); }
            set { SetValue(ToolTipEnabledProperty, value); }
        }

        static AppLauncherButton()
        {
            // Without this override the control would keep the base Button default style and
            // ignore a template written for this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AppLauncherButton), new FrameworkPropertyMetadata(typeof(AppLauncherButton)));
        }
    }
}
