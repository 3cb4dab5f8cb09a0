/*
 * Maps a locale string to the matching LanguageInfo in L.LanguageCodes and back again. Locales are
 * compared case-insensitively, and an unknown locale or a non-string value yields null.
 */
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Dorbeza.Client.Linux.Models;

namespace Dorbeza.Client.Linux.Converters;

public class LanguageConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string locale)
        {
            return L.LanguageCodes.FirstOrDefault(x => string.Equals(x.Locale, locale, StringComparison.OrdinalIgnoreCase))!;
        }

        return null!;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is LanguageInfo info)
        {
            // Returns the locale of the selected entry, so a two-way binding stores the plain
            // locale string.
            return info.Locale;
        }

        return null!;
    }
}
