using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;


namespace BrideBex.STS
{
    /// <summary>
    /// Binds each radio button to one enum value through ConverterParameter.
    /// </summary>
    public class EnumToBoolConverter : IValueConverter
    {
        // IValueConverter interface implementation
        public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Object.Equals matches an enum only to the same enum value, so a plain string
            // parameter never matches. A null value throws here.
            return value.Equals(parameter);
        }
        // IValueConverter interface implementation
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the checked button writes back, so unchecking the others leaves the source
            // unchanged.
            return value.Equals(true) ? parameter : Binding.DoNothing;
            // Do nothing means no value sent to source (data is returned to source if it differs from the original binding source)
        }
    }
}
