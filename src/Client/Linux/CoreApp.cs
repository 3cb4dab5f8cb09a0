/*
 * Builds the application's dependency-injection container and runs its startup and shutdown. A
 * single instance comes from Create, whose constructor builds the services, loads settings,
 * registers the UI modals when not headless, applies the language and certificate paths, and
 * starts native logging. InitAsync must be called next. It parses the command-line flags into
 * properties and into the install and uninstall sets, then initializes the downloader in a loop
 * that can retry after a sudo ownership change. It then records the app-open analytics, marks the
 * app as fully initialized and acts on the requested library changes. Shutdown sends
 * session-duration analytics only after a full init, then shuts down the downloader, Auth and
 * native logging in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Dorbeza.Client.Linux.Helpers;
using Dorbeza.Client.Linux.Interop;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Modals;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Client.Linux.ViewModels;
using Dorbeza.Client.Linux.ViewModels.Modals;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Services;
using MuseHub.Core;
using MuseHub.Core.Analytics;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;
using NLog.Extensions.Logging;
using Polly;
using Polly.Extensions.Http;
using Polly.Timeout;

namespace Dorbeza.Client.Linux;

public class CoreApp
{
    #region Static Members

    /// <summary>
    /// Guards Create so that concurrent callers build at most one instance.
    /// </summary>
    private static readonly Lock InstanceLock = new();
    /// <summary>
    /// Stays null until Create runs; Create is the only place in this class that assigns it.
    /// </summary>
    public static CoreApp? Instance { get; private set; } = null;

    #endregion
    
    #region Members

    /// <summary>
    /// Becomes true only once InitAsync has got past downloader init and analytics; Shutdown reads
    /// it to decide whether session analytics are sent.
    /// </summary>
    private bool _didFullyInit = false;
    
    private readonly ILogger<CoreApp> _logger;
    public IServiceProvider Services { get; }
    
    public bool ShouldShowHiddenDownloads { get; private set; } = false;
    public bool ShouldShowSamplerUpdateNotification { get; private set; } = false;
    
    /// <summary>
    /// Filled by InitAsync from the install flag; being a set, it drops repeated ids, so "a,b,a"
    /// yields two entries.
    /// </summary>
    private HashSet<string> _musesoundsToInstall = new HashSet<string>();
    public HashSet<string> MuseSoundsToInstall => _musesoundsToInstall;
    
    private HashSet<string> _musesoundsToUninstall = new HashSet<string>();
    public HashSet<string> MuseSoundsToUninstall => _musesoundsToUninstall;

    #endregion

    #region Constructor

    /// <summary>
    /// Private, so instances come only from Create. Settings are reloaded before the language is
    /// applied because AppLanguage is read from them.
    /// </summary>
    private CoreApp(bool isHeadless)
    {
        Services = ConfigureServices(isHeadless);
        _logger = Services.GetRequiredService<ILogger<CoreApp>>();
        
        _logger.LogInformation("CoreApp(Headless={IsHeadless})", isHeadless);

        // The handler stays attached for the whole process, so it logs unobserved task exceptions
        // from any part of the app.
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            _logger.LogCritical(e.Exception, "Application has encountered a fatal exception!: {Message}", e.Exception.Message);
        };

        var settingsManager = Services.GetRequiredService<SettingsService>();
        settingsManager.Reload(true);
        
        // The modal view models are registered in the container only when not headless, so they
        // are mapped to views only in that case.
        if (!isHeadless)
        {
            Services.GetRequiredService<NavigationService>().RegisterModal<LibraryDetailModalViewModel, LibraryDetailModal>();
            Services.GetRequiredService<NavigationService>().RegisterModal<SettingsModalViewModel, SettingsModal>();
        }
        
        // Set the application's language
        L.SetApplicationLanguage(settingsManager.AppLanguage, _logger);
        
        // OpenSSL Path init
        var certResult = PathHelpers.SetOpenSSLCertsPath(_logger);
        // A failure here is only logged and construction continues.
        if (certResult.IsFailure)
        {
            _logger.LogWarning("Unable to set OpenSSL Paths: {Message}", certResult.Error);
        }

        // Native logging starts last here; Shutdown stops it last.
        Services.GetRequiredService<MuseHubLogging>().Init();
    }

    public static void Create(bool isHeadless)
    {
        // The scope releases the lock when it is disposed at the end of the method.
        using var _ = InstanceLock.EnterScope();

        // Because of ??=, later calls do nothing, and their isHeadless value is ignored.
        Instance ??= new CoreApp(isHeadless);
    }
    #endregion

    #region Functions

    /// <summary>
    /// Returns false only when downloader init fails and no permission repair succeeds. The two
    /// flag properties are reset on each call, but the install and uninstall sets are not cleared.
    /// </summary>
    public async Task<bool> InitAsync(string[] args)
    {
        _logger.LogInformation("InitAsync({Args})", string.Join(' ', args));

        // Initialize MuseHub Core
        _logger.LogInformation("DeploymentEnvironmentApi Initialize PROD");
        MuseHub.Core.DeploymentEnvironment.Initialize(true);

        var settings = Services.GetRequiredService<SettingsService>();

        var downloader = Services.GetRequiredService<MuseHubDownloader>();
        var dialog = Services.GetRequiredService<IDialogService>();

        // Reset so that only the flags present in this args array take effect.
        ShouldShowHiddenDownloads = false;
        ShouldShowSamplerUpdateNotification = false;
        
        // Handle arguments
        foreach (var arg in args)
        {
            _logger.LogInformation("Command line argument: {Arg}", arg);
            // The two show flags and the --FC- prefix are compared ignoring case; the install,
            // uninstall and --headless checks are case-sensitive.
            if (string.Equals(arg, "--show-hidden-statuses", StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogInformation("Enabling hidden download statuses...");
                ShouldShowHiddenDownloads = true;
            }
            else if (string.Equals(arg, "--show-sampler-update", StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogInformation("Enabling MuseSampler update notification...");
                ShouldShowSamplerUpdateNotification = true;
            }
            else if (!string.IsNullOrEmpty(arg) && arg.StartsWith("--FC-", StringComparison.OrdinalIgnoreCase)) // Feature Configuration flag
            {
                // Format: --FC-{key}={value}
                if (!arg.Contains('='))
                {
                    _logger.LogWarning("Invalid feature configuration format!");
                    continue;
                }
                
                // Example: "--FC-auth-manager=azure" splits into "--FC-auth-manager" and "azure",
                // and dropping the five-character prefix leaves the key "auth-manager".
                var fcParts = arg.Split('=');
                var fcKey = fcParts[0];

                fcKey = fcKey.Substring(5, fcKey.Length - 5);
                var fcValue = fcParts[1];
                
                _logger.LogInformation("Setting feature configuration {Key}={Value}", fcKey, fcValue);
                // Auth is resolved after this loop, and its factory reads the "auth-manager"
                // configuration, so a flag set here can choose the Auth mode, provided nothing has
                // resolved Auth before.
                AnalyticsManager.Instance.Core.SetFeatureConfiguration(fcKey, fcValue);
            }
            else if (arg.StartsWith("--install-musesounds="))
            {
                _logger.LogInformation("Requested to install the following libraries...");

                // Example: "--install-musesounds=a,b" gives "a,b", which adds "a" and "b"; a value
                // without a comma is added as one id.
                var libraries = arg.Split('=')[1];
                if (libraries.Contains(','))
                {
                    foreach (var lib in libraries.Split(','))
                    {
                        MuseSoundsToInstall.Add(lib);
                    }
                }
                else
                {
                    MuseSoundsToInstall.Add(libraries);
                }
                
                _logger.LogInformation("{Libraries}", string.Join(',', MuseSoundsToInstall));
            }
            else if (arg.StartsWith("--uninstall-musesounds="))
            {
                _logger.LogInformation("Requested to uninstall the following libraries...");
                
                // Same parsing as the install flag, feeding the uninstall set instead.
                var libraries = arg.Split('=')[1];
                if (libraries.Contains(','))
                {
                    foreach (var lib in libraries.Split(','))
                    {
                        MuseSoundsToUninstall.Add(lib);
                    }
                }
                else
                {
                    MuseSoundsToUninstall.Add(libraries);
                }
                
                _logger.LogInformation("{Libraries}", string.Join(',', MuseSoundsToUninstall));
            }
            else if (string.Equals(arg, "--headless"))
            {
                // This is actually processed beforehand, but worth mentioning
                continue;
            }
            else
            {
                _logger.LogWarning("Unknown command line argument!");
            }
        }
        
        // The first resolution runs the Auth factory registered in ConfigureServices, so the
        // feature configuration from the arguments is already in place.
        var auth = Services.GetRequiredService<Auth>();

        // The loop repeats only after a successful permission repair; any other error, or a failed
        // repair, ends it with false.
        while (true)
        {
            var coreInitResult = downloader.Init(auth);
            
            if (coreInitResult.IsSuccess)
                break;

            if (string.Equals(coreInitResult.Error, "PERMISSION", StringComparison.OrdinalIgnoreCase))
            {
                // Picks the first of the three candidate folders that exists, and falls back to
                // the base download location even if that one does not exist.
                var possibleDownloadLocation = new[]
                    {
                        Path.Combine(settings.MuseDownloadLocation, "Muse Hub Downloads"),
                        Path.Combine(settings.MuseDownloadLocation, "Muse Sounds"),
                        settings.MuseDownloadLocation
                    }
                    .FirstOrDefault(Directory.Exists) ?? settings.MuseDownloadLocation;
                // Exit code 0 means the ownership change ran, so init is tried again. Each single
                // quote in the path becomes '\'' so the whole path stays one single-quoted shell
                // argument.
                if (await ProcessHelpers.RunCommandAsSudoAsync(
                        $"chown {Environment.UserName}: -R '{possibleDownloadLocation.Replace("'", "'\\''")}'",
                        L.Localized("service.permissionError.Prompt"),
                        dialog,
                        _logger) == 0)
                {
                    continue;
                }
            }
            return false;
        }
        
        // Log app open
        var downloadCount = Services.GetRequiredService<MuseHubStateManager>().GetItemStateList()
            .Count(x => x != null && x.State == DownloadState.Installed && !x.IsHidden);
        AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(NativeAppEventType.AppOpen)
        {
            Params = [new EventParam("products_installed", (double)downloadCount)]
        });

        // Log foreground switch
        AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(NativeAppEventType.AppForegroundSwitch));

        // Set before the startup arguments are processed, so Shutdown still sends session
        // analytics if that processing throws.
        _didFullyInit = true;
        
        // Runs only after a successful downloader init, which the install and delete calls depend
        // on.
        await ProcessStartupArgumentsAsync();

        return true;
    }
    
    /// <summary>
    /// Each install is awaited in turn before any uninstall starts. A failure is logged and the
    /// loop moves on to the next id.
    /// </summary>
    private async Task ProcessStartupArgumentsAsync()
    {
        var downloader = Services.GetRequiredService<MuseHubDownloader>();
        
        // Process any requested argument commands
        // Within this, any instruments that are both installed and uninstalled will NOT be acted on
        var bothSounds = MuseSoundsToInstall.Intersect(MuseSoundsToUninstall).ToHashSet();
        if (bothSounds.Count != 0)
        {
            _logger.LogWarning("The following ids were specified in both sets and will not be acted on: {Ids}", string.Join(',', bothSounds));
            MuseSoundsToInstall.RemoveWhere(x => bothSounds.Contains(x));
            MuseSoundsToUninstall.RemoveWhere(x => bothSounds.Contains(x));
        }
        foreach (var sound in MuseSoundsToInstall)
        {
            var installResult = await downloader.StartInstrumentLibraryDownloadAsync(sound);
            if (installResult.IsFailure)
            {
                _logger.LogError("Failed to install MuseSound '{Sound}': {Reason}", sound, installResult.Error);
            }
        }
        foreach (var sound in MuseSoundsToUninstall)
        {
            var uninstallResult = downloader.DeleteDownload(ItemType.Library, sound);
            if (uninstallResult.IsFailure)
            {
                _logger.LogError("Failed to uninstall MuseSound '{Sound}': {Reason}", sound, uninstallResult.Error);
            }
        }
    }

    public void Shutdown()
    {
        _logger.LogInformation("Shutdown() | _didFullyInit={FullyInitValue}", _didFullyInit);
        
        if (_didFullyInit) // Only log possibly incomplete data if the application has initialized
        {
            // Seconds since the foreground switch, truncated by the int cast. When ForegroundTime
            // is null, the event is sent with no parameters.
            int? sessionTime = AnalyticsManager.Instance.ForegroundTime != null ? (int?)(DateTime.UtcNow - AnalyticsManager.Instance.ForegroundTime.Value).TotalSeconds : null;
            AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(NativeAppEventType.AppBackgroundSwitch)
            {
                Params = sessionTime != null ? [new EventParam("time_since_foreground", $"{sessionTime}")] : []
            });
            
            // Same calculation measured from LaunchTime, giving the total time the app was open.
            int? appOpenTime = AnalyticsManager.Instance.LaunchTime != null ? (int?)(DateTime.UtcNow - AnalyticsManager.Instance.LaunchTime.Value).TotalSeconds : null;
            AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(NativeAppEventType.AppClose)
            {
                Params = appOpenTime != null ? [new EventParam("time_since_open", $"{appOpenTime}")] : []
            });
        }
        
        // The downloader stops first and Auth is disposed next; native logging shuts down last,
        // matching the order of its Init in the constructor.
        Services.GetRequiredService<MuseHubDownloader>().Shutdown();
        Services.GetRequiredService<Auth>().Dispose();
        Services.GetRequiredService<MuseHubLogging>().Shutdown();
    }

    /// <summary>
    /// Headless mode changes only the dialog and dispatcher implementations and leaves out the
    /// window view models; everything else is the same.
    /// </summary>
    private static ServiceProvider ConfigureServices(bool isHeadless)
    {
        var services = new ServiceCollection();
        
        // Configure HttpClient
        services.AddHttpClient("GraphQLClient", client =>
            {
                // The base address comes from the COSMOS_API_URL environment variable when it is
                // set, otherwise from the built-in default. Requests use a 90-second timeout and
                // ask for HTTP/2.
                client.BaseAddress = new(Environment.GetEnvironmentVariable("COSMOS_API_URL") ?? "https://customers-api.hub.example/graphql");
                client.Timeout = TimeSpan.FromSeconds(90);
                client.DefaultRequestHeaders.UserAgent.ParseAdd($"MuseSoundsManager/{Constants.AppMuseVersion} (Linux {Environment.OSVersion.Version}; {Architecture.X64}; .NET {Environment.Version})");
                client.DefaultRequestVersion = new Version(2, 0);
            })
            .RemoveAllLoggers()
            .AddLogger<HttpLogger>()
            .ApplyRetryPolicies()
            .ConfigurePrimaryHttpMessageHandler(x => new MuseHttpClientHandler(x.GetRequiredService<Auth>()));
        
        // The image client has no base address and a shorter timeout, and its handler decompresses
        // every encoding the platform supports.
        services.AddHttpClient("ImageManager", client =>
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                client.DefaultRequestHeaders.UserAgent.ParseAdd($"MuseSoundsManager/{Constants.AppMuseVersion} (Linux {Environment.OSVersion.Version}; {Architecture.X64}; .NET {Environment.Version})");
                client.DefaultRequestVersion = new Version(2, 0);
            })
            .ConfigurePrimaryHttpMessageHandler(_ => new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.All
            });

        // Auto delete old logs
        Directory.CreateDirectory(Constants.LogPath);
        // Old log files are copied into the log path, overwriting files of the same name, and then
        // their folder is deleted. Any exception is swallowed, so a failed copy leaves the old
        // folder in place.
        try
        {
            // Copy old logs from MuseHub/old MSM directory
            var museHubLogsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-hub", "logs");
            var oldMSMLogsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-sounds-manager", "logs");
            if (Directory.Exists(museHubLogsFolder))
            {
                foreach (var file in Directory.GetFiles(museHubLogsFolder))
                    File.Copy(file, Path.Combine(Constants.LogPath, Path.GetFileName(file)), true);

                Directory.Delete(museHubLogsFolder, true);
            }
            if (Directory.Exists(oldMSMLogsFolder))
            {
                foreach (var file in Directory.GetFiles(oldMSMLogsFolder))
                    File.Copy(file, Path.Combine(Constants.LogPath, Path.GetFileName(file)), true);

                Directory.Delete(oldMSMLogsFolder, true);
            }
        }
        catch (Exception) { }
        
        services.AddLogging(logging =>
        {
            // Drops every log category under the ImageManager client's name, which silences the
            // default HttpClient logging that client still has.
            logging.AddFilter((_, category, _) =>
            {
                if (category?.StartsWith("System.Net.Http.HttpClient.ImageManager") == true)
                    return false;
                else
                    return true;
            });
            
            logging.SetMinimumLevel(LogLevel.Information);
            logging.ClearProviders();
            // Setting RemoveLoggerFactoryFilter to false keeps the filter and minimum level above
            // in force for the NLog provider.
            logging.AddNLog(LogConfig.GetConfig(Constants.LogPath), new NLogProviderOptions { RemoveLoggerFactoryFilter = false });
        });

        // Register all our services
        services.AddScoped<HttpLogger>();
        // Each singleton is created once per container, on first resolution.
        services.AddSingleton<AnalyticsManager>();
        services.AddSingleton<GraphQLClient>();
        services.AddSingleton<ImageManager>();
        services.AddSingleton<ItemManager>();
        services.AddSingleton<MigrationManager>();
        services.AddSingleton<MuseHubStateManager>();
        services.AddSingleton<NavigationService>();
        services.AddSingleton<SettingsService>();
        services.AddSingleton<UpdateManager>();

        // The headless implementations allow dialogs and dispatching to run without a UI.
        if (isHeadless)
        {
            services.AddSingleton<IDialogService, HeadlessDialogService>();
            services.AddSingleton<IDispatcherService, HeadlessDispatcherService>();
        }
        else
        {
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<IDispatcherService, DispatcherService>();
        }

        // Window stuff
        if (!isHeadless)
        {
            // The main view model is shared, while each modal view model is created new on every
            // resolution.
            services.AddSingleton<MainViewModel>();
            services.AddTransient<LibraryDetailModalViewModel>();
            services.AddTransient<SettingsModalViewModel>();
        }
        
        // Native library stuff
        services.AddSingleton<MuseHubLogging>();
        services.AddSingleton<MuseHubDownloader>();
        
        // MuseHub Core stuff
        services.AddSingleton<Auth>(_ =>
        {
            if (AnalyticsManager.Instance.Core.GetFeatureConfiguration("auth-manager", "null") == "azure")
            {
                return new Auth(Auth.InitMode.Legacy, Constants.AppDataPath, data => AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(data)));
            }
            else
            {
                return new Auth(Auth.InitMode.Null, null, data => AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(data)));
            }
        });
        
        // Returns the concrete provider so the constructor can store it as the Services property.
        return services.BuildServiceProvider();
    }
    #endregion
}
