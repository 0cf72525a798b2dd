/*
 * One-way multi-binding converter that gives the first value as a percentage of the second, for
 * example 25 and 200 give 12.5; ConvertBack is not supported.
 */
using System;
using System.Windows.Data;

namespace BrideBex.NSQIP
{
    class MultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (double)values[0] * 100 / (double)values[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
