// Stand-in for FontAwesomeIconProvider of the Projektanker.Icons.Avalonia.FontAwesome package (not served by
// any registry here). It maps the "fa-solid fa-NAME" values the views use to glyphs of the Font Awesome 4.7
// font that Debian's fonts-font-awesome installs (fontconfig family "FontAwesome"). Only the names the views use.
using Avalonia.Media;

namespace Projektanker.Icons.Avalonia.FontAwesome;

public sealed class FontAwesomeIconProvider : IIconProvider
{
    private static readonly FontFamily Font = new("FontAwesome");

    // View name -> Font Awesome 4.7 code point (4.7 name in the comment where it differs).
    private static readonly Dictionary<string, char> Glyphs = new()
    {
        ["arrow-down"] = '\uf063',
        ["circle-notch"] = '\uf1ce',  // circle-o-notch
        ["gear"] = '\uf013',
        ["hard-drive"] = '\uf0a0',    // hdd-o
        ["language"] = '\uf1ab',
        ["list"] = '\uf03a',
        ["music"] = '\uf001',
        ["pause"] = '\uf04c',
        ["play"] = '\uf04b',
        ["rotate-right"] = '\uf01e',
        ["stop"] = '\uf04d',
        ["trash"] = '\uf1f8',
        ["user"] = '\uf007',
        ["video"] = '\uf03d',         // video-camera
        ["xmark"] = '\uf00d',         // times
    };

    public bool TryGetGlyph(string value, out FontFamily font, out string glyph)
    {
        font = Font;
        glyph = "";
        // "fa-solid fa-user": the style token is ignored (4.7 has one style), the other fa- token names the icon.
        foreach (var token in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (token.StartsWith("fa-") && Glyphs.TryGetValue(token[3..], out var c))
            {
                glyph = c.ToString();
                return true;
            }
        }
        return false;
    }
}
