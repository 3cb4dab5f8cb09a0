// Stand-in for the GraphQL API server (and file/update host) that the program talks to.
// This file: the catalog data model (read from catalog.json) and the generated file contents.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CosmosApiServer;

public sealed record Catalog(List<Library> Libraries)
{
    static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };

    // Read on every request, so a test can change the file (e.g. raise a version) while the server runs.
    public static Catalog Load(string path) =>
        JsonSerializer.Deserialize<Catalog>(File.ReadAllText(path), Options) ?? throw new InvalidDataException("empty catalog");

    public Library? Find(string? id) => Libraries.FirstOrDefault(l => l.Id == id);
}

public sealed record Library(
    string Id, string Title, string? Subtitle, string Description, string? WhatIsNew,
    Partner Partner, string IconColor, string LatestVersion, string ReleaseDate,
    List<string>? Features, List<Preview>? Previews,
    Dictionary<string, LocalizedText>? Localized, List<Instrument> Instruments)
{
    public IEnumerable<FileEntry> Files => Instruments.SelectMany(i => new[] { i.Definition, i.Samples }).OfType<FileEntry>();

    // "de-DE" matches "de-DE" first, then any "de-*"; otherwise null (the catalog's own text is used).
    public LocalizedText? For(string? locale)
    {
        if (Localized is null || string.IsNullOrEmpty(locale)) return null;
        locale = locale.Replace('_', '-');
        var exact = Localized.FirstOrDefault(kv => string.Equals(kv.Key, locale, StringComparison.OrdinalIgnoreCase)).Value;
        var lang = locale.Split('-')[0] + "-";
        return exact ?? Localized.FirstOrDefault(kv => kv.Key.StartsWith(lang, StringComparison.OrdinalIgnoreCase)).Value;
    }
}

public sealed record Partner(string Name);
public sealed record Preview(string? Title, string Type);
public sealed record LocalizedText(string? Title, string? Subtitle, string? Description, string? WhatIsNew, List<string>? Features, List<string>? PreviewTitles);
public sealed record Instrument(FileEntry Definition, FileEntry? Samples);
public sealed record FileEntry(string File, int Size);

/// <summary>The bytes served for a file: a seeded pattern of the listed size, and their MD5.</summary>
public static class Generated
{
    static readonly ConcurrentDictionary<string, (byte[] Bytes, string Md5)> Cache = new();

    public static (byte[] Bytes, string Md5) Content(string seedText, int size) =>
        Cache.GetOrAdd($"{seedText}#{size}", key =>
        {
            var seed = BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(key)), 0);
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            return (bytes, Convert.ToHexStringLower(MD5.HashData(bytes)));
        });

    // One instrument file of one library version; the version is part of the seed so a new version has new bytes.
    public static (byte[] Bytes, string Md5) File(Library lib, string version, FileEntry file) =>
        Content($"{lib.Id}/{version}/{file.File}", file.Size);
}
