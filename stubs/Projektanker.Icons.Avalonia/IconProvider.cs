// Stand-in for IconProvider of the Projektanker.Icons.Avalonia package (not served by any registry here):
// the registry of icon providers that Icon asks for the glyph of a value such as "fa-solid fa-user".
using Avalonia.Media;

namespace Projektanker.Icons.Avalonia;

/// <summary>Turns an icon value into a glyph (a font and the text to draw with it).</summary>
public interface IIconProvider
{
    bool TryGetGlyph(string value, out FontFamily font, out string glyph);
}

public sealed class IconProvider
{
    private readonly List<IIconProvider> _providers = new();

    public static IconProvider Current { get; } = new();

    public IconProvider Register<T>() where T : IIconProvider, new()
    {
        _providers.Add(new T());
        return this;
    }

    internal bool TryGetGlyph(string? value, out FontFamily font, out string glyph)
    {
        font = FontFamily.Default;
        glyph = "";
        if (string.IsNullOrWhiteSpace(value))
            return false;
        foreach (var provider in _providers)
            if (provider.TryGetGlyph(value, out font, out glyph))
                return true;
        return false;
    }
}
