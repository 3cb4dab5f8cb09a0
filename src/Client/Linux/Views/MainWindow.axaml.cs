/*
 * Main window that gets its view model and navigation service from the app's service container,
 * starts loading once it opens, and maps F5 to refresh. It also hosts one modal at a time in a
 * popup: DisplayModal places a view over the whole window and shows a backdrop. Tapping that
 * backdrop hands dismissal to the navigation service, while HideCurrentModal closes the popup.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Client.Linux.ViewModels;
using Dorbeza.Client.Linux.Models.Navigation;

namespace Dorbeza.Client.Linux.Views
{
    public partial class MainWindow : Window
    {
        private readonly NavigationService _navigationService;

        public MainWindow()
        {
            InitializeComponent();

            // Deps injection of MainViewModel
            this.DataContext = CoreApp.Instance.Services.GetRequiredService<MainViewModel>();
            _navigationService = CoreApp.Instance.Services.GetRequiredService<NavigationService>();
        }
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            ViewModel.LoadCommand.Execute(null);
        }

        // Refresh shortcut
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                ViewModel.RefreshCommand.Execute(null);
            }
        }


        private void PopupSmoke_OnTapped(object sender, TappedEventArgs e)
        {
            _navigationService.HideCurrentModal();
        }

        public MainViewModel ViewModel => (MainViewModel)DataContext;

        public void DisplayModal(ObservableRecipient viewModel, UserControl view, Dictionary<string, object> parameters)
        {
            // Only one modal can be shown at a time, so a call made while a child is shown is
            // ignored, not queued.
            if (PopupHost.Child != null) return;

            PopupHost.Child = view;
            // Sizing the view to the window lets it cover the whole client area.
            view.Width = Width;
            view.Height = Height;
            PopupHost.IsOpen = true;

            // The view model and the view each get OnDisplay with the same parameters if they
            // implement IModal.
            if (viewModel is IModal viewModelAsModal)
            {
                viewModelAsModal.OnDisplay(parameters);
            }

            if (view is IModal viewAsModal)
            {
                viewAsModal.OnDisplay(parameters);
            }

            PopupSmoke.IsVisible = true;
            PopupHost.IsHitTestVisible = true;
        }

        public void HideCurrentModal()
        {
            if (PopupHost.Child is not UserControl modal) return;
            // The popup stops taking input before the dismiss callbacks run.
            PopupHost.IsHitTestVisible = false;

            // The view model is found through the view's DataContext, not the object passed to
            // DisplayModal.
            if (modal.DataContext is IModal viewModelAModal)
            {
                viewModelAModal.OnDismiss();
            }

            if (modal is IModal viewAsModal)
            {
                viewAsModal.OnDismiss();
            }

            PopupSmoke.IsVisible = false;
            PopupHost.IsOpen = false;
            // Clearing Child lets the next DisplayModal call go through its guard.
            PopupHost.Child = null;
        }
    }
}
