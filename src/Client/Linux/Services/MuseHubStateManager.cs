/*
 * Keeps the in-memory download and install state of every item and derives an aggregate status
 * from it for display. UpdateItemState inserts, updates or removes an item under a lock shared by
 * all instances and raises ItemStateChanged with a reason. It then recomputes Description,
 * TimeRemaining, BytesPerSecond, Progress and CanPauseAllDownloads and raises StateChanged.
 * Readers get single items or a fresh list under the same lock. Both events are raised while the
 * lock is held.
 */
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Helpers;
using Dorbeza.Client.Linux.MvvmMessages;
using Microsoft.Extensions.Logging;

namespace Dorbeza.Client.Linux.Services;

public class MuseHubStateManager
{
    /// <summary>
    /// Static, so every instance serializes on it; it guards the item list and the status
    /// properties derived from it.
    /// </summary>
    private static readonly Lock _stateLock = new();

    private MuseHubState _state;
    private readonly ILogger<MuseHubStateManager> _logger;

    public event EventHandler? StateChanged;
    public event EventHandler<ItemStateChangedEventArgs>? ItemStateChanged;

    public enum ItemStateChangedReason
    {
        Unknown,

        Installed,
        Uninstalled,

        Updated
    }

    public class ItemStateChangedEventArgs : EventArgs
    {
        public ItemStateChangedEventArgs(ItemType itemType, string itemId, ItemStateChangedReason reason)
        {
            ItemType = itemType;
            ItemId = itemId;
            Reason = reason;
        }

        public ItemType ItemType { get; }
        public string ItemId { get; }
        public ItemStateChangedReason Reason { get; }
    }

    public string? Description { get; private set; }
    public TimeSpan? TimeRemaining { get; private set; }
    public float? BytesPerSecond { get; private set; }
    public double? Progress { get; private set; }
    public bool CanPauseAllDownloads { get; private set; }

    public MuseHubStateManager(ILogger<MuseHubStateManager> logger)
    {
        _state = new MuseHubState();

        _logger = logger;
    }

    /// <summary>
    /// Takes a full snapshot of one item: an empty name or a default version keeps the stored
    /// value, and state None removes the item.
    /// </summary>
    public void UpdateItemState(ItemType itemType, string id, string name, MuseVersion version, double progress, DownloadState state, float bytesPerSecond, float secondsRemaining, bool isHidden)
    {
        var stateChangedReason = ItemStateChangedReason.Unknown;

        // One specific name is shown under a different display name, compared case-insensitively.
        if (string.Equals(name, "Muse Hub", StringComparison.OrdinalIgnoreCase))
        {
            name = "MuseSounds Manager";
        }

        lock (_stateLock)
        {
            var existingItemState = _state.Items.FirstOrDefault(x => x.ItemType == itemType && x.Id == id);
            // Removal raises events only when the item was known; an unknown item with state None
            // is ignored.
            if (state == DownloadState.None)
            {
                stateChangedReason = ItemStateChangedReason.Uninstalled;

                if (existingItemState != null)
                {
                    _state.Items.Remove(existingItemState);

                    ItemStateChanged?.Invoke(this, new ItemStateChangedEventArgs(itemType, id, stateChangedReason));
                    UpdateStatuses();
                }
                return;
            }
            if (existingItemState != null)
            {
                // Only a move from Downloading or Installing to Installed gets a reason; every
                // other update keeps Unknown.
                if (existingItemState.State is DownloadState.Downloading or DownloadState.Installing && state == DownloadState.Installed)
                {
                    // This compares the stored Version before this call's version is applied:
                    // stored 2.0 with previous 1.5 gives Updated, while an unset previous version
                    // gives Installed.
                    if (existingItemState.PreviousVersion != default && existingItemState.Version > existingItemState.PreviousVersion)
                    {
                        stateChangedReason = ItemStateChangedReason.Updated;
                    }
                    else
                    {
                        stateChangedReason = ItemStateChangedReason.Installed;
                    }
                }
                if (!string.IsNullOrEmpty(name))
                {
                    existingItemState.Name = name;
                }
                if (version != default)
                {
                    existingItemState.Version = version;
                }
                existingItemState.Progress = progress;
                existingItemState.State = state;
                existingItemState.BytesPerSecond = bytesPerSecond;
                existingItemState.SecondsRemaining = secondsRemaining;
                existingItemState.IsHidden = isHidden;
            }
            else
            {
                // New items are reported with reason Unknown, even if they arrive already
                // installed.
                _state.Items.Add(new ItemState
                {
                    ItemType = itemType,
                    Id = id,
                    Name = name,
                    Version = version,
                    Progress = progress,
                    State = state,
                    BytesPerSecond = bytesPerSecond,
                    SecondsRemaining = secondsRemaining,
                    IsHidden = isHidden
                });
            }

            ItemStateChanged?.Invoke(this, new ItemStateChangedEventArgs(itemType, id, stateChangedReason));
            UpdateStatuses();
        }
    }

    public ItemState? GetItemState(ItemType itemType, string id)
    {
        lock (_stateLock)
        {
            var state = _state.Items.FirstOrDefault(x => x.ItemType == itemType && x.Id == id);
            if (state == null)
            {
                return null;
            }
            return state;
        }
    }

    /// <summary>
    /// Returns a new list, so callers can enumerate it without holding the lock while updates
    /// continue.
    /// </summary>
    public List<ItemState> GetItemStateList()
    {
        lock (_stateLock)
        {
            return _state.Items.ToList();
        }
    }


    /// <summary>
    /// Called only from UpdateItemState inside the lock. Paused items count as downloading for the
    /// description and progress, and hidden items are left out unless the app is set to show them.
    /// </summary>
    private void UpdateStatuses()
    {
        var downloadingItems = _state.Items.Where(x => (x.State == DownloadState.Downloading || x.State == DownloadState.Paused) && (CoreApp.Instance.ShouldShowHiddenDownloads || !x.IsHidden)).ToList();
        var installingItems = _state.Items.Where(x => x.State == DownloadState.Installing && (CoreApp.Instance.ShouldShowHiddenDownloads || !x.IsHidden)).ToList();

        Description = null;
        TimeRemaining = null;
        BytesPerSecond = null;
        Progress = null;
        CanPauseAllDownloads = false;

        var descriptionStringBuilder = new StringBuilder();
        if (downloadingItems.Any())
        {
            descriptionStringBuilder.Append("Downloading ");
            descriptionStringBuilder.Append(StringHelpers.JoinUserFriendly(downloadingItems.Select(x => x.Name)));
        }
        if (installingItems.Any())
        {
            if (descriptionStringBuilder.Length > 0)
            {
                descriptionStringBuilder.Append(", ");
            }
            descriptionStringBuilder.Append("Installing ");
            descriptionStringBuilder.Append(StringHelpers.JoinUserFriendly(installingItems.Select(x => x.Name)));
        }
        if (descriptionStringBuilder.Length > 0)
        {
            descriptionStringBuilder.Append("...");
        }

        // With no matching items this is an empty string rather than null; otherwise it reads like
        // "Downloading <names>, Installing <names>...".
        Description = descriptionStringBuilder.ToString();

        if (downloadingItems.Any())
        {
            // Only active downloads add to time and speed, paused ones do not; the upper bound
            // keeps TimeSpan.FromSeconds from overflowing.
            var timeRemaining = downloadingItems.Where(x => x.State == DownloadState.Downloading).Sum(x => x.SecondsRemaining);
            if (timeRemaining > 0 && timeRemaining < TimeSpan.MaxValue.TotalSeconds)
            {
                TimeRemaining = TimeSpan.FromSeconds(timeRemaining);
                // Pause-all is offered only when some active download reports a positive time or
                // speed.
                CanPauseAllDownloads = true;
            }

            var bytesPerSecond = downloadingItems.Where((x) => x.State == DownloadState.Downloading).Sum(x => x.BytesPerSecond);
            if (bytesPerSecond > 0)
            {
                BytesPerSecond = bytesPerSecond;
                CanPauseAllDownloads = true;
            }
        }

        // Progress is shown only while no item at all, hidden or not, is installing.
        if (!_state.Items.Any(x => x.State == DownloadState.Installing) && downloadingItems.Any())
        {
            var downloadProgress = downloadingItems.Sum(x => x.Progress);
            int count = downloadingItems.Count;
            if (downloadProgress > 0)
            {
                // The mean over downloading items, scaled by 100: values 0.2 and 0.6 sum to 0.8,
                // divided by 2 gives 0.4, shown as 40. A sum of zero leaves Progress null.
                Progress = (downloadProgress / count) * 100;
            }
        }

        StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
