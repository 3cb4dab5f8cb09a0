/*
 * Shows alert and yes/no message boxes and a folder picker through Avalonia. Each dialog is built
 * and shown on the UI thread, either directly or by dispatching to it.
 */
namespace Dorbeza.Client.Linux.Services;

using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using Views;

public class DialogService : IDialogService
{
    public async Task AlertQueuedAsync(string message, string title)
    {
        // Message boxes must be created on the UI thread, so a caller already there shows it
        // directly and any other thread dispatches and awaits.
        if (Dispatcher.UIThread.CheckAccess())
        {
            await MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams() { ButtonDefinitions = ButtonEnum.Ok, ContentTitle = title, ContentMessage = message, WindowStartupLocation = WindowStartupLocation.CenterOwner }).ShowAsync();
            return;
        }

        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams() { ButtonDefinitions = ButtonEnum.Ok, ContentTitle = title, ContentMessage = message, WindowStartupLocation = WindowStartupLocation.CenterOwner }).ShowAsync();
        });
    }

    public async Task<bool> PromptQueuedAsync(string question, string title)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            var result = await MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams() { ButtonDefinitions = ButtonEnum.YesNo, ContentTitle = title, ContentMessage = question, WindowStartupLocation = WindowStartupLocation.CenterOwner }).ShowAsync();
            // Only Yes returns true, so No or closing the box counts as a refusal.
            return result == ButtonResult.Yes;
        }

        return await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var result = await MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams() { ButtonDefinitions = ButtonEnum.YesNo, ContentTitle = title, ContentMessage = question, WindowStartupLocation = WindowStartupLocation.CenterOwner }).ShowAsync();
            return result == ButtonResult.Yes;
        });
    }

    public async Task<string?> PickFolderAsync()
    {
        // Returns null when the main window has no top level to host the picker.
        if (TopLevel.GetTopLevel(App.Current.MuseWindow) is not TopLevel topLevel)
            return null;

        var storageProvider = topLevel.StorageProvider;
        var folder = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { AllowMultiple = false });
        // Null when nothing was chosen. LocalPath is the unescaped file path, so a space stays a space.
        return folder.FirstOrDefault()?.Path.LocalPath;
    }
}
