// Stand-in for the core downloader library, which cannot be had here: its native downloader API,
// now managed. The work is done by DownloadManager on worker threads.
using MuseHub.Core.CoreTypes;
using AnalyticsNative = MuseHub.Core.Analytics.Native;

namespace MuseHub.Core.Downloader;

public static unsafe class Native
{
    public delegate void MuseHubDownloader_update_proc(void* data, ItemType itemType, string id, string name, MuseVersion version, DownloadState state, float percent, float bytesPerSecond, float secondsLeft, int isHidden);

    public delegate void MuseHubDownloader_initial_state_proc(void* data, ItemType itemType, string id, string name, MuseVersion version, InitialState state, int isHidden);

    public delegate void MuseHubDownloader_check_for_hub_update_proc(void* data, MuseVersion version, CheckForHubUpdateState state);

    public delegate CoreResult MuseHubDownloader_update_hub_proc(void* data, MuseVersion version, string extractedPath);

    public delegate void MuseHubDownloader_error_proc(void* data, ItemType itemType, string id, string name, string msg);

    private static DownloadManager Manager => DownloadManager.Instance;

    /// <summary>
    /// Folder for the state file (installed and paused items) and downloaded program updates.
    /// </summary>
    public static CoreResult MuseHubDownloader_setInternalDataLocation(string path) => Manager.SetInternalDataLocation(path);

    /// <summary>
    /// Libraries go to &lt;path&gt;/Muse Sounds/&lt;localPath&gt;. No flags are defined; pass 0.
    /// </summary>
    public static SetFolderResult MuseHubDownloader_setInstrumentDownloadLocation(string path, int flags) => Manager.SetDownloadLocation(path);

    /// <summary>
    /// Stores the callbacks (a null one is skipped) and reports every remembered item through
    /// the initial-state callback. authHandle and the two reserved callback slots are not used
    /// (there is no sign-in session, and no caller fills those slots).
    /// </summary>
    public static void MuseHubDownloader_initialize(
        MuseVersion version,
        nint authHandle,
        MuseHubDownloader_initial_state_proc? initialStateProc,
        void* initialStateData,
        MuseHubDownloader_update_proc? updateProc,
        void* updateData,
        Delegate? reservedProc1,
        void* reservedData1,
        Delegate? reservedProc2,
        void* reservedData2,
        MuseHubDownloader_check_for_hub_update_proc? checkForHubUpdateProc,
        void* checkForHubUpdateData,
        MuseHubDownloader_update_hub_proc? updateHubProc,
        void* updateHubData,
        MuseHubDownloader_error_proc? errorProc,
        void* errorData,
        AnalyticsNative.MuseHubAnalytics_track_event_proc? trackEventProc)
        => Manager.Initialize(new Callbacks
        {
            AppVersion = version,
            InitialState = initialStateProc,
            InitialStateData = (nint)initialStateData,
            Update = updateProc,
            UpdateData = (nint)updateData,
            CheckForHubUpdate = checkForHubUpdateProc,
            CheckForHubUpdateData = (nint)checkForHubUpdateData,
            UpdateHub = updateHubProc,
            UpdateHubData = (nint)updateHubData,
            Error = errorProc,
            ErrorData = (nint)errorData,
            TrackEvent = trackEventProc
        });

    public static void MuseHubDownloader_finalize() => Manager.Shutdown();

    public static InstrumentLibrary MuseHubDownloader_createInstrumentLibrary() => new();

    /// <summary>
    /// Adds an instrument: its definition file and, unless samplesUrl is empty, its samples file.
    /// </summary>
    public static CoreResult MuseHubDownloader_addToInstrumentLibrary(InstrumentLibrary library, string definitionUrl, string definitionLocalPath, string definitionMd5, string samplesUrl, string samplesLocalPath, string samplesMd5)
    {
        if (string.IsNullOrWhiteSpace(definitionUrl) || string.IsNullOrWhiteSpace(definitionLocalPath)
            || (!string.IsNullOrEmpty(samplesUrl) && string.IsNullOrWhiteSpace(samplesLocalPath)))
        {
            return CoreResult.Failure;
        }

        library.Files.Add(new FileEntry { Url = definitionUrl, LocalPath = definitionLocalPath, Md5 = definitionMd5 ?? "" });
        if (!string.IsNullOrEmpty(samplesUrl))
        {
            library.Files.Add(new FileEntry { Url = samplesUrl, LocalPath = samplesLocalPath, Md5 = samplesMd5 ?? "" });
        }

        return CoreResult.Ok;
    }

    /// <summary>
    /// Starts downloading the library on a worker thread; progress and the outcome arrive through
    /// the callbacks. The flags argument is not used by this stand-in.
    /// </summary>
    public static CoreResult MuseHubDownloader_startDownloadInstrumentLibrary(BaseDownloadInfo info, InstrumentLibrary library, int flags)
        => Manager.Start(info, library);

    public static CoreResult MuseHubDownloader_pauseDownload(ItemType itemType, string id) => Manager.Pause(itemType, id);

    public static CoreResult MuseHubDownloader_resumeDownload(ItemType itemType, string id) => Manager.Resume(itemType, id);

    public static CoreResult MuseHubDownloader_deleteDownload(ItemType itemType, string id) => Manager.Delete(itemType, id);

    /// <summary>
    /// Asks the program-update feed on a worker thread; the answer arrives through the
    /// check-for-hub-update callback, and a downloaded package through the update-hub callback.
    /// </summary>
    public static CoreResult MuseHubDownloader_checkForHubUpdate() => Manager.CheckForHubUpdate();

    /// <summary>
    /// The v1 cache format is not known, so nothing is taken over; this only logs.
    /// </summary>
    public static CoreResult MuseHubDownloader_migrateFromV1(string path)
    {
        Logging.Log.Info($"[Downloader] v1 migration requested for '{path}': the v1 cache format is not known, nothing was taken over.");
        return CoreResult.Ok;
    }
}

/// <summary>
/// The callbacks given at initialize, with their data pointers.
/// </summary>
internal sealed class Callbacks
{
    public MuseVersion AppVersion { get; init; }
    public Native.MuseHubDownloader_initial_state_proc? InitialState { get; init; }
    public nint InitialStateData { get; init; }
    public Native.MuseHubDownloader_update_proc? Update { get; init; }
    public nint UpdateData { get; init; }
    public Native.MuseHubDownloader_check_for_hub_update_proc? CheckForHubUpdate { get; init; }
    public nint CheckForHubUpdateData { get; init; }
    public Native.MuseHubDownloader_update_hub_proc? UpdateHub { get; init; }
    public nint UpdateHubData { get; init; }
    public Native.MuseHubDownloader_error_proc? Error { get; init; }
    public nint ErrorData { get; init; }
    public AnalyticsNative.MuseHubAnalytics_track_event_proc? TrackEvent { get; init; }
}
