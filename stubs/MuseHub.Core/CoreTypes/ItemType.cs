// Stand-in for the core downloader library, which cannot be had here: item kinds.
namespace MuseHub.Core.CoreTypes;

public enum ItemType
{
    Library,
    Application,
    Element,
    Plugin
}
