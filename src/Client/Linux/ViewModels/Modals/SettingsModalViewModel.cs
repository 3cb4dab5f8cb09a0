/*
 * Backs the settings modal: it shows the download location as a default-or-custom choice and
 * applies changes to the downloader before saving them. Values loaded from SettingsService are
 * pushed in with _blockLiveUpdates set, so the setters' change handlers don't act on them. It also
 * clears caches, collects logs into a temp folder, checks for updates, and opens help pages.
 * Showing and dismissing the modal are recorded as analytics page views.
 */
namespace Dorbeza.Client.Linux.ViewModels.Modals;

using CommunityToolkit.Mvvm.ComponentModel;

using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Models.Navigation;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Dorbeza.Client.Linux.Interop;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Generated.Cosmos;
using MuseHub.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

public partial class SettingsModalViewModel : ObservableRecipient, IModal
{
    private readonly IDialogService _dialogService;
    private readonly ImageManager _imageManager;
    private readonly ILogger<SettingsModalViewModel> _logger;
    private readonly MuseHubDownloader _museHubDownloader;
    /// <summary>
    /// While true, the property setters only update the view, and the change handlers neither apply
    /// the path nor open the picker.
    /// </summary>
    private bool _blockLiveUpdates;

    private string _museDownloadLocation;
    /// <summary>
    /// 0 means the default location and 1 means a custom folder.
    /// </summary>
    private int _museDownloadLocationIndex;

    public SettingsService SettingsService { get; }
    public UpdateManager UpdateManager { get; }
    public string AppVersion => Constants.AppVersion;
    public string AppArchitecture => Architecture.X64.ToString().ToLowerInvariant();

    public string MuseDownloadLocation
    {
        get => _museDownloadLocation;
        set
        {
            // SetProperty returns true only when the value differs, so assigning the same path
            // does not apply it again.
            if (SetProperty(ref _museDownloadLocation, value))
                MuseDownloadLocation_Changed();
        }
    }

    public int MuseDownloadLocationIndex
    {
        get => _museDownloadLocationIndex;
        set
        {
            // The old index is captured so a cancelled folder pick can restore it.
            var oldValue = _museDownloadLocationIndex;
            if (SetProperty(ref _museDownloadLocationIndex, value))
                MuseDownloadLocationIndex_Changed(oldValue);
        }
    }

    public RelayCommand LoadedCommand { get; }
    public AsyncRelayCommand CheckForUpdatesCommand { get; }
    public AsyncRelayCommand ClearApplicationCache { get; }
    public RelayCommand GatherLogsCommand { get; }
    public AsyncRelayCommand LanguageChangedCommand { get; }
    public AsyncRelayCommand OpenAcknowledgmentsCommand { get; }
    public AsyncRelayCommand OpenSupportCommand { get; }
    public AsyncRelayCommand OpenPrivacyPolicyCommand { get; }
    public RelayCommand DismissModalCommand { get; }

    public SettingsModalViewModel(SettingsService settingsService, ImageManager imageManager, IDialogService dialogService, UpdateManager updateManager, NavigationService navigationService, ILogger<SettingsModalViewModel> logger, MuseHubDownloader museHubDownloader)
    {
        _dialogService = dialogService;
        _imageManager = imageManager;
        _logger = logger;
        _museHubDownloader = museHubDownloader;

        SettingsService = settingsService;
        UpdateManager = updateManager;

        // The first load runs before subscribing, and under the block flag, so building the view
        // model does not apply or save anything.
        SettingsService_OnReload(this, EventArgs.Empty);

        SettingsService.OnReload += SettingsService_OnReload;
        SettingsService.SettingChanged += SettingsService_SettingChanged;

        CheckForUpdatesCommand = new AsyncRelayCommand(OnCheckForUpdatesAsync);
        ClearApplicationCache = new AsyncRelayCommand(async () =>
        {
            var result = OnClearApplicationCache();
            if (result.IsFailure)
                await _dialogService.AlertQueuedAsync(result.Error, "Unable to clear cache");
        });
        GatherLogsCommand = new RelayCommand(GatherLogs);
        LoadedCommand = new RelayCommand(() => SettingsService.Reload(true));
        LanguageChangedCommand = new AsyncRelayCommand(OnLanguageChangedAsync);
        OpenAcknowledgmentsCommand = new AsyncRelayCommand(() => navigationService.LaunchUriAsync(new Uri("https://support.vendor.example/hc/en-gb/articles/29442420625693-Acknowledgments")));
        OpenSupportCommand = new AsyncRelayCommand(() => navigationService.LaunchUriAsync(new Uri("https://support.vendor.example")));
        OpenPrivacyPolicyCommand = new AsyncRelayCommand(() => navigationService.LaunchUriAsync(new Uri("https://www.vendor.example/privacy")));
        DismissModalCommand = new RelayCommand(navigationService.HideCurrentModal);
    }

    private async void MuseDownloadLocation_Changed()
    {
        if (_blockLiveUpdates)
            return;

        var downloads = _museHubDownloader;
        // The downloader checks and takes the path first. Only an Ok result leads to saving it.
        var setLocationResult = downloads.SetInstrumentDownloadLocation(MuseDownloadLocation);
        if (setLocationResult != MuseHub.Core.Downloader.SetFolderResult.Ok)
        {
            // On failure, reloading resets both properties to the saved values before the alert is
            // shown.
            SettingsService_OnReload(this, EventArgs.Empty);
            await _dialogService.AlertQueuedAsync(setLocationResult.ToString(), L.Localized("Unable to set download location"));
            return;
        }

        // If saving raises SettingChanged, the reload writes back this same path, so SetProperty
        // sees no change.
        SettingsService.MuseDownloadLocation = MuseDownloadLocation;
    }

    private async void MuseDownloadLocationIndex_Changed(int oldValue)
    {
        if (_blockLiveUpdates)
            return;

        // Picking the default goes through the MuseDownloadLocation setter, so it is applied and
        // saved like any other path.
        if (MuseDownloadLocationIndex == 0)
        {
            MuseDownloadLocation = Constants.DefaultMuseSoundsDownloadLocation;
            return;
        }

        var folder = await _dialogService.PickFolderAsync();
        if (string.IsNullOrEmpty(folder))
        {
            // On a cancelled pick, writing the field directly skips the setter and its handler.
            // The notification moves the bound selector back, for example from 1 back to 0.
            _museDownloadLocationIndex = oldValue;
            OnPropertyChanged(nameof(MuseDownloadLocationIndex));
            return;
        }

        MuseDownloadLocation = folder;
    }

    private void SettingsService_OnReload(object? sender, EventArgs e)
    {
        try
        {
            _blockLiveUpdates = true;

            MuseDownloadLocation = SettingsService.MuseDownloadLocation;

            // The compare ignores case, so a saved path that differs from the default only in
            // letter case still selects index 0.
            if (String.Equals(MuseDownloadLocation, Constants.DefaultMuseSoundsDownloadLocation, StringComparison.OrdinalIgnoreCase))
                MuseDownloadLocationIndex = 0;
            else
                MuseDownloadLocationIndex = 1;
        }
        finally
        {
            // Cleared in finally so an exception while loading can't leave live updates blocked.
            _blockLiveUpdates = false;
        }
    }

    private void SettingsService_SettingChanged(object? sender, string key)
    {
        // Only a change to the download location reloads the view, and other keys are ignored.
        if (key == nameof(SettingsService.MuseDownloadLocation))
            SettingsService_OnReload(sender, EventArgs.Empty);
    }

    private async Task OnCheckForUpdatesAsync(CancellationToken cancellationToken)
    {
        var result = await UpdateManager.CheckForUpdatesAsync(cancellationToken: cancellationToken);
        if (result.IsFailure)
            await _dialogService.AlertQueuedAsync(result.Error, L.Localized("updateCheckFailed"));
    }

    /// <summary>
    /// Both caches are deleted recursively and then recreated empty. Any exception is logged and
    /// its message returned, and steps already done stay done.
    /// </summary>
    private ValueResult OnClearApplicationCache()
    {
        try
        {
            if (Directory.Exists(Constants.ImagesCachePath))
                Directory.Delete(Constants.ImagesCachePath, true);
            if (Directory.Exists(Constants.RequestsCachePath))
                Directory.Delete(Constants.RequestsCachePath, true);

            Directory.CreateDirectory(Constants.ImagesCachePath);
            Directory.CreateDirectory(Constants.RequestsCachePath);
            return ValueResult.Success();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Unable to clear application cache");
            return ValueResult.Failure(exception.Message);
        }
    }

    private void GatherLogs()
    {
        // Each entry maps a name to a source file. It is copied as name.txt, so the .dlcache file
        // becomes dlcache.txt.
        var logsToCollect = new Dictionary<string, string>
        {
            { "log", Path.Combine(Constants.LogPath, "current.txt") },
            { "dlcache", Path.Combine(SettingsService.MuseDownloadLocation, ".dlcache") },
            { "settings", Constants.SettingLocation },
        };

        // Slashes from the short date are replaced because a slash is a path separator on Linux.
        var logDirectory = "MuseSounds Manager Logs " + DateTime.Now.ToShortDateString().Replace('/', '_');
        // Each gathering makes its own new temp folder, which only this user can open.
        var collectedLogsLocation = Directory.CreateTempSubdirectory(logDirectory + " ").FullName;

        foreach (var (logName, logFile) in logsToCollect)
        {
            try
            {
                // Missing files are skipped and copy errors are swallowed, so the folder may hold
                // only some of the logs.
                if (File.Exists(logFile))
                    File.Copy(logFile, Path.Combine(collectedLogsLocation, logName + ".txt"), true);
            }
            catch
            {
                // ignored
            }
        }

        // The folder is opened with the shell's default handler.
        Process.Start(new ProcessStartInfo() { FileName = collectedLogsLocation, UseShellExecute = true, Verb = "open" });
    }

    private async Task OnLanguageChangedAsync(CancellationToken cancellationToken)
    {
        // The cache is cleared before asking, and its result is ignored. Shutdown only happens on
        // Yes and with a controlled application lifetime.
        OnClearApplicationCache();
        if (await _dialogService.PromptQueuedAsync(L.Localized("restartHubDialog.message"), L.Localized("restartHubDialog.title")))
            (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IControlledApplicationLifetime)?.Shutdown();
    }

    public void OnDismiss()
    {
        // Closing the modal is recorded as a Home page view, which makes Settings the previous
        // page in AnalyticsManager.
        var analytics = AnalyticsManager.Instance;
        var analyticsEvent = new AnalyticEvent(NativeAppEventType.PageView) { Page = Page.Home };
        analytics.TrackEvent(analyticsEvent);
    }

    public void OnDisplay(Dictionary<string, object>? parameters)
    {
        // This cannot be done via event model and ammend to RelayCommand.Execute, because
        // Execute can be called by ObservableProperties and clobber updates done via SettingsService saving.
        LoadedCommand.Execute(null);

        // Recorded after the reload, as a Settings page view.
        var analytics = AnalyticsManager.Instance;
        var analyticsEvent = new AnalyticEvent(NativeAppEventType.PageView) { Page = Page.Settings };
        analytics.TrackEvent(analyticsEvent);
    }
}
