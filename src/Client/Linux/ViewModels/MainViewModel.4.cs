using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using MuseHub.Core;
using MuseHub.Core.Services;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.ViewModels.Pages;
using Dorbeza.Generated;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Generated.M3;
using Path = System.IO.Path;
using Polly;
using Polly.Extensions.Http;
using Polly.RateLimit;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
    private static readonly HttpRequestOptionsKey<ReleaseInfo?> ReleaseInfoKey = new ("ReleaseInfo");
    public LibraryManager LibraryManager { get; }
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ThemeSwitchIcon))]
    private bool _isDarkTheme = GlobalSettings.GetTheme() == "Dark";

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(HistoryBackCommand))]
    private bool _isHistoryBackEnabled;
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(HistoryForwardCommand))]
    private bool _isHistoryForwardEnabled;

    [ObservableProperty] private bool _isLoadingPage;

    [ObservableProperty] private string _sceneSearchText = string.Empty;

    [ObservableProperty] private string _searchText = string.Empty;
    private readonly CartManager _cartManager;
    private readonly Dictionary<string, BaseViewModel> _viewCache = [];
    
    public MainViewModel()
    {
        // The callback the cart runs for each library it confirms: download the release, then show
        // a 2 second success notice with the library title and version.
        _cartManager = new CartManager(async library =>
        {
            await DownloadPluginAsync(library);
            App.Instance.NoticeManager.Notice(Lang.PluginInstalled, $"{library.Library.Title} v{library.Release.Version}", NoticeType.Success, 2000).Show();
        });
        LibraryManager = new LibraryManager();
        // Keeps IsDarkTheme in step when the theme is changed from anywhere. ThemeSwitchIcon is
        // notified through IsDarkTheme.
        GlobalSettings.ThemeChanged += t => IsDarkTheme = t == "Dark";
        
        MuseProxy = GlobalSettings.GetOrDefault<string?>(GlobalSettings.MuseProxy, null);

        _ = new AvalonLocalServer();
        _ = new WebSocketClient();
        _ = JsonRpcServer.InitializeInstance();
        _ = DownloadManager.Instance;
        _ = SoundAnchor.Instance;

        var port = GlobalSettings.GetVersion();
        PreviewHost = $"http://127.0.0.1:{port}/preview/";

        NavigateToHome();

        // Recovery runs after the home page load has been started, so the cart is restored against
        // a main view that already exists.
        _cartManager.Recovery();

        // An interval of zero or less turns off the check for a newer installer. The check is
        // started without being awaited, so startup never waits on the network.
        if (GlobalSettings.Get<int>(GlobalSettings.AutoCheckUpdateInterval) > 0)
        {
            _ = CheckNewInstallerVersion();
        }
    }

    #region models => UI props

    public string? MuseProxy { get; }

    public string PreviewHost { get; }

    #endregion

    [RelayCommand(CanExecute = nameof(IsHistoryBackEnabled))]
    private void HistoryBack()
    {
        if (PageManager.Instance.PageViewModels.Count == 0 || PageManager.Instance.CurPage <= 0) return;
        // The index is moved before the page loads and LoadPage is told not to record history, so
        // stepping back never adds a duplicate entry and the forward entries stay in place.
        LoadPage(PageManager.Instance.PageViewModels[--PageManager.Instance.CurPage], false);
        UpdateHistoryCommandState();
    }

    [RelayCommand(CanExecute = nameof(IsHistoryForwardEnabled))]
    private void HistoryForward()
    {
        if (PageManager.Instance.PageViewModels.Count == 0 ||
            PageManager.Instance.CurPage >= PageManager.Instance.PageViewModels.Count - 1) return;
        // Same pattern as HistoryBack: advance the index first, then load without recording, so
        // the back entries are kept.
        LoadPage(PageManager.Instance.PageViewModels[++PageManager.Instance.CurPage], false);
        UpdateHistoryCommandState();
    }

    [RelayCommand]
    private void Reload()
    {
        LoadPage(PageManager.Instance.CurrentViewModel);
    }

    [RelayCommand]
    private void ShowSoundScene()
    {
        SoundSceneHelper.InitializeSoundScene();
    }

    public async Task CheckNewInstallerVersion()
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, "https://config.example:521/api/v1/systemConfigs");
            // The release info travels with the request as a request option. It does not go in a
            // header or the URL.
            request.Options.Set(ReleaseInfoKey, new ReleaseInfo("Muse", "Sounds-Manager"));
            var response = await App.Instance.Host.Services.GetRequiredService<HttpClient>().SendAsync(request);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadFromJsonAsync(MSMContext.Default.GetSystemConfigsResponse);
            // A null response body gives an empty map. The indexers below then throw
            // KeyNotFoundException, which the catch absorbs, so neither URL is written.
            var configDict = content?.FeatureConfigs.ToDictionary(d => d.Key, d => d.Value) ?? [];
            // Both keys must be present. If the first is stored and the second is missing, the
            // throw leaves only the first one updated.
            GlobalSettings.Set(GlobalSettings.CosmosBaseUrl, configDict[GlobalSettings.CosmosBaseUrl]);
            GlobalSettings.Set(GlobalSettings.RecommendationsUrl, configDict[GlobalSettings.RecommendationsUrl]);
        }
        catch
        {
            // ignore...
        }
    }

    #region query

    public void LoadPage(BaseViewModel pageVm, bool cacheHistory = true)
    {
        // A page that is already fetching is ignored, so a double click or a Reload during a load
        // never starts a second LoadData or moves the history index.
        if (pageVm.IsLoadingData)
        {
            return;
        }

        IsLoadingPage = true;

        if (cacheHistory)
        {
            PageManager.Instance.AddPage(pageVm);
        }

        // CurPage is read back from the history list rather than kept as a counter, so a page that
        // was not recorded (cacheHistory false and never added) yields IndexOf of -1, which
        // disables Back.
        PageManager.Instance.CurPage = PageManager.Instance.PageViewModels.IndexOf(pageVm);

        // The data load and the raising of MainPageContent run on the UI thread. The call is not
        // awaited, so LoadPage returns while IsLoadingPage is still true.
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await pageVm.LoadData();
            OnPropertyChanged(nameof(MainPageContent));

            // Stats parses the stored settings again on every read, so it is read once here,
            // changed, and written back whole.
            var stats = Stats;
            switch (pageVm)
            {
                case LibraryDetailViewModel dmvm:
                    // Only a library detail page is kept as LAST_PAGE, with its library id. Moving
                    // to any other page removes the entry, so only the page shown last is ever
                    // recorded.
                    stats["LAST_PAGE"] = JsonSerializer.Serialize(new { type = "library-detail", dmvm.LibraryModel.Id }, Dorbeza.Generated.MSMContext.Default.Options);
                    GlobalSettings.Set(GlobalSettings.UserStats, JsonSerializer.Serialize(stats, Dorbeza.Generated.MSMContext.Default.Options));
                    break;
                default:
                    stats.Remove("LAST_PAGE");
                    GlobalSettings.Set(GlobalSettings.UserStats, JsonSerializer.Serialize(stats, Dorbeza.Generated.MSMContext.Default.Options));
                    break;
            }
            IsLoadingPage = false;
            UpdateHistoryCommandState();
        });
    }

    private void UpdateHistoryCommandState()
    {
        IsHistoryBackEnabled = PageManager.Instance.PageViewModels.Count != 0 && PageManager.Instance.CurPage > 0;
        IsHistoryForwardEnabled = PageManager.Instance.PageViewModels.Count != 0 &&
                                  PageManager.Instance.CurPage < PageManager.Instance.PageViewModels.Count - 1;
    }

    #endregion

    #region commands

    [RelayCommand]
    public async Task DownloadUpdateVersion(PluginItem? plugin)
    {
        // Returns when nothing is passed or when the installed version is already equal to or
        // newer than the latest.
        if (plugin == null || plugin.CurrentVersion >= plugin.LatestVersion)
        {
            return;
        }

        CartViewModel? cartVm = null;

        var presetLibrary = LibraryManager.TryGetLibrary(plugin.LibraryId);
        // The lookup is made before and again after the first library load. A hit from the first
        // lookup takes precedence.
        if (LibraryManager.AllLibraries.Length == 0)
        {
            await LibraryManager.LoadLibrariesAsync();
        }

        var library = presetLibrary ?? LibraryManager.TryGetLibrary(plugin.LibraryId) ?? presetLibrary;
        _cartManager.AppendCart(library);
        cartVm = _cartManager.NewestLibraryCart(library) ?? _cartManager.NewestCart()!;

        // A progress of zero or more means this library already has an install running, so the
        // user is told and nothing more is done.
        if (cartVm.Library.Progress >= 0)
        {
            Messages.ShowTooltip(Lang.AlreadyInstalling,
                string.Format(Lang.AlreadyInstallingDesc, cartVm.Library?.Library.Title));
            return;
        }
    }

    [RelayCommand]
    private async Task PurchaseLibrary(LibraryModel? library)
    {
        if (library == null)
        {
            return;
        }

        await _cartManager.ConfirmCart(library);
    }

    #endregion

    #region proxy

    public async Task DownloadPluginAsync(LibraryModel library)
    {
        var m3Service = App.Instance.Host.Services.GetRequiredService<Dorbeza.Generated.M3.IProductService>();
        var content = await m3Service.GetLibraryReleaseAsync(new GetLibraryReleaseRequest
        {
            LibraryId = library.Id,
            OsType = OsType.Osx,
            AcceptHeader = "*/*"
        }, new HttpRequestOptions().SetOption(ReleaseInfoKey, new ReleaseInfo(library.Id, library.FriendlyVersion)));
        
        await DownloadManager.Instance.Download(content, library.Categories.SelectMany(e => e.Roots).ToArray(), library.Title);
    }
    #endregion

    #region page

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HomeIcon))]
    private bool _isHome = true;
    public string ThemeSwitchIcon => GlobalSettings.GetTheme() == "Dark" ? "fas fa-sun" : "fas fa-moon";

    /// <summary>
    /// UserStats is stored as a JSON string that wraps a JSON object. It is decoded twice: first to
    /// the inner string, then to the map. A missing or null value gives a new map holding only INIT
    /// = FIRST.
    /// </summary>
    public Dictionary<string, string> Stats =>
        JsonSerializer.Deserialize<string?>(GlobalSettings.Get<string?>(GlobalSettings.UserStats), Dorbeza.Generated.MSMContext.Default.Options)
            is { } u ? JsonSerializer.Deserialize<Dictionary<string, string>>(u, Dorbeza.Generated.MSMContext.Default.DictionaryStringString) ?? new Dictionary<string, string>{ ["INIT"] = "FIRST" } :
            new Dictionary<string, string>{ ["INIT"] = "FIRST" };

    [RelayCommand]
    private void NavigateToHome()
    {
        IsHome = true;
        LoadPage(GetOrCreateViewModel<UIRootViewModel>(App.Instance.Host.Services.GetRequiredService<UIRootViewModel>));
    }

    #endregion

    #region util
    private BaseViewModel GetOrCreateViewModel<TViewModel>(Func<TViewModel> factory)
        where TViewModel : BaseViewModel
    {
        // The cache is keyed by the full type name, so each page view model type has exactly one
        // shared instance. Returning Home reuses it instead of creating a new one.
        var key = typeof(TViewModel).FullName!;

        if (_viewCache.TryGetValue(key, out var cachedView))
            return cachedView;

        var model = factory();
        _viewCache[key] = model;
        return model;
    }

    [ObservableProperty] private BaseViewModel? _mainPageContent;
    public string HomeIcon => IsHome ? FaIconStyle.Solid : FaIconStyle.Regular;
    #endregion

    [JsonSourceGenerationOptions(
        WriteIndented = false)]
    [JsonSerializable(typeof(List<LibraryModel>))]
    internal partial class LibraryModelListGenerationContext : JsonSerializerContext;
}
