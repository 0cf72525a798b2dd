/*
 * WPF converter that maps a DataRowState to a background brush: added rows get light green,
 * deleted rows tomato and modified rows yellow, and any other state (unchanged, detached) gets
 * white. It creates a new brush on each call. The value must be a DataRowState or the cast throws,
 * and ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Data;

namespace Configurator
{
    public class ValueToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {

            switch((DataRowState)value)
            {
                case DataRowState.Added:
                    return (new SolidColorBrush(Colors.LightGreen));

                case DataRowState.Deleted:
                    return (new SolidColorBrush(Colors.Tomato));

                case DataRowState.Modified:
                    return (new SolidColorBrush(Colors.Yellow));

                default:
                    return (new SolidColorBrush(Colors.White));
            }
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }  

    }
}
