/*
 * Connects the managed client to a native downloader library and keeps its download state visible
 * to the rest of the app. The constructor stores handler methods in delegate fields. Init prepares
 * the internal data and download folders, moving v1 download layouts to the newer one when it
 * finds them, and then passes those delegates to the native initialize call. After that, native
 * code calls back with item states, hub update packages, errors and analytics events. State
 * callbacks feed MuseHubStateManager, which pause and resume read before calling native. Library
 * downloads fetch their file lists over GraphQL and run one at a time behind a static semaphore.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using MuseHub.Core;
using MuseHub.Core.Analytics;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;
using Dorbeza.Client.Linux.Helpers;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.MvvmMessages;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Models.GraphQL;
using Dorbeza.Services;
using NativeInterop = MuseHub.Core.Downloader.Native;
using AnalyticsNative = MuseHub.Core.Analytics.Native;

namespace Dorbeza.Client.Linux.Interop;

public class MuseHubDownloader
{
    /// <summary>
    /// Holding the delegates in fields keeps them reachable for as long as this object lives.
    /// Native code may still call them after Init returns, and a delegate passed only as a
    /// temporary could be garbage collected.
    /// </summary>
    private readonly NativeInterop.MuseHubDownloader_update_proc _updateProcCallback;
    private readonly NativeInterop.MuseHubDownloader_initial_state_proc _initialStateProcCallback;
    private readonly NativeInterop.MuseHubDownloader_check_for_hub_update_proc _checkForHubUpdateProcCallback;
    private readonly NativeInterop.MuseHubDownloader_update_hub_proc _updateHubProcCallback;
    private readonly NativeInterop.MuseHubDownloader_error_proc _errorProcCallback;
    private readonly AnalyticsNative.MuseHubAnalytics_track_event_proc _trackEventProcCallback;

    private readonly ILogger<MuseHubDownloader> _logger;

    private readonly SettingsService _settingsService;
    private readonly MuseHubStateManager _museHubStateManager;
    private readonly GraphQLClient _cosmosApi;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Set true only at the end of a successful Init and cleared by Shutdown. Pause, resume,
    /// delete, hub-update checks and library downloads return a failure while it is false.
    /// </summary>
    private bool _init;
    
    // Prevent stutters when downloading libraries!
    // Because we use static globals on the CPP end of things (such as InstrumentLibraries), we need to lock all across the app.
    static readonly SemaphoreSlim Lock = new(1, 1);

    /// <summary>
    /// Native progress callback. The data pointer is ignored, and isHidden counts as hidden only
    /// when it equals 1, so any other value shows the item. Every report is logged and then stored
    /// in the state manager as it arrives.
    /// </summary>
    private unsafe void UpdateProcCallbackHandler(
        void* data,
        ItemType itemType,
        string id,
        string name,
        MuseVersion version,
        DownloadState state,
        float percent,
        float bytesPerSecond,
        float secondsLeft,
        int isHidden)
    {
        _logger.LogInformation(
            "[MuseDownloaderUpdateCallbackHandler] ID: {id}, Name: {name}, Item Type: {type}, Version: {version}, State: {state}, Progress: {progress}, BPS: {bytes_per_second}, Seconds Remaining: {seconds_left}, Is Hidden: {is_hidden}",
            id, name, itemType, version, state, percent, bytesPerSecond, secondsLeft, isHidden);
        _museHubStateManager.UpdateItemState(itemType, id, name, version, percent, state, bytesPerSecond, secondsLeft, isHidden == 1);
    }

    private unsafe void InitialStateProcCallbackHandler(
        void* data,
        ItemType itemType,
        string id,
        string name,
        MuseVersion version,
        InitialState state,
        int isHidden)
    {
        // The comparison ignores case, so "MUSE HUB" is renamed as well. The rename happens before
        // logging, so the log and the stored state both show the new name.
        if (string.Equals(name, "Muse Hub", StringComparison.OrdinalIgnoreCase))
        {
            name = "MuseSounds Manager";
        }
        
        _logger.LogInformation("[MuseDownloaderInitialStateCallbackHandler] ID: {id}, Name: {name}, Item Type: {type}, State: {state}, Version: {version}, Is Hidden: {is_hidden}", id, name, itemType, state, version, isHidden);
        // Initial states carry no progress, speed or time left, so those are reported as zero; any
        // InitialState value without a case here shows as None.
        _museHubStateManager.UpdateItemState(itemType, id, name, version, 0, state switch
        {
            InitialState.Installed => DownloadState.Installed,
            InitialState.Downloading => DownloadState.Downloading,
            InitialState.Paused => DownloadState.Paused,
            _ => DownloadState.None
        }, 0, 0, isHidden == 1);
    }

    /// <summary>
    /// Registered as the check-for-update callback; it takes no action on the reported version or
    /// state.
    /// </summary>
    private unsafe void CheckForHubUpdateProcCallbackHandler(
        void* data, 
        MuseVersion version,
        CheckForHubUpdateState state)
    {
    }
    
    /// <summary>
    /// Native expects a CoreResult back from this callback. The work is forwarded to a method
    /// without the pointer parameter, so that method needs no unsafe context.
    /// </summary>
    private unsafe CoreResult UpdateHubProcCallbackHandler(
        void* data,
        MuseVersion version,
        string extractedPath) 
        => UpdateHubProcCallbackHandler_Safe(version, extractedPath);

    /// <summary>
    /// Wraps the value in double quotes and puts a backslash before each backslash, quote, dollar
    /// sign and backtick. Backslashes are escaped first so the ones added for the other characters
    /// are not doubled again. For example, x"y$ becomes "x\"y\$".
    /// </summary>
    private static string QuoteArgument(string value)
        => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`") + "\"";

    /// <summary>
    /// Blocks the native callback thread with RunSync until the user answers the queued prompt, and
    /// declining returns Failure without touching any files. Otherwise the method searches
    /// extractedPath and every subfolder for a .deb or .rpm package, returns Ok once one installs
    /// or opens with a zero exit code, and reports a failure when none can be used.
    /// </summary>
    private CoreResult UpdateHubProcCallbackHandler_Safe(
        MuseVersion version,
        string extractedPath)
    {
        var shouldUpdate = AsyncUtil.RunSync(async () =>
        {
            return await _dialogService.PromptQueuedAsync(
                "A new MuseSounds Manager update is available. Would you like to install it now?", L.Localized("MuseSounds Manager Update Available"));
        });
        
        if (!shouldUpdate)
        {
            return CoreResult.Failure;    
        }

        // Each file is tried with dpkg, then with dnf, then with the xdg-open fallback. A .deb
        // whose dpkg run exits non-zero therefore falls through to the fallback for that same
        // file. Files that are neither .deb nor .rpm skip all three branches.
        foreach (var file in Directory.EnumerateFiles(extractedPath, "*", SearchOption.AllDirectories))
        {
            bool isDeb  = file.EndsWith(".deb");
            bool isRpm  = file.EndsWith(".rpm");
            // Only these fixed paths are checked, not the search path. The checks repeat for every
            // file, so the log shows the same four flags once per file.
            bool hasDpkg = File.Exists("/usr/bin/dpkg");
            bool hasDnf  = File.Exists("/usr/bin/dnf");
            
            _logger.LogInformation("Determining matrix required to update Muse Sounds Manager...");
            _logger.LogInformation("Is DEB (*.deb): {Flag}", isDeb);
            _logger.LogInformation("IS RPM: (*rpm) {Flag}", isRpm);
            _logger.LogInformation("Has DPKG (/usr/bin/dpkg): {Flag}", hasDpkg);
            _logger.LogInformation("Has DNF (/usr/bin/dnf): {Flag}", hasDnf);

            if (isDeb && hasDpkg)
            {
                _logger.LogInformation("Determined .deb with dpkg!");

                // The package path is quoted so the command text passed to RunCommandAsSudoAsync
                // keeps it as one argument even when it contains spaces.
                var installCommand = $"/usr/bin/dpkg -i {QuoteArgument(file)}";

                var exitCode = AsyncUtil.RunSync(() => ProcessHelpers
                    .RunCommandAsSudoAsync(installCommand, String.Empty, _dialogService, _logger, false));

                if (exitCode == 0)
                {
                    return CoreResult.Ok;
                }
            }

            if (isRpm && hasDnf)
            {
                _logger.LogInformation("Determined .rpm with dnf!");

                var installCommand = $"/usr/bin/dnf -y install {QuoteArgument(file)}";

                var exitCode = AsyncUtil.RunSync(() => ProcessHelpers
                    .RunCommandAsSudoAsync(installCommand, String.Empty, _dialogService, _logger, false));

                if (exitCode == 0)
                {
                    return CoreResult.Ok;
                }
            }

            // Reached when the matching tool is missing or its install exited non-zero. This
            // branch always returns, so the first package that gets here ends the search and later
            // files are never tried.
            if (isDeb || isRpm)
            {
                _logger.LogInformation(
                    "Unable to find /usr/bin/dnf or /usr/bin/dpkg. Attempting to open package manually");
                
                // CreateTempSubdirectory makes a new, uniquely named folder with this prefix.
                // Nothing here deletes it afterwards.
                var installersDir = Directory.CreateTempSubdirectory("muse-sounds-manager-installers-").FullName;
                
                // The package is copied to a new temp folder that only this user can open, so the
                // file still exists for the opener outside the extracted folder.
                var tempFileToUse = Path.Join(installersDir, Path.GetFileName(file));
                
                File.Copy(file, tempFileToUse, true);
                
                // The shell opener chooses the program for the package. Its exit code alone
                // decides whether native hears Ok or Failure, regardless of what the user then
                // does with the package.
                var process = new Process
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = "xdg-open", Arguments = tempFileToUse, RedirectStandardOutput = false, RedirectStandardError = false,
                        UseShellExecute = true
                    }
                };
                
                process.Start();
                process.WaitForExit();

                return process.ExitCode == 0 ? CoreResult.Ok : CoreResult.Failure;
            }
        }

        // Reached only when the search found no .deb or .rpm file at all, including when the
        // extracted folder is empty.
        WeakReferenceMessenger.Default.Send<InformationDialogMessage>(
            new InformationDialogMessage("Unable to update Muse Sounds Manager", "Muse Sounds Manager was unable to find a valid downloaded package (either .rpm (+ /usr/bin/dnf) or .deb (+ /usr/bin/dpkg)) that matched this system! Please check the logs."));
        
        return CoreResult.Failure;
    }
    
    /// <summary>
    /// Native error callback. The item name becomes the dialog title and the native message its
    /// body; itemType and id are not used.
    /// </summary>
    private unsafe void ErrorProcCallbackHandler(
        void* data,
        ItemType itemType,
        string id,
        string name,
        string msg)
    {
        WeakReferenceMessenger.Default.Send<InformationDialogMessage>(
            new InformationDialogMessage(name, msg));
    }

    /// <summary>
    /// Turns the native event struct into a managed event, wraps it in the local AnalyticEvent
    /// model and hands it to the shared analytics manager on the calling thread.
    /// </summary>
    private void TrackEventProcCallbackHandler(AnalyticsNative.EventData analyticsEvent)
    {
        var managedEvent = EventDataMarshaller.ConvertToManaged(analyticsEvent);
        var localModel = new AnalyticEvent(managedEvent);

        AnalyticsManager.Instance.TrackEvent(localModel);
    }

    /// <summary>
    /// Only stores dependencies and creates the delegates, bound to this instance; no native call
    /// is made until Init.
    /// </summary>
    public unsafe MuseHubDownloader(
        ILogger<MuseHubDownloader> logger, 
        SettingsService settingService, 
        MuseHubStateManager museHubStateManager,
        GraphQLClient cosmosApi,
        IDialogService dialogService)
    {
        _logger = logger;
        _settingsService = settingService;
        _museHubStateManager = museHubStateManager;
        _cosmosApi = cosmosApi;
        _dialogService = dialogService;
        
        _updateProcCallback = UpdateProcCallbackHandler;
        _initialStateProcCallback = InitialStateProcCallbackHandler;
        _checkForHubUpdateProcCallback = CheckForHubUpdateProcCallbackHandler;
        _updateHubProcCallback = UpdateHubProcCallbackHandler;
        _errorProcCallback = ErrorProcCallbackHandler;
        _trackEventProcCallback = TrackEventProcCallbackHandler;
    }

    /// <summary>
    /// Runs in a fixed order: it sets the native data location, migrates a v1 default folder, then
    /// looks for v1 custom folders. After that it clears old data directories, sets the instrument
    /// folder if no migration did, and initializes native with the callbacks. A folder that cannot
    /// be written to, or a failed custom move, returns Failure("PERMISSION") with _init still
    /// false, so Init can be called again. A repeat call after success does nothing.
    /// </summary>
    public unsafe ValueResult Init(Auth auth)
    {
        // What is "V1"?
        // - These versions have in their download location a .dlcache file
        // - If we detect this file in either the Muse default downloads locations or the user's custom download location is one of these versions, we should migrate.
        bool IsLikelyV1DownloadsDirectory(string directory)
        {
            return File.Exists(Path.Combine(directory, ".dlcache"));
        }
                
        // Removes the v1 Installers and .musedl folders and the .receipt and .settings_migrated
        // files. Any exception is logged and gives false, possibly after some items were already
        // removed. The custom-folder path stops on false, while the default-folder path goes on
        // regardless.
        bool DeleteOldV1DownloadFiles(string directory)
        {
            try
            {
                _logger.LogInformation("Deleting old v1 files...");
                
                if (Directory.Exists(Path.Combine(directory, "Installers")))
                {
                    Directory.Delete(Path.Combine(directory, "Installers"), true);
                }

                if (Directory.Exists(Path.Combine(directory, ".musedl")))
                {
                    Directory.Delete(Path.Combine(directory, ".musedl"), true);
                }

                if (File.Exists(Path.Combine(directory, ".receipt")))
                {
                    File.Delete(Path.Combine(directory, ".receipt"));
                }

                if (File.Exists(Path.Combine(directory, ".settings_migrated")))
                {
                    File.Delete(Path.Combine(directory, ".settings_migrated"));
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete old v1 files.");
            }
            
            return false;
        }

        if (_init)
        {
            return ValueResult.Success();
        }

        // Set before any migration or initialize call so native code knows its data folder from
        // the start.
        NativeInterop.MuseHubDownloader_setInternalDataLocation(Constants.AppDataPath);

        var isMigratedV1 = false;
       
        // Both conditions must hold. The configured location must equal one of the two
        // home-relative default folders, compared ignoring case, and that folder must contain
        // .dlcache. For example, /home/user/.muse-hub/downloads holding a .dlcache file is
        // migrated, while the same folder without it is left alone.
        if (new[] { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-hub", "downloads"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-sounds-manager", "downloads") }.Contains(_settingsService.MuseDownloadLocation, StringComparer.OrdinalIgnoreCase)
        && IsLikelyV1DownloadsDirectory(_settingsService.MuseDownloadLocation))
        {
            _logger.LogInformation("Found a V1 Download directory (default) that has not been migrated to the new file system layout.");
            DeleteOldV1DownloadFiles(_settingsService.MuseDownloadLocation);
            
            
            var oldMuseHubDir = _settingsService.MuseDownloadLocation;
            var instrumentDir = Path.Combine(_settingsService.MuseDownloadLocation, "Instruments");
            var museSoundsDefaultDirToUse = Constants.DefaultMuseSoundsDownloadLocation;

            // Directory.Move throws when the destination already exists. So when the default
            // folder already holds "Muse Sounds", the sounds go under "Muse Sounds Migrated" in
            // the home folder instead.
            if (Directory.Exists(Path.Combine(Constants.DefaultMuseSoundsDownloadLocation, "Muse Sounds")))
            {
                museSoundsDefaultDirToUse = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Muse Sounds Migrated");
                Directory.CreateDirectory(museSoundsDefaultDirToUse);
            }
            
            var museSoundsRenamedDir = Path.Combine(museSoundsDefaultDirToUse, "Muse Sounds");

            _logger.LogInformation("Moving sounds from {Old} to {New} ...", instrumentDir, museSoundsRenamedDir);
            // A v1 folder that never held a library has no Instruments folder, so nothing moves.
            if (Directory.Exists(instrumentDir))
                Directory.Move(instrumentDir, museSoundsRenamedDir);
            
            // The saved location is the parent folder, not its "Muse Sounds" subfolder.
            _settingsService.MuseDownloadLocation = museSoundsDefaultDirToUse;
            if (SetInstrumentDownloadLocation(_settingsService.MuseDownloadLocation) != SetFolderResult.Ok)
            {
                return ValueResult.Failure("PERMISSION");
            }

            isMigratedV1 = true;
            _logger.LogInformation("Sounds successfully moved! Running migration...");
            
            // Native migration runs only after the sounds are moved and the new location is
            // accepted. The .dlcache marker is deleted last, so any earlier return leaves the
            // folder still detected as v1 on the next Init.
            NativeInterop.MuseHubDownloader_migrateFromV1(oldMuseHubDir);
            
            _logger.LogInformation("Cleaning up old v1 downloads directory...");
            if (File.Exists(Path.Combine(oldMuseHubDir, ".dlcache")))
            {
                File.Delete(Path.Combine(oldMuseHubDir, ".dlcache"));
            }
        }

        // The first candidate sits under the current location, which the default migration above
        // may have just changed. Folders that exist but lack .dlcache are passed over, and the
        // first v1 folder found ends the loop whether or not it is migrated.
        foreach (var customDir in new string[] { Path.Combine(_settingsService.MuseDownloadLocation, "Muse Hub Downloads"), "/srv/muse-hub/downloads" })
        {
            if (Directory.Exists(customDir))
            {
                if (IsLikelyV1DownloadsDirectory(customDir))
                {
                    _logger.LogInformation("Found a V1 Download directory (custom ({Dir})) that has not been migrated to the new file system layout.", customDir);
                    
                    if (!DeleteOldV1DownloadFiles(customDir))
                    {
                        return ValueResult.Failure("PERMISSION");    
                    }
                    var instrumentDir = Path.Combine(customDir, "Instruments");
                    var museSoundsRenamedDir = Path.Combine(customDir, "Muse Sounds");

                    // Breaking here also skips the second candidate, so only one custom folder is
                    // ever looked at past this point.
                    if (Directory.Exists(museSoundsRenamedDir))
                    {
                        _logger.LogInformation("Renamed 'Muse Sounds' directory already exists! We probably already migrated? Skipping migration...");
                        break;
                    }
                    
                    _logger.LogInformation("Moving sounds from {Old} to {New} ...", instrumentDir, museSoundsRenamedDir);

                    try
                    {
                        if (Directory.Exists(instrumentDir))
                            Directory.Move(instrumentDir, museSoundsRenamedDir);
                    }
                    catch (Exception)
                    {
                        return ValueResult.Failure("PERMISSION");
                    }
                    
                    // Unlike the default migration, the custom folder itself becomes the download
                    // location.
                    _settingsService.MuseDownloadLocation = customDir;
                    if (SetInstrumentDownloadLocation(_settingsService.MuseDownloadLocation) != SetFolderResult.Ok)
                    {
                        return ValueResult.Failure("PERMISSION");
                    }

                    isMigratedV1 = true;
                    _logger.LogInformation("Sounds successfully moved! Running migration...");
                    
                    NativeInterop.MuseHubDownloader_migrateFromV1(customDir);
                    
                    _logger.LogInformation("Cleaning up old v1 downloads directory...");
                
                    if (File.Exists(Path.Combine(customDir, ".dlcache")))
                    {
                        File.Delete(Path.Combine(customDir, ".dlcache"));
                    }
                    break;
                }
            }
        }
        
        PathHelpers.DeleteOldDataDirectoriesIfEmpty(_logger);

        // A migration has already called SetInstrumentDownloadLocation for its new folder, so it
        // is only called here when none ran.
        if (!isMigratedV1 && SetInstrumentDownloadLocation(_settingsService.MuseDownloadLocation) != SetFolderResult.Ok)
        {
            return ValueResult.Failure("PERMISSION");
        }

        // Falls back to version 0.0.0 when the assembly carries no version.
        var version = MuseVersion.FromVersion(Assembly.GetExecutingAssembly().GetName().Version ?? new (0,0,0));

        _logger.LogInformation("MuseSounds Manager Version: {Version}", version);
        _logger.LogDebug("MuseHubDownloader Initialize");
        // Only the callbacks this class handles are passed; every other slot receives null.
        NativeInterop.MuseHubDownloader_initialize(
            version,
            auth.Handle,
            _initialStateProcCallback,
            null,
            _updateProcCallback,
            null,
            null,
            null,
            null,
            null,
            _checkForHubUpdateProcCallback,
            null,
            _updateHubProcCallback,
            null,
            _errorProcCallback,
            null,
            _trackEventProcCallback
        );
        
        _init = true;
        return ValueResult.Success();
    }
    
    /// <summary>
    /// Does nothing unless Init succeeded. The flag is cleared before finalize, so operations that
    /// check it fail from this point on.
    /// </summary>
    public void Shutdown()
    {
        if (!_init)
        {
            return;
        }

        _init = false;
        
        _logger.LogDebug("MuseHubDownloader Shutdown");
        NativeInterop.MuseHubDownloader_finalize();
    }

    /// <summary>
    /// For any folder other than the default, it creates the folder and a randomly named file
    /// opened with DeleteOnClose, as a write test. Any exception returns FileIsReadOnly without
    /// informing native. The default folder, compared ignoring case, skips this test and goes
    /// straight to native.
    /// </summary>
    public SetFolderResult SetInstrumentDownloadLocation(string downloadLocation)
    {
        _logger.LogInformation("Setting instrument download location to {Location}...", downloadLocation);

        if (!string.Equals(downloadLocation, Constants.DefaultMuseSoundsDownloadLocation, StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                _logger.LogInformation("Checking to see if the user downloads directory ({DIR}) is writable...", downloadLocation);

                Directory.CreateDirectory(downloadLocation);
                
                using var fileStream = File.Create(
                    Path.Combine(downloadLocation, Path.GetRandomFileName()),
                    1, FileOptions.DeleteOnClose);

            }
            catch (Exception)
            {
                return SetFolderResult.FileIsReadOnly;
            }
        }

        return NativeInterop.MuseHubDownloader_setInstrumentDownloadLocation(downloadLocation, 0);
    }

    /// <summary>
    /// The lock makes library downloads run one at a time across the app. Cancellation at any
    /// stage, including while waiting for the lock, returns Success rather than an error.
    /// </summary>
    public async Task<ValueResult> StartInstrumentLibraryDownloadAsync(string id, CancellationToken cancellationToken = default)
    {
        if (!_init)
        {
            return ValueResult.Failure("MuseHubDownloader has not been initialized correctly!");
        }
        // WaitAsync can throw on cancellation before the lock is acquired, so this flag keeps the
        // finally block from releasing a lock it never took.
        var lockTaken = false;
        try
        {
            await Lock.WaitAsync(cancellationToken);
            lockTaken = true;

            cancellationToken.ThrowIfCancellationRequested();
            
            _logger.LogInformation("Preparing to download library (Id: {Id})...", id);

            var syncValue = await _cosmosApi.ExecuteAsync<LibraryDownloadInfoResponse, LibraryDownloadInfoArguments>(
                LibraryDownloadInfoQuery.Instance, new LibraryDownloadInfoArguments(id), cancellationToken);

            // Failures other than cancellation return the API's error message, or "Request
            // Cancelled" when that message is null. A cancelled query falls to the next check and
            // also returns Success.
            if (syncValue.IsFailure && syncValue.Reason != GraphQLClientError.Canceled)
            {
                return ValueResult.Failure(ErrorInfo.FromGraphQLResult(syncValue).Message ?? "Request Cancelled");
            }

            if (syncValue is { IsFailure: true, Reason: GraphQLClientError.Canceled })
            {
                return ValueResult.Success();
            }

            cancellationToken.ThrowIfCancellationRequested();
            
            var library = syncValue.Value.Product;
            
            if (library.Instruments.Length == 0)
            { 
                return ValueResult.Failure($"{library.Title} has no instruments! Nothing to download.");
            }

            // Each instrument adds its definition file, plus its samples file or empty strings
            // when it has none. An add that fails is only logged, so the download can start
            // without that instrument.
            var instrumentLibrary = NativeInterop.MuseHubDownloader_createInstrumentLibrary();

            foreach (var instrument in library.Instruments)
            {
                if (NativeInterop.MuseHubDownloader_addToInstrumentLibrary(instrumentLibrary, instrument.DefinitionFileInfo.FileRefreshUrl, instrument.DefinitionFileInfo.LocalPath, instrument.DefinitionFileInfo.Md5Checksum,
                        instrument.SamplesFileInfo?.FileRefreshUrl ?? string.Empty, instrument.SamplesFileInfo?.LocalPath ?? string.Empty, instrument.SamplesFileInfo?.Md5Checksum ?? string.Empty) == CoreResult.Failure)
                {
                    _logger.LogError("Unable to add instrument to library!");
                }
            }
            
            cancellationToken.ThrowIfCancellationRequested();

            // The download is marked hidden. A LatestVersion that cannot be parsed throws here and
            // ends in the general catch, which returns the exception message.
            var result = NativeInterop.MuseHubDownloader_startDownloadInstrumentLibrary(
                new BaseDownloadInfo(id, library.Title, MuseVersion.Parse(library.LatestVersion), string.Empty, isHidden: true), instrumentLibrary, 1);

            if (result != CoreResult.Ok)
            {
                return ValueResult.Failure(L.Localized("genericError"));
            }
            return ValueResult.Success();
        }
        catch (TaskCanceledException)
        {
            return ValueResult.Success();
        }
        catch (OperationCanceledException)
        {
            return ValueResult.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to download library");
            return ValueResult.Failure(ex.Message);
        }
        finally
        {
            if (lockTaken)
            {
                Lock.Release();
            }
        }
    }
    
    /// <summary>
    /// Precondition: the state manager must list the item as Downloading. A missing item reports
    /// "Invalid" in the message, and the request is logged before the init check.
    /// </summary>
    public ValueResult PauseDownload(ItemType type, string id)
    {
        _logger.LogInformation("Preparing to pause {id}...", id);

        if (!_init)
        {
            return ValueResult.Failure("MuseHubDownloader has not been initialized correctly!");
        }

        var existing = _museHubStateManager.GetItemState(type, id);

        if (existing == null || existing.State != DownloadState.Downloading)
        {
            return ValueResult.Failure("This product is not in the right state to pause downloading. Expected Downloading, but found: " + (existing?.State.ToString() ?? "Invalid"));
        }
        
        try
        {
            var result = NativeInterop.MuseHubDownloader_pauseDownload(type, id);

            if (result != CoreResult.Ok)
            {
                return ValueResult.Failure(L.Localized("genericError"));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to pause download");
            return ValueResult.Failure(L.Localized("genericError"));
        }

        return ValueResult.Success();
    }

    /// <summary>
    /// Mirrors PauseDownload but requires the stored state to be Paused.
    /// </summary>
    public ValueResult ResumeDownload(ItemType type, string id)
    {
        _logger.LogInformation("Preparing to resume {id}...", id);

        if (!_init)
        {
            return ValueResult.Failure("MuseHubDownloader has not been initialized correctly!");
        }

        var existing = _museHubStateManager.GetItemState(type, id);

        if (existing == null || existing.State != DownloadState.Paused)
        {
            return ValueResult.Failure("This product is not in the right state to resume downloading. Expected Paused, but found: " + (existing?.State.ToString() ?? "Invalid"));
        }
        
        try
        {
            var result = NativeInterop.MuseHubDownloader_resumeDownload(type, id);

            if (result != CoreResult.Ok)
            {
                return ValueResult.Failure(L.Localized("genericError"));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to resume download");
            return ValueResult.Failure(L.Localized("genericError"));
        }

        return ValueResult.Success();
    }

    /// <summary>
    /// Pauses only items that are Downloading with progress above zero and are either visible or
    /// allowed by ShouldShowHiddenDownloads. For example, a hidden library download at 40% is
    /// paused only when hidden downloads are shown, and an item at 0% is never paused. Failures
    /// from PauseDownload are ignored.
    /// </summary>
    public void TryPauseAllDownloads()
    {
        foreach (var (itemType, id) in _museHubStateManager.GetItemStateList()
                     .Where(x => x != null && x.State == DownloadState.Downloading && x.Progress > 0).Where(x => CoreApp.Instance.ShouldShowHiddenDownloads || !x.IsHidden)
                     .Select(x => (x.ItemType, x.Id)))
        {
            PauseDownload(itemType, id);
        }
    }

    /// <summary>
    /// Unlike pause and resume, this does not check the stored state before asking native to
    /// delete.
    /// </summary>
    public ValueResult DeleteDownload(ItemType type, string id)
    {
        _logger.LogInformation("Preparing to delete {id}...", id);

        if (!_init)
        {
            return ValueResult.Failure("MuseHubDownloader has not been initialized correctly!");
        }

        try
        {
            var result = NativeInterop.MuseHubDownloader_deleteDownload(type, id);

            if (result != CoreResult.Ok)
            {
                return ValueResult.Failure(L.Localized("genericError"));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to delete download");
            return ValueResult.Failure(L.Localized("genericError"));
        }

        return ValueResult.Success();
    }

    /// <summary>
    /// Only a native Failure result is turned into the localized error; the call otherwise returns
    /// success.
    /// </summary>
    public ValueResult CheckForHubUpdate()
    {
        if (!_init)
        {
            return ValueResult.Failure("MuseHubDownloader has not been initialized correctly!");
        }

        if (NativeInterop.MuseHubDownloader_checkForHubUpdate() == CoreResult.Failure)
        {
            return ValueResult.Failure(L.Localized("genericError"));
        }

        return ValueResult.Success();
    }
}
