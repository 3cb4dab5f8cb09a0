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
using MsBox.Avalonia;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using Dorbeza.Client.Linux.Models;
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
    /// The generated command awaits Init, so CommunityToolkit.Mvvm blocks re-execution while a
    /// load is running unless concurrent execution is enabled.
    /// </summary>
    [RelayCommand]
    private async Task OnLoadAsync()                        => await Init();

    #endregion
}
