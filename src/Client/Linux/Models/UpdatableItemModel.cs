/*
 * An entry in the update list, set up once through init-only properties. Only IsUpdating changes
 * afterwards, and it raises change notification through SetProperty.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;

namespace Dorbeza.Client.Linux.Models;

public class UpdatableItemModel : ObservableObject
{
    public string Id { get; init; }
    public string Name { get; init; }
    public ImageSet Image { get; init; }
    public ItemType ItemType { get; init; }
    public MuseVersion Version { get; init; }
    public ICommand DownloadCommand { get; init; }

    private bool _isUpdating;

    public bool IsUpdating
    {
        get => _isUpdating;
        set => SetProperty(ref _isUpdating, value);
    }

    /// <summary>
    /// Joins name and version with a space.
    /// </summary>
    public string Label => $"{Name} {Version}";
    public string Description => L.Localized("Update") + " " + Name;
}
