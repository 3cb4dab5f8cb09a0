/*
 * Settings modal view that moves keyboard focus to its close button when shown and passes language
 * selection changes to its view model's command.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Dorbeza.Client.Linux.ViewModels.Modals;
using Dorbeza.Client.Linux.Models.Navigation;
using System.Collections.Generic;

namespace Dorbeza.Client.Linux.Modals;

public partial class SettingsModal : UserControl, Models.Navigation.IModal
{
    public SettingsModal()
    {
        InitializeComponent();
    }

    public void OnDisplay(Dictionary<string, object> parameters)
    {
        CloseButton.Focus(NavigationMethod.Tab);
    }

    public void OnDismiss() { }

    private void Language_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Ignores changes that only add or only remove an item, such as a first selection with
        // nothing removed, so the command runs only when one language replaces another.
        if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0) return;

        ((SettingsModalViewModel?)DataContext)?.LanguageChangedCommand.Execute(null);
    }
}
