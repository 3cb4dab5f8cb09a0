/*
 * Maps modal view models to their view types, shows and hides modals on the main window, and opens
 * URLs with the desktop's default handler. A modal must be registered with RegisterModal before
 * DisplayModal can show it. DisplayModal resolves the view model from the service container,
 * creates the view, binds the two and hands both, with the parameters, to the main window. A
 * failure to open a URL is logged and shown as an alert rather than thrown.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Dorbeza.Client.Linux.Models.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Dorbeza.Client.Linux.Services;

public class NavigationService
{
    private readonly ILogger<NavigationService> _logger;
    private readonly IDialogService _dialogService;

    private class ModalRegistration
    {
        public ModalRegistration([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type viewType)
        {
            ViewType = viewType;
        }

        /// <summary>
        /// The type of the <see cref="Modal"/>. The type is annotated in order to prevent the IL trimmer
        /// from trimming the constructors of the associated type, thus allowing to activate the type later on.
        /// </summary>
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
        public Type ViewType { get; }
    }

    /// <summary>
    /// Filled by RegisterModal and read by DisplayModal, keyed by view-model type.
    /// </summary>
    private readonly Dictionary<Type, ModalRegistration> _registeredModals = new();

    public NavigationService(ILogger<NavigationService> logger, IDialogService dialogService)
    {
        _logger = logger;
        _dialogService = dialogService;
    }

    public void RegisterModal<TVM, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] TV>()
        where TVM : ObservableRecipient, IModal
        where TV : IModal
    {
        // A later registration for the same view model replaces the earlier view type.
        _registeredModals[typeof(TVM)] = new ModalRegistration(typeof(TV));
    }

    /// <summary>
    /// Displays a <see cref="Modal"/> of type provided via its generic class argument.
    /// </summary>
    public void DisplayModal<TVM>(Dictionary<string, object> parameters) where TVM : ObservableRecipient, IModal
    {
        // The view model comes from the service container, so its lifetime follows that container
        // registration.
        var viewModel = (ObservableRecipient)CoreApp.Instance.Services.GetRequiredService(typeof(TVM));

        // A view model that was never registered makes this indexer throw KeyNotFoundException; a
        // view type that is not a UserControl throws the exception below.
        if (Activator.CreateInstance(_registeredModals[typeof(TVM)].ViewType) is not UserControl view)
        {
            throw new Exception("Unable to create modal view instance!");
        }

        view.DataContext = viewModel;
        

        // The view and view model have already been created when this check fails.
        if (App.Current.MuseWindow == null)
        {
            throw new Exception("Unable to grab an instance to the main window to display this modal!");
        }

        App.Current.MuseWindow.DisplayModal(viewModel, view, parameters);
    }

    public void HideCurrentModal()
    {
        // Does nothing when there is no main window.
        App.Current.MuseWindow?.HideCurrentModal();
    }

    public async Task LaunchUriAsync(Uri uri)
    {
        try
        {
            // The quoted form is used only in the log; the process receives the plain URI as a
            // single argument, so no shell quoting is involved.
            var escapedUrl = $"\"{uri}\"";

            _logger.LogInformation("Opening Url: {Url}", escapedUrl);
            var startInfo = new ProcessStartInfo()
            {
                FileName = "xdg-open"
            };
            startInfo.ArgumentList.Add(uri.ToString());
            // The process is started without waiting for it to exit, so only errors in starting it
            // reach the catch.
            Process.Start(startInfo);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Unable to open url!");
            await _dialogService.AlertQueuedAsync(e.Message,"Unable to open url!");
        }
    }
}
