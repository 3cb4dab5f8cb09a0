/*
 * Tracks one item's identity, version and download progress, and remembers the last distinct
 * version whenever Version changes.
 */
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;

namespace Dorbeza.Client.Linux.Models;

public class ItemState
{
    private MuseVersion _version;

    public ItemType ItemType { get; set; }
    public string? Id { get; set; }
    public string? Name { get; set; }
    public MuseVersion Version
    { 
        get => _version;
        set
        {
            // Assigning default clears the history. Assigning the current version again keeps it,
            // so 1.0, then 2.0, then 2.0 leaves PreviousVersion at 1.0.
            if (value == default)
            {
                PreviousVersion = default;
            }
            else if (value != _version)
            {
                PreviousVersion = _version;
            }

            _version = value;
        }
    }
    public MuseVersion PreviousVersion { get; private set; }
    public double Progress { get; set; }
    public DownloadState State { get; set; }
    public float BytesPerSecond { get; set; }
    public float SecondsRemaining { get; set; }
    public bool IsHidden { get; set; }
}
