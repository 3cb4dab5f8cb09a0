/*
 * XAML markup extension that resolves Key through L when the markup loads; TextMode picks the
 * plain, lower-case or upper-case form.
 */
using Avalonia.Markup.Xaml;

namespace Dorbeza.Client.Linux.Extensions;

public class LocalizeExtension : MarkupExtension
{
    public string Key { get; set; }

    public enum Mode
    {
        Normal,
        Lower,
        Upper,
    }

    public Mode TextMode { get; set; } = Mode.Normal;

    public LocalizeExtension(string key)
    {
        Key = key;
    }

    /// <summary>
    /// Returns the string itself rather than a binding, so the element keeps the text that was
    /// resolved at load time.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return TextMode switch
        {
            Mode.Lower => L.LocalizeLower(Key),
            Mode.Upper => L.LocalizeUpper(Key),
            _ => L.Localize(Key)
        };
    }
}
