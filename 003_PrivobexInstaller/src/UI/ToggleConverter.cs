/*
 * A binding converter that negates a bool in both directions. A null value maps to false for a
 * bool target and to null for a bool? target. Any other target type throws ArgumentException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Privobex.Installer.UI
{
    public sealed class ToggleConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType);
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Convert(value, targetType);
        private static object Convert(object value, Type targetType)
        {
            if (targetType != typeof(bool) && targetType != typeof(bool?))
                throw new ArgumentException();

            if (value == null)
                return targetType == typeof(bool) ? (object)false : null;

            // A value that is not a boxed bool throws InvalidCastException here.
            return !(bool)value;
        }
    }
}
