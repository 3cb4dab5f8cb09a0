/*
 * Starts the desktop app. A hidden, minimized, transparent 10×10 placeholder window acts as the
 * main window while CoreApp initializes with the command-line arguments. The real MainWindow then
 * replaces it, or the app shuts down with exit code -1 if initialization reports failure.
 * CoreApp.Shutdown is hooked to the lifetime's Exit event.
 */
using System.Threading.Channels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.X11;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Models;
using Dorbeza.Client.Linux.Views;
using MuseHub.Core;
using Polly;
using Polly.Extensions.Http;
using NLog;
using NLog.Config;

namespace Dorbeza.Client.Linux;

public class App : Application {
	/// <summary>
	/// Assigned only after CoreApp initialization succeeds, so it stays null before that and after
	/// a failed start.
	/// </summary>
	public MainWindow? MuseWindow { get; private set; }

	public static new App Current => (App)Application.Current!;
	
	public override void Initialize() {
		AvaloniaXamlLoader.Load(this);
	}

	public override async void OnFrameworkInitializationCompleted() {
		base.OnFrameworkInitializationCompleted();

		if(ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime appLifetime)
			return;

		appLifetime.Exit += OnExit;

		var iconStream = AssetLoader.Open(new("avares://muse-sounds-manager/Assets/Images/logo.ico"));
		
		Window startupWindow = new() {
			Title = "MuseSounds Manager",
			IsVisible = false,
			WindowState = WindowState.Minimized,
			Width = 10,
			Height = 10,
			WindowDecorations = WindowDecorations.None,
			WindowStartupLocation = WindowStartupLocation.CenterScreen,
			Background = new SolidColorBrush(Colors.Transparent),
			Icon = new(new Bitmap(iconStream))
		};

		// The placeholder gives the lifetime a main window while the initialization below is
		// awaited.
		appLifetime.MainWindow = startupWindow;
		
		if(!await CoreApp.Instance.InitAsync(appLifetime.Args ?? [])) {
			appLifetime.TryShutdown(-1);
			return;
		}
		
		// The new window becomes the main window and is shown before the placeholder closes, so a
		// window stays open throughout the swap.
		appLifetime.MainWindow = MuseWindow = new();
		MuseWindow.Show();
		
		startupWindow.Close();
	}

	void OnExit(object? sender, ControlledApplicationLifetimeExitEventArgs e) {
		CoreApp.Instance.Shutdown();
	}
}
