/*
 * Turns a DisplayMode value into a fixed label for display through WPF data binding, and supports
 * conversion in that one direction only.
 */
using ImportManagerVariableMapper.Data;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ImportManagerVariableMapper.Logic
{
    /// <summary>
    /// Used to display DisplayModes as a more human-readable output.
    /// </summary>
    public class DisplayModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast means a null or non-DisplayMode value throws here instead of
            // reaching the default label.
            var enumValue = (DisplayMode)value;

            switch (enumValue)
            {
                case DisplayMode.All:
                    return "All Variables";
                case DisplayMode.UnmappedOnly:
                    return "Unmapped Variables Only";
                case DisplayMode.MappedOnly:
                    return "Mapped Variables Only";
                case DisplayMode.ExcludedOnly:
                    return "Excluded Variables Only";
                case DisplayMode.PremappedOnly:
                    return "Pre-Mapped Variables Only";
                case DisplayMode.SkippedOnly:
                    return "Skipped Variables Only";
                // Any value outside the six named cases, such as an undefined integer cast to
                // DisplayMode, gets this text instead of an exception.
                default:
                    return "Invalid display mode";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Labels are never parsed back, so a binding that writes to its source through this
            // converter throws.
            throw new NotSupportedException();
        }
    }
}
