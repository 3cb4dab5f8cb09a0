/*
 * Modal view model that shows one library passed in by the caller and records analytics as it
 * opens and closes. When the modal opens, the library is read from the parameters and a product
 * page view is sent. When it closes, a home page view is sent, but only if a library was ever set.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Models.Navigation;
using Dorbeza.Client.Linux.Services;
using MuseHub.Core.Analytics;
using Dorbeza.Generated.Cosmos;

namespace Dorbeza.Client.Linux.ViewModels.Modals;

public partial class LibraryDetailModalViewModel : ObservableRecipient, IModal
{
    /// <summary>
    /// Stays null until the modal is first displayed.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private LibraryModel? _library = null;

    public RelayCommand DismissModalCommand { get; }

    public LibraryDetailModalViewModel(NavigationService navigationService)
    {
        DismissModalCommand = new RelayCommand(() => navigationService.HideCurrentModal());
    }

    public void OnDismiss()
    {
        // Returns early with no analytics event if the modal was dismissed before any library was
        // set.
        if (Library is null) return;
        AnalyticsManager.Instance.TrackEvent(new(NativeAppEventType.PageView) 
        { 
            Page = Page.Home
        });
    }

    public void OnDisplay(Dictionary<string, object> parameters)
    {
        // The indexer throws KeyNotFoundException when the "Library" key is missing, and the cast
        // throws InvalidCastException when the value is not a LibraryModel.
        Library = (LibraryModel)parameters["Library"];
        // The event carries the library's id and its version as a "product_version" parameter.
        AnalyticsManager.Instance.TrackEvent(new(NativeAppEventType.PageView) 
        { 
            Page = Page.Product,
            ProductType = ProductType.Library,
            ProductId = Library.Id,
            Params = [ new EventParam("product_version", Library.Version.ToString()) ]
        });
    }
}
