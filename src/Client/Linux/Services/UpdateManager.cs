/*
 * Finds installed libraries that have a newer published version in a remote product search, lists
 * them as updatable items and can start their downloads. CheckForUpdatesAsync holds a one-slot
 * semaphore, then clears and refills UpdatableItems from CheckForLibraryUpdatesAsync. That method
 * compares each installed or unknown-state library's version with the search result's
 * LatestVersion. A handler on the state manager's ItemStateChanged event then keeps the list in
 * step on the UI thread: it removes an item once it is installed at the detected version, and
 * otherwise sets its IsUpdating flag. The handler does nothing while IsCheckingForUpdates is true.
 */
using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dorbeza.Client.Linux.Interop;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Services;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;

namespace Dorbeza.Client.Linux.Services;

public class UpdateManager : ObservableObject
{
    private readonly ILogger<UpdateManager> _logger;
    private readonly GraphQLClient _cosmos;
    private readonly MuseHubStateManager _museHubStateManager;
    private readonly SettingsService _settingsService;
    private readonly IDispatcherService _dispatcherService;
    private readonly IDialogService _dialogService;
    private readonly MuseHubDownloader _museHubDownloader;
    
    /// <summary>
    /// Gets the number of outdated items.
    /// </summary>
    public int OutOfDateCount => UpdatableItems.Count;

    /// <summary>
    /// Gets whether all items are up-to-date. 
    /// </summary>
    public bool ItemsUpToDate => UpdatableItems.Count == 0;
    
    /// <summary>
    /// Allows one update check at a time; a second CheckForUpdatesAsync call waits until the first
    /// releases the slot in its finally block.
    /// </summary>
    private readonly SemaphoreSlim _updateLock = new(1, 1);

    /// <summary>
    /// Holds the items found by the last check, sorted by item type then name; each check clears it
    /// first, and the state-change handler removes items from it.
    /// </summary>
    public ObservableCollection<UpdatableItemModel> UpdatableItems { get; } = [];

    private bool _isCheckingForUpdates = false;
    /// <summary>
    /// Gets or sets whether the update manager is checking for updates. 
    /// </summary>
    public bool IsCheckingForUpdates
    {
        get => _isCheckingForUpdates;
        set
        {
            // UpdateStatus and HasUpdateStatus read this flag, so they are announced as changed
            // too, even when SetProperty finds the value unchanged.
            SetProperty(ref _isCheckingForUpdates, value);
            OnPropertyChanged(nameof(UpdateStatus));
            OnPropertyChanged(nameof(HasUpdateStatus));
        }
    }

    /// <summary>
    /// Gets the status message about updates. 
    /// </summary>
    public string? UpdateStatus
    {
        get
        {
            // Checking takes priority; otherwise a message appears only when the list is empty,
            // and null means nothing to show, which makes HasUpdateStatus false.
            if (IsCheckingForUpdates)
                return "Checking for updates...";

            return ItemsUpToDate ? "All your MuseSounds are up to date!" : (string?)null;
        }
    }

    /// <summary>
    /// Gets whether there is anything to show in UpdateStatus. 
    /// </summary>
    public bool HasUpdateStatus => !string.IsNullOrEmpty(UpdateStatus);

    public UpdateManager(ILogger<UpdateManager> logger,
        GraphQLClient cosmos,
        MuseHubStateManager museHubStateManager,
        SettingsService settingsService,
        IDispatcherService dispatcherService,
        IDialogService dialogService,
        MuseHubDownloader museHubDownloader)
    {
        _logger = logger;
        _cosmos = cosmos;
        _museHubStateManager = museHubStateManager;
        _settingsService = settingsService;
        _dispatcherService = dispatcherService;
        _dialogService = dialogService;
        _museHubDownloader = museHubDownloader;

        _museHubStateManager.ItemStateChanged += async (s, e) => {
            // With no state entry, a placeholder with the default DownloadState stands in so the
            // lookup still runs; the state is read before the IsCheckingForUpdates test, which
            // drops the event during a check without raising any notification.
            var state = _museHubStateManager.GetItemState(e.ItemType, e.ItemId) ?? 
                        new ItemState { ItemType = e.ItemType, Id = e.ItemId, State = default };

            // Do not do anything while we are checking for updates. 
            if (IsCheckingForUpdates)
                return;
            
            // Use dispatcher invoke for updating OutOfDate count 
            await _dispatcherService.RunOnUIThreadAsync(() => {
                try {
                    // Matches on both Id and ItemType; state changes for items not in the list
                    // only trigger the notifications in the finally block.
                    var updatableItem = UpdatableItems
                        .FirstOrDefault(x => x.Id == state.Id && x.ItemType == state.ItemType);

                    if (updatableItem == null)
                        return;

                    // If after a download, the version number now equals what was detected as an  
                    // update; we can safely remove the item from Updatable Items. 
                    if (state.State == DownloadState.Installed && state.Version == updatableItem.Version)
                    {
                        // Example: an item detected with Version 1.3 is removed once its library
                        // reports Installed at 1.3; finishing at any other version leaves it
                        // listed with IsUpdating false.
                        UpdatableItems.Remove(updatableItem);
                        return;
                    }

                    // Update the state of the installed library 
                    updatableItem.IsUpdating = state.State is DownloadState.WaitingForDownload or DownloadState.Downloading or DownloadState.Unknown;

                } finally {
                    // Always broadcast property changes. 
                    OnPropertyChanged(nameof(OutOfDateCount));
                    OnPropertyChanged(nameof(ItemsUpToDate));
                    OnPropertyChanged(nameof(UpdateStatus));
                    OnPropertyChanged(nameof(HasUpdateStatus));
                }
            });
        };
    }

    public async Task<ValueResult> CheckForUpdatesAsync(bool silent = false, CancellationToken cancellationToken = default)
    {
        // The slot is taken before the try, so a wait cancelled before it gets the slot does not
        // free one it never held. The token is checked again after the wait, because cancellation
        // may arrive after the slot is taken.
        await _updateLock.WaitAsync(cancellationToken);
        try {
            cancellationToken.ThrowIfCancellationRequested();
            
            _logger.LogInformation("Checking for updates...");

            IsCheckingForUpdates = true;
            
            // The list is emptied before the remote query, so it stays empty when the library
            // check fails below.
            UpdatableItems.Clear();

            OnPropertyChanged(nameof(OutOfDateCount));
            OnPropertyChanged(nameof(ItemsUpToDate));
            OnPropertyChanged(nameof(UpdateStatus));
            OnPropertyChanged(nameof(HasUpdateStatus));

            // Check for Muse Hub Updates 
            _museHubDownloader.CheckForHubUpdate();

            var itemsToUpdate = new List<UpdatableItemModel>();

            // Check for libraries 
            var libraryUpdates = await CheckForLibraryUpdatesAsync(cancellationToken);
            // A library query failure ends the check and goes back to the caller unchanged; the
            // finally block still clears IsCheckingForUpdates and releases the lock.
            if (libraryUpdates.IsFailure)
                return libraryUpdates;

            itemsToUpdate.AddRange(libraryUpdates.Value);

            // Order items by type and name 
            foreach (var item in itemsToUpdate.OrderBy(x => x.ItemType)
                         .ThenBy(x => x.Name))
            {
                // Items are sorted before any is added, so each Add raises a collection change in
                // the final order.
                UpdatableItems.Add(item);
            } 

            // If requested, update anything that is out of date 
            if (_settingsService.AutomaticallyKeepSoundsUpToDate)
            {
                foreach (var item in UpdatableItems)
                {
                    // An item with no state entry, or one already Installed, is downloaded and any
                    // other state is skipped; IsCheckingForUpdates stays true through this loop,
                    // so the handler ignores state changes these downloads raise.
                    var itemState = _museHubStateManager.GetItemState(item.ItemType, item.Id);
                    if(itemState is not null && 
                       itemState.State != DownloadState.Installed)
                        continue;
                    
                    var result = await _museHubDownloader.StartInstrumentLibraryDownloadAsync(item.Id, cancellationToken);
                    // silent suppresses only the alert; the failure is not returned, the loop
                    // moves to the next item, and the method still reports success.
                    if (result.IsFailure && !silent)
                        await _dialogService.AlertQueuedAsync(result.Error, L.Localized("Unable to update") + " " + item.Name);
                }
            }
            
            return ValueResult.Success();
        }
        finally
        {
            // These notifications go out while IsCheckingForUpdates is still true; clearing it
            // afterwards makes its setter raise UpdateStatus and HasUpdateStatus again with the
            // final value.
            OnPropertyChanged(nameof(OutOfDateCount));
            OnPropertyChanged(nameof(ItemsUpToDate));
            OnPropertyChanged(nameof(UpdateStatus));
            OnPropertyChanged(nameof(HasUpdateStatus));
            IsCheckingForUpdates = false;
            _updateLock.Release();
        }
    }

    /// <summary>
    /// Returns the outdated libraries or a failure message; exceptions from the query are caught
    /// and turned into failures rather than thrown.
    /// </summary>
    private async Task<ValueResult<List<UpdatableItemModel>>> CheckForLibraryUpdatesAsync(CancellationToken cancellationToken)
    {
        try
        {
            var itemsToUpdate = new List<UpdatableItemModel>();
            // Only library entries in Installed or Unknown state are compared; the filter runs
            // when the foreach enumerates it, after the remote call returns.
            var libraryItems = _museHubStateManager.GetItemStateList()
                .Where(x => 
                    x.State is DownloadState.Installed or DownloadState.Unknown && 
                    x.ItemType == ItemType.Library);

            // A single search in the app language serves every library; each library is then
            // matched to a result by Id.
            var result = await _cosmos
                .ExecuteAsync(SearchLibrariesQuery.Instance,
                    new SearchLibrariesArguments(_settingsService.AppLanguage),
                    cancellationToken);
            // When the error info has no message, the fallback text is used.
            if (result.IsFailure)
                return ValueResult<List<UpdatableItemModel>>.Failure(
                    ErrorInfo.FromGraphQLResult(result).Message ?? "Request Cancelled");
            
            // If the response has no value, resultData is null and every library is logged as
            // unmatched and skipped.
            var resultData = result.Value?.ProductsSearch.Items.ToList();

            foreach (var item in libraryItems)
            {
                var id = item.Id;
                var version = item.Version;

                // Determine cosmos data from search libraries query 
                var cosmosPair = resultData?.FirstOrDefault(x => x.Id == id);
                if (cosmosPair is null)
                {
                    _logger.LogWarning("Unable to determine the library cosmos pair for id {Id}", id);
                    continue;
                }

                // Get Version
                var latestVersion = cosmosPair.LatestVersion;
                if (string.IsNullOrEmpty(latestVersion))
                {
                    _logger.LogWarning("Unable to determine the library cosmos version for id {Id}", id);
                    continue;
                }

                // A version string that does not parse becomes default(MuseVersion) and is then
                // compared like any other value.
                var latestMuseVersion = MuseVersion.TryParse(latestVersion, out var v) ? v : default;
                
                // Check if there is a new version 
                if (latestMuseVersion > version)
                {
                    // Example: an installed 2.0 with LatestVersion "2.1" yields an item carrying
                    // 2.1, the version the state-change handler later compares against; IsUpdating
                    // starts true for Unknown-state libraries.
                    itemsToUpdate.Add(new() {
                        Id = cosmosPair.Id,
                        Name = cosmosPair.Title,
                        Image = !string.IsNullOrEmpty(cosmosPair.IconImageUrl) ? new(new(cosmosPair.IconImageUrl)) : default,
                        ItemType = ItemType.Library,
                        Version = latestMuseVersion,
                        IsUpdating = item.State != DownloadState.Installed,
                        DownloadCommand = new AsyncRelayCommand(async token => {
                            
                            // Check the item state, we're skipping any items that are already downloading
                            var itemState = _museHubStateManager.GetItemState(ItemType.Library, cosmosPair.Id);
                            // The command checks state when it runs, not when it was created, so a
                            // library already in any non-Installed state is skipped; unlike the
                            // automatic path, it always alerts on failure.
                            if(itemState is not null && 
                               itemState.State != DownloadState.Installed)
                                return;
                            
                            var result = await _museHubDownloader.StartInstrumentLibraryDownloadAsync(cosmosPair.Id, token);
                            if (result.IsFailure)
                                await _dialogService.AlertQueuedAsync(result.Error, L.Localized("Unable to update") + " " + cosmosPair.Title);
                        }),
                    });
                }
            }

            return itemsToUpdate;
        }
        catch (Exception error)
        {
            // Only one level of AggregateException is unwrapped before the error is classified.
            if (error is AggregateException ae && ae.InnerException != null)
                error = ae.InnerException;

            // Connection, timeout, Polly timeout and circuit-breaker, and cancellation exceptions
            // all map to one connection message without logging, so a cancelled check is reported
            // the same way as a network failure.
            if (error is HttpRequestException or TimeoutException or Polly.Timeout.TimeoutRejectedException
                or Polly.CircuitBreaker.BrokenCircuitException or TaskCanceledException)
                return ValueResult<List<UpdatableItemModel>>.Failure(L.Localized("httpConnectionError"));
            
            // Any other exception is logged and its message returned as the failure.
            _logger.LogError(error, "Unable to check for library updates");
            return ValueResult<List<UpdatableItemModel>>.Failure(error.Message);
        }
    }
}
