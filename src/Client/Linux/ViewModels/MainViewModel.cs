/*
 * Drives the main library screen. It loads the list of libraries through a GraphQL query, falls
 * back to a JSON file cached from the last successful load, and mirrors download, per-item and
 * sign-in state into bindable properties. Events from the state manager and the auth object are
 * passed through the dispatcher service before they touch bound properties. One cancellation token
 * source is shared by refresh and cancel: each refresh cancels and replaces it, and cancel signals
 * whichever source is current. Each library added to Items gets its click and invoke commands
 * attached at that point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Dorbeza.Client.Linux.Extensions;
using Dorbeza.Client.Linux.Interop;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.MvvmMessages;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Client.Linux.ViewModels.Modals;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Services;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
    /// <summary>
    /// Only UpdateStatusPanel fills the status pane fields, and the pane is shown whenever the
    /// state manager's description is non-empty.
    /// </summary>
    [ObservableProperty] private bool   _showStatusPane;
    [ObservableProperty] private string _statusPaneDescription;
    [ObservableProperty] private string _statusPaneFormattedSpeed;
    [ObservableProperty] private string _statusPaneFormattedTime;
    [ObservableProperty] private double _statusPaneProgress;
    /// <summary>
    /// Starts true so the bar is indeterminate until a progress value arrives; UpdateStatusPanel
    /// sets it true again whenever progress is null.
    /// </summary>
    [ObservableProperty] private bool   _statusPaneIndeterminate = true;

    /// <summary>
    /// Loading and error both notify IsLoadingOrError, because that property is computed from them
    /// and has no field of its own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLoadingOrError))]
    private bool  _isLoading;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLoadingOrError))]
    private bool  _isError;
    [ObservableProperty] private string _errorMessage;
    [ObservableProperty] private bool  _statusPaneCanPauseDownloads;
    
    public bool IsLoadingOrError => IsLoading || IsError;

    [ObservableProperty] 
    private bool _displayAccountButton;

    /// <summary>
    /// Changing AuthState also notifies AccountButtonText, so the button label follows sign-in
    /// state.
    /// </summary>
    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(AccountButtonText))]
    private Auth.LoginState _authState;

    public string AccountButtonText
    {
        get
        {
            // The three named labels match the three states OnAccountClicked acts on; any other
            // state shows the generic "Account".
            return AuthState switch
            {
                Auth.LoginState.SignedIn        => "Sign out",
                Auth.LoginState.SignedOut       => "Sign in",
                Auth.LoginState.AwaitingCallback => "Cancel Sign in",
                _                                   => "Account"
            };
        }
    }

    public ObservableCollection<LibraryModel> Items { get; } = [];

    public UpdateManager               UpdateManager         { get; }

    private readonly GraphQLClient            _cosmos;
    private readonly ILogger<MainViewModel>   _logger;
    private readonly IDialogService           _dialogService;
    private readonly IDispatcherService       _dispatcherService;
    private readonly MuseHubStateManager      _museHubStateManager;
    private readonly MigrationManager         _migrationManager;
    private readonly SettingsService          _settingsService;
    private readonly NavigationService        _navigationService;
    private readonly ItemManager              _itemManager;
    private readonly Auth                     _coreAuth;
    private readonly MuseHubDownloader        _museHubDownloader;
    
    /// <summary>
    /// Null until the first refresh, then replaced on each refresh, so cancel reaches only the most
    /// recent load.
    /// </summary>
    private CancellationTokenSource? _cts;
    public MainViewModel(
        GraphQLClient cosmos,
        ILogger<MainViewModel> logger,
        IDialogService dialogService,
        IDispatcherService dispatcherService,
        MuseHubStateManager museHubStateManager,
        MigrationManager migrationManager, 
        SettingsService settingsService,
        NavigationService navigationService,
        ItemManager itemManager,
        UpdateManager updateManager,
        Auth coreAuth,
        MuseHubDownloader museHubDownloader)
    {
        _cosmos              = cosmos;
        _logger             = logger;
        _dialogService     = dialogService;
        _dispatcherService = dispatcherService;
        _museHubStateManager = museHubStateManager;
        _migrationManager     = migrationManager;
        _settingsService    = settingsService;
        _navigationService = navigationService;
        _itemManager      = itemManager;
        _coreAuth        = coreAuth;
        _museHubDownloader = museHubDownloader;
        UpdateManager     = updateManager;

        // Status changes are applied on the UI thread because UpdateStatusPanel sets bound
        // properties.
        _museHubStateManager.StateChanged += async (s, e) =>
        {
            await _dispatcherService.RunOnUIThreadAsync(UpdateStatusPanel);
        };

        // When the state manager has no entry for the item, a None state is built so the
        // UI still resets that item.
        _museHubStateManager.ItemStateChanged += async (s, e) =>
        {
            var state = _museHubStateManager.GetItemState(e.ItemType, e.ItemId) ?? new ItemState
            {
                ItemType = e.ItemType,
                Id       = e.ItemId,
                State    = DownloadState.None
            };

            // The completion dialog is sent only when the core app asks for it and the change is
            // an Updated event for this one fixed item id; it goes through the messenger, whose
            // handler below queues the alert.
            if (CoreApp.Instance.ShouldShowSamplerUpdateNotification && e is { Reason: MuseHubStateManager.ItemStateChangedReason.Updated, ItemId: "8428d876-f808-4524-918b-63ae5ca3c70e" })
            {
                WeakReferenceMessenger.Default.Send(new InformationDialogMessage("Update Complete", "MuseSounds update successfully completed. You can now open MuseScore Studio."));
            }
            
            // Runs after the fallback above, so UpdateUiStatusState always receives a non-null
            // state.
            await _dispatcherService.RunOnUIThreadAsync(() => UpdateUiStatusState(state));
        };
        
        // The handler receives this view model as sender and uses its fields, and it runs for
        // messages from any sender, including the login error handler below.
        WeakReferenceMessenger.Default.Register<MainViewModel, InformationDialogMessage>(this, async (sender, m) =>
        {
            await sender._dispatcherService.RunOnUIThreadAsync(async () =>
            {
                await sender._dialogService.AlertQueuedAsync(m.Message, m.Title);
            });
        });

        // Read once at construction: the account button shows only when the "auth-manager" feature
        // value equals "azure", ignoring case.
        DisplayAccountButton = string.Equals(AnalyticsManager.Instance.Core.GetFeatureConfiguration("auth-manager", "null"), "azure", StringComparison.OrdinalIgnoreCase);
        
        _coreAuth.LoginError += (error) =>
        {
            WeakReferenceMessenger.Default.Send(new InformationDialogMessage("Account Error", error));
        };
        _coreAuth.StateChanged += async (state) =>
        {
            // AuthState is set on the UI thread because it raises notifications for AuthState and
            // AccountButtonText.
            await _dispatcherService.RunOnUIThreadAsync(() => { AuthState = state; });
        };
    }

    [RelayCommand]
    private void OnSettingsClicked()
    {
        _navigationService.DisplayModal<SettingsModalViewModel>(new System.Collections.Generic.Dictionary<string, object?>());
    }
    
    [RelayCommand]
    private void OnAccountClicked()
    {
        // Each known state starts its matching auth action; any other state throws
        // ArgumentOutOfRangeException.
        switch (AuthState)
        {
            case Auth.LoginState.SignedOut:
                _coreAuth.StartLogin(MuseIdCallbackSource.Web);
                break;
            case Auth.LoginState.SignedIn:
                _coreAuth.StartLogout();
                break;
            case Auth.LoginState.AwaitingCallback:
                _coreAuth.CancelLogin();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    [RelayCommand]
    private void OnCancel()
    {
        // Only signals the source; it stays in _cts, so the next refresh still cancels and
        // disposes it.
        _cts?.Cancel();
    }

    [RelayCommand]
    private async Task OnRefreshAsync()
    {
        try
        {
            // Cancel comes before Dispose so that a load still running is stopped before its
            // source is dropped.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            // Clearing the error before loading lets the view leave the error state while the
            // request runs.
            IsError = false;
            ErrorMessage = null;
            IsLoading = true;
            var cachePath = Path.Combine(Constants.RequestsCachePath, "home_page_mhg.json");
            
            var libraries = new List<LibraryModel>();

            var librariesQuery = await _cosmos.ExecuteAsync(SearchLibrariesQuery.Instance, new SearchLibrariesArguments(_settingsService.AppLanguage), _cts.Token);
            // On a failed query the cached file is used instead. If the file is missing, cannot be
            // read or holds no libraries, the query's error message is shown and the method
            // returns, with finally clearing IsLoading.
            if (librariesQuery.IsFailure)
            {
                if (!File.Exists(cachePath))
                {
                    IsError = true;
                    ErrorMessage = ErrorInfo.FromGraphQLResult(librariesQuery).Message;
                    return;
                }

                try
                {
                    await using var fileStream = new FileStream(cachePath, FileMode.Open, FileAccess.Read);
                    var            cached      = await JsonSerializer.DeserializeAsync(fileStream, LibraryModelListGenerationContext.Default.ListLibraryModel);
                    
                    if (cached == null || cached.Count == 0)
                    {
                        IsError = true;
                        ErrorMessage = ErrorInfo.FromGraphQLResult(librariesQuery).Message;
                        return;
                    }
                    
                    libraries = cached;
                }
                catch (Exception)
                {
                    IsError = true;
                    ErrorMessage = ErrorInfo.FromGraphQLResult(librariesQuery).Message;
                    return;
                }
            }
            else
            {
                // A successful result is mapped to models and overwrites the cache file; a failed
                // write does not stop the fresh list from being shown.
                libraries = librariesQuery.Value.ProductsSearch.Items.Select(x => new LibraryModel(x)).ToList();

                try
                {
                    // The cache folder may not exist yet, and FileMode.Create needs it;
                    // CreateDirectory does nothing when it already exists.
                    System.IO.Directory.CreateDirectory(Constants.RequestsCachePath);
                    await using var fileStream = new FileStream(cachePath, FileMode.Create, FileAccess.Write);
                    await JsonSerializer.SerializeAsync(fileStream, libraries, LibraryModelListGenerationContext.Default.ListLibraryModel);
                }
                catch (Exception)
                {
                }
            }
            
            // Each refresh replaces what is shown with the whole list.
            Items.Clear();
            // Each library gets the shared click command, its own invoke command, and a progress
            // state seeded from the state manager, so an item already downloading shows that at
            // once.
            Items.AddRange(libraries, library =>
            {
                library.ClickedCommand = LibraryClickedCommand;
                library.InvokedCommand = new AsyncRelayCommand<LibraryModel>(OnLibraryInvokedAsync);
                library.Progress.SetState(_museHubStateManager.GetItemState(ItemType.Library, library.Id));
            });
        }
        finally
        {
            // Runs on every path, including the early error returns, a cancelled query and any
            // exception.
            IsLoading = false;
        }
    }
    
    [RelayCommand]
    private void OnTryPauseAllDownloadsClicked()
    {
        _museHubDownloader.TryPauseAllDownloads();
    }
    
    [RelayCommand]
    private void OnLibraryClicked(LibraryModel library)
    {
        _navigationService.DisplayModal<LibraryDetailModalViewModel>(new System.Collections.Generic.Dictionary<string, object?>()
        {
            ["Library"] = library,
        });
    }

    /// <summary>
    /// Called through each item's AsyncRelayCommand; a null item is ignored. Progress stays
    /// indeterminate while the item manager works and is reset in finally, even if the call throws
    /// or is cancelled.
    /// </summary>
    private async Task OnLibraryInvokedAsync(LibraryModel? library, CancellationToken cancellationToken)
    {
        if (library == null) return;

        try
        {
            library.Progress.IsIndeterminate = true;
            await _itemManager.InvokeLibraryAsync(library, cancellationToken);
        }
        finally
        {
            library.Progress.IsIndeterminate = false;
        }
    }

    private void UpdateStatusPanel()
    {
        StatusPaneDescription = _museHubStateManager.Description;
        ShowStatusPane = !string.IsNullOrEmpty(StatusPaneDescription);

        StatusPaneCanPauseDownloads = _museHubStateManager.CanPauseAllDownloads;
      
        var speed = _museHubStateManager.BytesPerSecond;
        var time = _museHubStateManager.TimeRemaining;
        var progress = _museHubStateManager.Progress;

        // Remaining time is shown only while the Days component is at most 30. An estimate of 45
        // days gives Days 45 and clears the text, while 30 days and 23 hours still shows.
        if (time != null && time.Value.Days <= 30)
        {
            StatusPaneFormattedTime = Helpers.UnitHelpers.GetFriendlyTimeSpan(time.Value);
        }
        else
        {
            StatusPaneFormattedTime = null;
        }

        if (speed != null)
        {
            // The helper returns the value and unit separately, and they are joined with a space;
            // a null speed clears the text.
            var (speedValue, speedUnit) = Helpers.UnitHelpers.GetFriendlyBytesSpeed(speed.Value);

            StatusPaneFormattedSpeed = $"{speedValue} {speedUnit}";
        }
        else
        {
            StatusPaneFormattedSpeed = null;
        }
     
        // Null progress means unknown, so the value falls to 0 and the bar turns indeterminate; a
        // progress of 0.4 gives 0.4 and a determinate bar.
        StatusPaneProgress = progress ?? 0;
        StatusPaneIndeterminate = progress == null;
    }
}
