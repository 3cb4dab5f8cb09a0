// Stand-in for the core downloader library, which cannot be had here: the downloader's state
// file (JSON in the internal data location).
using System.Text.Json.Serialization;
using MuseHub.Core.CoreTypes;

namespace MuseHub.Core.Downloader;

internal sealed class StateFile
{
    public int Format { get; set; } = 1;
    public List<ItemRecord> Items { get; set; } = [];
}

/// <summary>
/// An installed item, one being downloaded (Pending set), or both while an update runs.
/// </summary>
internal sealed class ItemRecord
{
    public ItemType Type { get; set; }
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsHidden { get; set; }
    public string? InstalledVersion { get; set; }
    public List<string> InstalledFiles { get; set; } = [];
    public PendingDownload? Pending { get; set; }
}

internal sealed class PendingDownload
{
    public string Version { get; set; } = "";
    public string InstallRoot { get; set; } = "";
    public string StagingFolder { get; set; } = "";
    public List<FileEntry> Files { get; set; } = [];
}

internal sealed class FileEntry
{
    public string Url { get; set; } = "";
    public string LocalPath { get; set; } = "";
    public string Md5 { get; set; } = "";
    public long Size { get; set; } = -1;
}

/// <summary>
/// Answer of the program-update feed: {"version":"X.Y.Z","url":"..."}.
/// </summary>
internal sealed class HubUpdateInfo
{
    public string? Version { get; set; }
    public string? Url { get; set; }
}

[JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(StateFile))]
[JsonSerializable(typeof(HubUpdateInfo))]
internal partial class StateJsonContext : JsonSerializerContext;
