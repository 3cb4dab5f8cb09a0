/*
 * Shows a library preview held in the Demo property; clicking the demo button opens that preview's
 * Url through the app's navigation service.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Microsoft.Extensions.DependencyInjection;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Services;

namespace Dorbeza.Client.Linux.Controls.Library;

public partial class LibraryDemoControl : UserControl
{
    /// <summary>
    /// Avalonia property, so Demo can be set from XAML, styles or bindings; the wrapper only reads
    /// it.
    /// </summary>
    public static readonly AvaloniaProperty<LibraryPreview?> DemoProperty = AvaloniaProperty.Register<LibraryDemoControl, LibraryPreview?>(nameof(Demo));
    public LibraryPreview? Demo { get => (LibraryPreview?)GetValue(DemoProperty); }
    public LibraryDemoControl()
    {
        InitializeComponent();
    }

    private void OnStopClick(object? sender, RoutedEventArgs e)
    {
    }

    private async void OnDemoClick(object? sender, RoutedEventArgs e)
    {
        // NavigationService is resolved from the app-wide container on each click, not cached.
        await CoreApp.Instance.Services.GetRequiredService<NavigationService>().LaunchUriAsync(new Uri(Demo.Url));
    }

}
