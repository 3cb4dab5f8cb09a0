using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Timers;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using MsBox.Avalonia;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Services.Cosmos;
using Dorbeza.Client.Linux.Services.Logging;
using Dorbeza.Client.Linux.Services.Muse;
using Dorbeza.Client.Linux.Services.Sounds;
using Dorbeza.Generated.Cosmos;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
    #region Status

    /// <summary>
    /// Applies a status update to every listed library whose Id matches; updates for other item
    /// types are ignored, and an Id with no match changes nothing.
    /// </summary>
    private void UpdateUiStatusState(ItemState state)
    {
        // Ids are not assumed unique in Items, so each duplicate entry gets the same state.
        if (state.ItemType == ItemType.Library)
            foreach (var item in Items.Where(x => x.Id == state.Id))
                item.Progress.SetState(state);
    }

    #endregion

    #region Commands

    /// <summary>
    /// The generated command awaits LoadAsync, so CommunityToolkit.Mvvm blocks re-execution while a
    /// load is running unless concurrent execution is enabled.
    /// </summary>
    [RelayCommand]
    private async Task OnLoadAsync()                        => await LoadAsync();

    [RelayCommand]
    private void OnCancel()                                 => Cancel();

    [RelayCommand]
    private async Task OnRefreshAsync()                     => await RefreshAsync();

    [RelayCommand]
    private void OnSettingsClicked()                        => Nav.NavigateTo(PageType.Settings);

    [RelayCommand]
    private void OnAccountClicked()                         => Nav.NavigateTo(PageType.Account);

    /// <summary>
    /// The returned task is discarded, so the command completes at once and any failure from
    /// pausing is not observed here.
    /// </summary>
    [RelayCommand]
    private void OnTryPauseAllDownloadsClicked()            => BackgroundDownloader.TryPauseAllAsync();

    [RelayCommand]
    private void OnLibraryClicked(LibraryModel model)       => Explore.Navigate(ExploreCategory.Libraries, model);

    #endregion
    
    #region Json Context Generation

    [JsonSourceGenerationOptions(WriteIndented = false)]
    [JsonSerializable(typeof(List<LibraryModel>))]
    internal partial class LibraryModelListGenerationContext : JsonSerializerContext;

    #endregion
}
