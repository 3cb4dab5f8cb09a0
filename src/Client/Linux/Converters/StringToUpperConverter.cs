/*
 * Upper-cases bound strings using the current culture rather than the culture argument, and passes
 * other values through unchanged; converting back is not supported.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Dorbeza.Client.Linux.Converters;

public class StringToUpperConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is string str ? str.ToUpper() : value;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
