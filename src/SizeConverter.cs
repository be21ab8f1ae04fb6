/*
 * Provides two one-way value converters for XAML bindings; ConvertBack throws on both.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Mul
{
    public class SizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Treats the parameter as a percentage of the bound number: 300 with parameter 50
            // gives 150.0.
            return System.Convert.ToDouble(value) * System.Convert.ToDouble(parameter) / 100.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class TextEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true when the string has text, inverted when the parameter converts to true.
            // Empty text with parameter True gives true.
            return (((string)value).Length != 0) ^ System.Convert.ToBoolean(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
