/*
 * Maps a DataRowState to a font style: unchanged rows get normal, and any other state gets italic.
 * The value must be a DataRowState, and ConvertBack always throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Data;

namespace Configurator
{
    public class ValueToFontConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {

            if ((DataRowState)value == DataRowState.Unchanged)
            {
                return FontStyles.Normal;
            }
            else
            {
                return FontStyles.Italic;
            }
        }

        public object ConvertBack(object value, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
