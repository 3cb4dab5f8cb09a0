using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Dorbeza.Client.Linux.Converters
{
    public class NullBoolConverter : IValueConverter
    {

        /// <summary>
        /// Only null or empty strings map to false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                null => false, //this will result in "visiblity = false"
                string str => !string.IsNullOrEmpty(str), //if string is anything but empty make visible
                _ => true
            }; //any other types of values are true, meaning should be visible
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
