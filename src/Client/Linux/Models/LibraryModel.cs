/*
 * Holds one library's catalog entry for display. It is filled either by the mapping constructor
 * from a search response or property by property when the cached list is read back as JSON.
 * Members marked JsonIgnore are derived text, commands and progress, so only the catalog fields
 * are written and read. Both constructors create a fresh progress model, so Progress is never
 * null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dorbeza.Client.Linux.Helpers;
using MuseHub.Core;

namespace Dorbeza.Client.Linux.Models;

public class LibraryModel : ObservableObject
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string Description { get; set; }
    public string WhatsNew { get; set; }

    /// <summary>
    /// Yields null when there are no release notes; otherwise the version text goes on its own
    /// first line above the notes.
    /// </summary>
    public string WhatsNewDisplay => string.IsNullOrEmpty(WhatsNew)
        ? null
        : $"{Version}\n{WhatsNew}";

    public string Partner { get; set; }
    public string PartnerWebsite { get; set; }
    public ImageSet IconImage { get; set; }
    public DateTime ReleaseDate { get; set; }
    public double DownloadSize { get; set; }

    [JsonConverter(typeof(MuseVersion.JsonConverter))]
    public MuseVersion Version { get; set; }

    public ObservableCollection<string> Features { get; set; }
    public ObservableCollection<LibraryPreview> Previews { get; set; }

    [JsonIgnore] public bool HasFeatures => Features.Any();
    [JsonIgnore] public bool HasPreviews => Previews.Any();

    [JsonIgnore]
    public Uri PartnerWebsiteUri => !string.IsNullOrEmpty(PartnerWebsite)
        ? new Uri(PartnerWebsite.StartsWith("http") ? PartnerWebsite : "https://" + PartnerWebsite)
        : null;

    [JsonIgnore]
    public string DownloadSizeFormatted =>
        UnitHelpers.GetFriendlyByteString(DownloadSize).value + " " +
        UnitHelpers.GetFriendlyByteString(DownloadSize).unit;

    [JsonIgnore] public string ViewDetailText => L.Localized("View") + " " + Title;

    [JsonIgnore] public IRelayCommand<LibraryModel> ClickedCommand { get; set; }
    [JsonIgnore] public IAsyncRelayCommand<LibraryModel> InvokedCommand { get; set; }

    [JsonIgnore] public UIProgressModel Progress { get; }

    /// <summary>
    /// Used when the cached list is read back; the properties are then set one by one.
    /// </summary>
    public LibraryModel()
    {
        Progress = new UIProgressModel();
    }

    public LibraryModel(
        Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary data)
    {
        Progress = new UIProgressModel();

        // Map properties
        Id = data.Id;
        Title = data.Title;
        Subtitle = data.Subtitle;
        Description = data.Description;
        // Trailing carriage returns and line feeds are trimmed so WhatsNewDisplay doesn't end in
        // blank lines; a null value stays null.
        WhatsNew = data.WhatIsNew?.TrimEnd(['\r', '\n']);
        Partner = data.Partner.Name;
        PartnerWebsite = data.Partner.WebsiteUrl;

        // Without an icon URL, IconImage stays null instead of a Uri being built from an empty
        // string.
        if (!string.IsNullOrEmpty(data.IconImageUrl))
            IconImage = new ImageSet(new Uri(data.IconImageUrl));

        ReleaseDate = DateTime.Parse(data.ReleaseDate);
        // A missing size counts as 0.
        DownloadSize = data.DownloadSize ?? 0;
        // An unparsable version falls back to the type's default instead of throwing.
        Version = MuseVersion.TryParse(data.LatestVersion, out var v) ? v : default;
        Features = new ObservableCollection<string>(data.Features ?? []);
        // Previews whose asset type is neither audio nor video come back null from From and are
        // dropped here.
        Previews = new ObservableCollection<LibraryPreview>(data.Previews
            .Select(x => LibraryPreview.From(x))
            .Where(x => x != null));
    }
}
