// Stand-in for the core downloader library, which cannot be had here: downloader value types.
namespace MuseHub.Core.Downloader;

/// <summary>
/// What the downloader reports for an item. Not installed is None; while working it goes
/// WaitingForDownload, Downloading, Installing, then Installed.
/// </summary>
public enum DownloadState
{
    None,
    WaitingForDownload,
    Downloading,
    Installing,
    Installed,
    Paused,
    Unknown
}

/// <summary>
/// The state an item is found in at start-up.
/// </summary>
public enum InitialState
{
    NotInstalled,
    Installed,
    Downloading,
    Paused
}

public enum SetFolderResult
{
    Ok,
    FileIsReadOnly
}

public enum CheckForHubUpdateState
{
    NoUpdate,
    UpdateAvailable,
    Failed
}

/// <summary>
/// What is shown and remembered about an item being downloaded.
/// </summary>
public sealed class BaseDownloadInfo
{
    public BaseDownloadInfo(string id, string name, MuseVersion version, string metadata, bool isHidden)
    {
        Id = id;
        Name = name;
        Version = version;
        Metadata = metadata;
        IsHidden = isHidden;
    }

    public string Id { get; }
    public string Name { get; }
    public MuseVersion Version { get; }

    /// <summary>
    /// Free text kept with the request; this stand-in does not use it.
    /// </summary>
    public string Metadata { get; }

    public bool IsHidden { get; }
}

/// <summary>
/// Opaque list of instrument files, filled by MuseHubDownloader_addToInstrumentLibrary.
/// </summary>
public sealed class InstrumentLibrary
{
    internal List<FileEntry> Files { get; } = [];
}
