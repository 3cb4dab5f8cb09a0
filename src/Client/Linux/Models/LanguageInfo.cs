/*
 * Describes a selectable language built from a culture code, keeping the culture's normalized name
 * and its display name.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Dorbeza.Client.Linux.Models;

public class LanguageInfo : ObservableObject
{
    public LanguageInfo(string code)
    {
        var culture = new CultureInfo(code);
        Locale = culture.Name;
        DisplayName = culture.DisplayName;
    }
    
    public string Locale { get; set; }
    public string DisplayName { get; set; }

    /// <summary>
    /// Equality and hashing use Locale only. Because CultureInfo normalizes the name, instances
    /// built from "en-us" and "en-US" are equal. Other object types fall back to the base
    /// comparison.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is LanguageInfo other ? other.Locale.Equals(Locale) : base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return Locale.GetHashCode();
    }
}
