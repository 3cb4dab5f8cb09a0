/*
 * Mirrors an item's download state in observable properties for binding.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;

namespace Dorbeza.Client.Linux.Models;

public partial class UIProgressModel : ObservableObject
{
    [ObservableProperty] private DownloadState state;
    [ObservableProperty] private double downloadProgress;
    [ObservableProperty] private bool isIndeterminate;

    /// <summary>
    /// Without a state, State returns to its default and progress to zero; with one, Progress is
    /// scaled by 100, so 0.25 shows as 25.
    /// </summary>
    public void SetState(ItemState state)
    {
        if (state is { } s)
        {
            State = s.State;
            DownloadProgress = s.Progress * 100;
        }
        else
        {
            State = default;
            DownloadProgress = 0;
        }
    }
}
