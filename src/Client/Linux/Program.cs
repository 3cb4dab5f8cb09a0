using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Projektanker.Icons.Avalonia;
using Projektanker.Icons.Avalonia.FontAwesome;
using MuseHub.Core.Downloader;
using Avalonia.X11;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Dorbeza.Client.Linux.Services;

namespace Dorbeza.Client.Linux;

public static class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static async Task Main(string[] args)
    {
        // Check to see if we are running in headless mode
        if ((args.Length >= 1 && args.Contains("--headless")))
        {
            // Create our application core instance
            CoreApp.Create(true);
            // Failures here are only logged; the process then returns normally instead of
            // crashing.
            try
            {
                // Init and determine if we can start
                if (!await CoreApp.Instance.InitAsync(args))
                {
                    // We cannot start a headless instance using this instance
                    CoreApp.Instance.Shutdown();
                    return;
                }

                // Resolve the Logger
                var logger = CoreApp.Instance.Services.GetRequiredService<ILogger<CoreApp>>();
                var client = CoreApp.Instance.Services.GetRequiredService<MuseHubStateManager>();

                // Wait a little bit to make sure the queue is filled
                logger.LogInformation("Waiting 10 seconds for core to catchup with async work...");
                // A fixed pause so startup work can queue downloads first; checked earlier, an
                // empty list would end the loop at once.
                await Task.Delay(TimeSpan.FromSeconds(10));

                // Wait until there is no work left
                logger.LogInformation("Waiting until no more work is remaining");
                // Polls once a second until no item is waiting, downloading or installing; failed or
                // finished items don't hold it open.
                while (client.GetItemStateList().Any(x => x.State == DownloadState.WaitingForDownload ||
                                                          x.State == DownloadState.Downloading ||
                                                          x.State == DownloadState.Installing))
                {   
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
                
                logger.LogInformation("Work Complete!");
                CoreApp.Instance.Shutdown();
            }
            catch (Exception e)
            {
                // Instance may not exist yet if creation failed, so the logger is looked up
                // null-safely and the error can go unlogged.
                var logger = CoreApp.Instance?.Services.GetService<ILogger<App>>();
                logger?.LogCritical(e, "Application has encountered a fatal exception!");
            }
            return; // Exit
        }
        
        // Create the CoreApp
        CoreApp.Create(false);

        // Create and run in Avalonia if we are not headless
        try
        {
            BuildApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception e)
        {
            var logger = CoreApp.Instance?.Services.GetService<ILogger<App>>();
            logger?.LogCritical(e, "Application has encountered a fatal exception!");
        }
    }

    // Avalonia configuration.
    private static AppBuilder BuildApp()
    {
        // Register icon provider
        IconProvider.Current.Register<FontAwesomeIconProvider>();

        // Build the app with Avalonia
        return AppBuilder.Configure<App>()
            .With(new X11PlatformOptions()
            {
                WmClass = "MuseSounds Manager",
                OverlayPopups = true
            })
            .UseX11()
            .UseSkia()
            .UseHarfBuzz()
            .WithInterFont()
            .LogToTrace();
    }
}
