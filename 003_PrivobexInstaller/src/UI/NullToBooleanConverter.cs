/*
 * Yields true for any non-null value and false for null, whatever target type is asked for; this
 * lets a binding test whether something is present.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Privobex.Installer.UI
{
    public sealed class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
