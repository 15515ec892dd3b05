/*
 * A pass-through binding converter that breaks into the debugger on every conversion in either
 * direction and returns the value unchanged.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace MetV6
{
    public class DebugConverter : IValueConverter
    {
        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }

        public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }
    }
}
