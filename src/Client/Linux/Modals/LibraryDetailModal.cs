/*
 * Avalonia modal view for a library's details; on display it moves focus to the close button, and
 * a tap handler opens the library's partner website through the navigation service resolved from
 * the app's DI container.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using Dorbeza.Client.Linux.Models.Navigation;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Client.Linux.ViewModels.Modals;

namespace Dorbeza.Client.Linux.Modals
{
  public partial class LibraryDetailModal : UserControl, IModal
  {
    public LibraryDetailModal()
    {
      InitializeComponent();
    }

    public void OnDisplay(Dictionary<string, object> parameters)
    {
      // The display parameters are ignored.
      CloseButton.Focus(NavigationMethod.Tab);
    }

    public void OnDismiss() { }

    private async void NavigateWebsite(object sender, TappedEventArgs e)
    {
      var vm = (LibraryDetailModalViewModel)this.DataContext!;
      // Nothing is launched when the view model, its library or the URI is null.
      if (vm?.Library?.PartnerWebsiteUri is { } uri)
        await CoreApp.Instance.Services.GetRequiredService<NavigationService>().LaunchUriAsync(uri);
    }
  }
}
