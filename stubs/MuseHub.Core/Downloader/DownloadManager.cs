// Stand-in for the core downloader library, which cannot be had here: the managed downloader
// behind Downloader.Native (HTTP downloads on worker threads, MD5 check, state file, program
// update feed).
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MuseHub.Core.Analytics;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Logging;
using AnalyticsNative = MuseHub.Core.Analytics.Native;

namespace MuseHub.Core.Downloader;

internal sealed class DownloadManager
{
    public static DownloadManager Instance { get; } = new();

    private const string StateFileName = "downloader-state.json";
    private const string LibraryFolderName = "Muse Sounds";
    private const string StagingFolderName = ".downloads";
    private const int MaxParallelDownloads = 2;
    private static readonly TimeSpan ProgressInterval = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(60);

    private static readonly HttpClient Http = new(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(30) })
    {
        Timeout = Timeout.InfiniteTimeSpan
    };

    private enum StopReason { None, Pause, Delete, Shutdown }

    private readonly Lock _gate = new();
    private readonly Lock _saveGate = new();
    private readonly Dictionary<(ItemType, string), ItemRecord> _items = [];
    private readonly Dictionary<(ItemType, string), Job> _jobs = [];
    private readonly SemaphoreSlim _slots = new(MaxParallelDownloads);
    private volatile Callbacks? _callbacks;
    private string? _dataFolder;
    private string? _downloadLocation;
    private int _hubCheckRunning;

    public CoreResult SetInternalDataLocation(string path)
    {
        try
        {
            Directory.CreateDirectory(path);
            lock (_gate)
            {
                _dataFolder = path;
            }
            Log.Info($"[Downloader] Internal data location: '{path}'.");
            return CoreResult.Ok;
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] Cannot use '{path}' for internal data: {ex.Message}");
            return CoreResult.Failure;
        }
    }

    public SetFolderResult SetDownloadLocation(string path)
    {
        var root = Path.Combine(path, LibraryFolderName);
        try
        {
            Directory.CreateDirectory(root);
            using (File.Create(Path.Combine(root, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
            {
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] '{root}' cannot be created or written: {ex.Message}");
            return SetFolderResult.FileIsReadOnly;
        }

        lock (_gate)
        {
            _downloadLocation = path;
        }
        Log.Info($"[Downloader] Libraries go to '{root}'.");
        return SetFolderResult.Ok;
    }

    public void Initialize(Callbacks callbacks)
    {
        List<ItemRecord> items;
        lock (_gate)
        {
            _callbacks = callbacks;
            if (_jobs.Count == 0)
            {
                _items.Clear();
                foreach (var item in LoadState())
                {
                    _items[(item.Type, item.Id)] = item;
                }
            }
            items = [.. _items.Values];
        }

        Log.Info($"[Downloader] Initialized for program version {callbacks.AppVersion}; {items.Count} remembered item(s).");
        foreach (var item in items)
        {
            var (state, version) = item.Pending is not null ? (InitialState.Paused, item.Pending.Version) : (InitialState.Installed, item.InstalledVersion);
            InvokeInitialState(callbacks, item, ParseVersion(version), state);
        }
    }

    public void Shutdown()
    {
        List<Job> jobs;
        lock (_gate)
        {
            _callbacks = null;
            jobs = [.. _jobs.Values];
            foreach (var job in jobs.Where(j => !j.Installing && j.Stop == StopReason.None))
            {
                job.Stop = StopReason.Shutdown;
            }
        }

        foreach (var job in jobs)
        {
            job.Cts.Cancel();
        }

        Task.WaitAll([.. jobs.Select(j => j.Task ?? Task.CompletedTask)], TimeSpan.FromSeconds(10));
        Save();
        Log.Info($"[Downloader] Finalized; {jobs.Count} running download(s) kept as paused.");
    }

    public CoreResult Start(BaseDownloadInfo info, InstrumentLibrary library)
    {
        if (_callbacks is null)
        {
            Log.Warn("[Downloader] Start refused: the downloader is not initialized.");
            return CoreResult.Failure;
        }

        string? location;
        lock (_gate)
        {
            location = _downloadLocation;
        }
        if (location is null || library.Files.Count == 0)
        {
            Log.Warn($"[Downloader] Start of {info.Id} refused: no download location set or no files given.");
            return CoreResult.Failure;
        }

        var root = Path.Combine(location, LibraryFolderName);
        var badPath = library.Files.FirstOrDefault(f => ResolveInside(root, f.LocalPath) is null);
        if (badPath is not null)
        {
            Log.Warn($"[Downloader] Start of {info.Id} refused: local path '{badPath.LocalPath}' is outside '{root}'.");
            return CoreResult.Failure;
        }

        var key = (ItemType.Library, info.Id);
        Job job;
        string? oldStaging;
        lock (_gate)
        {
            if (_jobs.ContainsKey(key))
            {
                Log.Warn($"[Downloader] {info.Id} is already being downloaded.");
                return CoreResult.Failure;
            }

            if (!_items.TryGetValue(key, out var item))
            {
                item = new ItemRecord { Type = ItemType.Library, Id = info.Id };
                _items[key] = item;
            }

            item.Name = info.Name;
            item.IsHidden = info.IsHidden;
            oldStaging = item.Pending?.StagingFolder;
            item.Pending = new PendingDownload
            {
                Version = info.Version.ToString(),
                InstallRoot = root,
                StagingFolder = Path.Combine(root, StagingFolderName, SafeFolderName(info.Id)),
                Files = [.. library.Files.Select(f => new FileEntry { Url = f.Url, LocalPath = f.LocalPath, Md5 = f.Md5 })]
            };
            job = new Job(item, item.Pending);
            _jobs[key] = job;
        }

        DeleteFolder(oldStaging);
        DeleteFolder(job.Pending.StagingFolder);
        Save();
        Log.Info($"[Downloader] Downloading {info.Name} ({info.Id}) {info.Version}: {job.Pending.Files.Count} file(s) into '{root}'.");
        Launch(job);
        return CoreResult.Ok;
    }

    public CoreResult Pause(ItemType type, string id)
    {
        Job? job;
        lock (_gate)
        {
            if (_callbacks is null || !_jobs.TryGetValue((type, id), out job) || job.Installing || job.Stop != StopReason.None)
            {
                Log.Warn($"[Downloader] Cannot pause {id}: it is not downloading.");
                return CoreResult.Failure;
            }
            job.Stop = StopReason.Pause;
        }

        job.Cts.Cancel();
        Log.Info($"[Downloader] Pausing {id}.");
        return CoreResult.Ok;
    }

    public CoreResult Resume(ItemType type, string id)
    {
        Job job;
        lock (_gate)
        {
            if (_callbacks is null || _jobs.ContainsKey((type, id)) || !_items.TryGetValue((type, id), out var item) || item.Pending is null)
            {
                Log.Warn($"[Downloader] Cannot resume {id}: it is not paused.");
                return CoreResult.Failure;
            }
            job = new Job(item, item.Pending);
            _jobs[(type, id)] = job;
        }

        Log.Info($"[Downloader] Resuming {id}.");
        Launch(job);
        return CoreResult.Ok;
    }

    public CoreResult Delete(ItemType type, string id)
    {
        Job? job;
        ItemRecord? item = null;
        lock (_gate)
        {
            if (_callbacks is null)
            {
                return CoreResult.Failure;
            }
            if (_jobs.TryGetValue((type, id), out job))
            {
                if (job.Installing)
                {
                    Log.Warn($"[Downloader] Cannot delete {id} while it is being installed.");
                    return CoreResult.Failure;
                }
                job.Stop = StopReason.Delete;
            }
            else if (!_items.Remove((type, id), out item))
            {
                Log.Warn($"[Downloader] Cannot delete {id}: it is not known.");
                return CoreResult.Failure;
            }
        }

        if (job is not null)
        {
            job.Cts.Cancel();
            Log.Info($"[Downloader] Stopping and deleting {id}.");
            return CoreResult.Ok;
        }

        RemoveFiles(item!, []);
        Save();
        Log.Info($"[Downloader] Deleted {item!.Name} ({id}).");
        ReportState(item, DownloadState.None, null, 0);
        return CoreResult.Ok;
    }

    public CoreResult CheckForHubUpdate()
    {
        var callbacks = _callbacks;
        if (callbacks is null)
        {
            return CoreResult.Failure;
        }
        if (Interlocked.Exchange(ref _hubCheckRunning, 1) == 1)
        {
            Log.Info("[Downloader] A program update check is already running.");
            return CoreResult.Ok;
        }

        _ = Task.Run(async () =>
        {
            (MuseVersion Version, CheckForHubUpdateState State)? answer;
            try
            {
                answer = await CheckForHubUpdateAsync(callbacks);
            }
            finally
            {
                Volatile.Write(ref _hubCheckRunning, 0);
            }
            if (answer is { } final)
            {
                InvokeCheckForHubUpdate(callbacks, final.Version, final.State);
            }
        });
        return CoreResult.Ok;
    }

    private void Launch(Job job)
    {
        job.Measure();
        ReportState(job.Item, DownloadState.WaitingForDownload, job.Pending.Version, job.Fraction);
        job.Task = Task.Run(() => RunAsync(job));
    }

    private async Task RunAsync(Job job)
    {
        var token = job.Cts.Token;
        var holdsSlot = false;
        try
        {
            await _slots.WaitAsync(token);
            holdsSlot = true;
            Directory.CreateDirectory(job.Pending.StagingFolder);
            if (await ProbeSizesAsync(job, token))
            {
                Save();
            }
            job.Measure();
            ReportProgress(job, force: true);

            for (var i = 0; i < job.Pending.Files.Count; i++)
            {
                await DownloadFileAsync(job, i, token);
            }
            ReportProgress(job, force: true);

            lock (_gate)
            {
                if (job.Stop != StopReason.None)
                {
                    throw new OperationCanceledException(token);
                }
                job.Installing = true;
            }
            _slots.Release();
            holdsSlot = false;

            ReportState(job.Item, DownloadState.Installing, job.Pending.Version, 1);
            await InstallAsync(job);
        }
        catch (Exception) when (StopOf(job) != StopReason.None)
        {
            OnStopped(job);
        }
        catch (Exception ex)
        {
            OnFailed(job, ex);
        }
        finally
        {
            if (holdsSlot)
            {
                _slots.Release();
            }
        }
    }

    /// <summary>
    /// Learns the size of every file whose size is not known yet (HEAD, else the headers of a GET).
    /// </summary>
    private static async Task<bool> ProbeSizesAsync(Job job, CancellationToken token)
    {
        var changed = false;
        foreach (var file in job.Pending.Files.Where(f => f.Size < 0))
        {
            try
            {
                using var head = new HttpRequestMessage(HttpMethod.Head, file.Url);
                using var headResponse = await Http.SendAsync(head, HttpCompletionOption.ResponseHeadersRead, token);
                var length = headResponse.IsSuccessStatusCode ? headResponse.Content.Headers.ContentLength : null;
                if (length is null)
                {
                    using var getResponse = await Http.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, token);
                    length = getResponse.IsSuccessStatusCode ? getResponse.Content.Headers.ContentLength : null;
                }
                if (length is long size)
                {
                    file.Size = size;
                    changed = true;
                }
            }
            catch (HttpRequestException)
            {
                // The download itself reports the failure.
            }
        }
        return changed;
    }

    /// <summary>
    /// Downloads one file into its part file, continuing a partial one with a Range request.
    /// </summary>
    private async Task DownloadFileAsync(Job job, int index, CancellationToken token)
    {
        var file = job.Pending.Files[index];
        var part = PartPath(job.Pending, index);
        job.CurrentFile = file.LocalPath;

        long have = File.Exists(part) ? new FileInfo(part).Length : 0;
        if (file.Size >= 0 && have == file.Size)
        {
            return;
        }
        if (file.Size >= 0 && have > file.Size)
        {
            have = 0;
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, file.Url);
        if (have > 0)
        {
            request.Headers.Range = new RangeHeaderValue(have, null);
        }

        using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        if (have > 0 && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && file.Size < 0)
        {
            // Nothing left to send: the part already holds the whole file (the MD5 check confirms it).
            file.Size = have;
            job.Measure();
            return;
        }
        response.EnsureSuccessStatusCode();

        var append = have > 0 && response.StatusCode == HttpStatusCode.PartialContent;
        if (!append)
        {
            have = 0;
        }
        if (response.Content.Headers.ContentLength is long length)
        {
            file.Size = have + length;
        }

        await using var output = new FileStream(part, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, useAsync: true);
        await using var body = await response.Content.ReadAsStreamAsync(token);
        job.Measure();

        var buffer = new byte[1 << 16];
        using var idle = CancellationTokenSource.CreateLinkedTokenSource(token);
        while (true)
        {
            idle.CancelAfter(IdleTimeout);
            int read;
            try
            {
                read = await body.ReadAsync(buffer, idle.Token);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                throw new TimeoutException($"The server stopped sending '{file.LocalPath}'.");
            }
            if (read == 0)
            {
                break;
            }

            // Bytes read are always written, so a part file never ends in the middle of a write.
            await output.WriteAsync(buffer.AsMemory(0, read), CancellationToken.None);
            job.Done += read;
            ReportProgress(job, force: false);
        }

        if (file.Size >= 0 && output.Length != file.Size)
        {
            throw new IOException($"The connection closed before '{file.LocalPath}' was complete ({output.Length} of {file.Size} bytes).");
        }
        file.Size = output.Length;
    }

    /// <summary>
    /// Checks every part file's MD5, moves the files into place and records the library as installed.
    /// </summary>
    private async Task InstallAsync(Job job)
    {
        var pending = job.Pending;
        var item = job.Item;
        for (var i = 0; i < pending.Files.Count; i++)
        {
            var file = pending.Files[i];
            var expected = file.Md5.Trim();
            if (expected.Length == 0)
            {
                Log.Warn($"[Downloader] No checksum given for '{file.LocalPath}'; it is not verified.");
                continue;
            }

            string actual;
            await using (var stream = File.OpenRead(PartPath(pending, i)))
            {
                actual = Convert.ToHexStringLower(await MD5.HashDataAsync(stream));
            }
            if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
            {
                throw new InstallException($"The downloaded file '{file.LocalPath}' is damaged: its MD5 checksum is {actual}, expected {expected.ToLowerInvariant()}.");
            }
        }

        for (var i = 0; i < pending.Files.Count; i++)
        {
            var target = ResolveInside(pending.InstallRoot, pending.Files[i].LocalPath)!;
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Move(PartPath(pending, i), target, overwrite: true);
            job.Moved.Add(target);
        }

        var obsolete = item.InstalledFiles.Except(job.Moved, StringComparer.Ordinal).ToList();
        lock (_gate)
        {
            item.InstalledVersion = pending.Version;
            item.InstalledFiles = [.. job.Moved.Distinct()];
            item.Pending = null;
            RemoveJob(job);
        }

        DeleteFiles(obsolete);
        DeleteFolder(pending.StagingFolder);
        PruneEmptyFolders(Path.Combine(pending.InstallRoot, StagingFolderName));
        Save();
        Log.Info($"[Downloader] Installed {item.Name} ({item.Id}) {pending.Version}.");
        ReportState(item, DownloadState.Installed, pending.Version, 1);
        Track(item, "PRODUCT_INSTALL_SUCCESS", pending.Version, null);
    }

    private void OnStopped(Job job)
    {
        var item = job.Item;
        var stop = StopOf(job);
        lock (_gate)
        {
            RemoveJob(job);
            if (stop == StopReason.Delete)
            {
                _items.Remove(job.Key);
            }
        }

        switch (stop)
        {
            case StopReason.Pause:
                Save();
                Log.Info($"[Downloader] Paused {item.Name} ({item.Id}) at {job.Fraction:P0}.");
                ReportState(item, DownloadState.Paused, job.Pending.Version, job.Fraction);
                break;
            case StopReason.Delete:
                RemoveFiles(item, job.Moved);
                Save();
                Log.Info($"[Downloader] Stopped and deleted {item.Name} ({item.Id}).");
                ReportState(item, DownloadState.None, null, 0);
                break;
        }
    }

    /// <summary>
    /// Removes what was written. A failed update whose new files were not yet moved keeps the
    /// installed version; anything else ends not installed.
    /// </summary>
    private void OnFailed(Job job, Exception ex)
    {
        var item = job.Item;
        var message = ex switch
        {
            InstallException => ex.Message,
            HttpRequestException { StatusCode: { } code } => $"Downloading '{job.CurrentFile}' failed: the server answered {(int)code} ({code}).",
            HttpRequestException => $"Downloading '{job.CurrentFile}' failed: {ex.Message}",
            TimeoutException or IOException or UnauthorizedAccessException => $"Installing failed: {ex.Message}",
            _ => $"Installing failed: {ex.GetType().Name}: {ex.Message}"
        };

        bool keepInstalled;
        lock (_gate)
        {
            RemoveJob(job);
            keepInstalled = item.InstalledVersion is not null && job.Moved.Count == 0;
            if (keepInstalled)
            {
                item.Pending = null;
            }
            else
            {
                _items.Remove(job.Key);
            }
        }

        if (keepInstalled)
        {
            DeleteFolder(job.Pending.StagingFolder);
            PruneEmptyFolders(Path.Combine(job.Pending.InstallRoot, StagingFolderName));
        }
        else
        {
            RemoveFiles(item, job.Moved);
        }
        Save();
        Log.Warn($"[Downloader] {item.Name} ({item.Id}) {job.Pending.Version} failed: {message}");
        if (keepInstalled)
        {
            ReportState(item, DownloadState.Installed, item.InstalledVersion, 1);
        }
        else
        {
            ReportState(item, DownloadState.None, null, 0);
        }
        InvokeError(_callbacks, item, message);
        Track(item, "PRODUCT_INSTALL_FAILURE", job.Pending.Version, message);
    }

    /// <summary>
    /// Runs one check. A found update is downloaded, reported and handed to the update-hub
    /// callback here (answer null); otherwise the answer is reported by the caller once the
    /// check is over.
    /// </summary>
    private async Task<(MuseVersion, CheckForHubUpdateState)?> CheckForHubUpdateAsync(Callbacks callbacks)
    {
        var apiUrl = Environment.GetEnvironmentVariable("COSMOS_API_URL");
        if (string.IsNullOrWhiteSpace(apiUrl) || !Uri.TryCreate(apiUrl, UriKind.Absolute, out var apiUri))
        {
            Log.Info("[Downloader] No program update feed is configured (COSMOS_API_URL is not set); no update.");
            return (default, CheckForHubUpdateState.NoUpdate);
        }

        var feed = new Uri(apiUri.GetLeftPart(UriPartial.Authority) + "/hub-update/latest");
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(30));
            using var response = await Http.GetAsync(feed, timeout.Token);
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                Log.Info($"[Downloader] {feed} offers no program update.");
                return (default, CheckForHubUpdateState.NoUpdate);
            }
            response.EnsureSuccessStatusCode();

            var info = await response.Content.ReadFromJsonAsync(StateJsonContext.Default.HubUpdateInfo, timeout.Token);
            if (!MuseVersion.TryParse(info?.Version, out var version) || string.IsNullOrWhiteSpace(info?.Url))
            {
                throw new InvalidDataException("the feed answered without a valid version and url");
            }
            if (version <= callbacks.AppVersion)
            {
                Log.Info($"[Downloader] Program {callbacks.AppVersion} is up to date (the feed offers {version}).");
                return (version, CheckForHubUpdateState.NoUpdate);
            }

            var packageUri = new Uri(feed, info.Url);
            var fileName = Path.GetFileName(packageUri.LocalPath);
            if (string.IsNullOrEmpty(fileName) || fileName is "." or "..")
            {
                fileName = "package";
            }

            string dataFolder;
            lock (_gate)
            {
                dataFolder = _dataFolder ?? Path.GetTempPath();
            }
            var folder = Path.Combine(dataFolder, "hub-update", version.ToString());
            DeleteFolder(folder);
            Directory.CreateDirectory(folder);

            Log.Info($"[Downloader] Downloading program {version} from {packageUri} into '{folder}'.");
            using (var package = await Http.GetAsync(packageUri, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
            {
                package.EnsureSuccessStatusCode();
                await using var output = File.Create(Path.Combine(folder, fileName));
                await package.Content.CopyToAsync(output, timeout.Token);
            }

            InvokeCheckForHubUpdate(callbacks, version, CheckForHubUpdateState.UpdateAvailable);
            var result = InvokeUpdateHub(callbacks, version, folder);
            Log.Info($"[Downloader] The program update handler answered {result} for {version}.");
            return null;
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] Program update check at {feed} failed: {ex.Message}");
            return (default, CheckForHubUpdateState.Failed);
        }
    }

    private StopReason StopOf(Job job)
    {
        lock (_gate)
        {
            return job.Stop;
        }
    }

    /// <summary>Call with the lock held.</summary>
    private void RemoveJob(Job job)
    {
        if (_jobs.TryGetValue(job.Key, out var current) && current == job)
        {
            _jobs.Remove(job.Key);
        }
    }

    private void RemoveFiles(ItemRecord item, IEnumerable<string> extraFiles)
    {
        if (item.Pending is { } pending)
        {
            DeleteFolder(pending.StagingFolder);
            PruneEmptyFolders(Path.Combine(pending.InstallRoot, StagingFolderName));
        }
        DeleteFiles(item.InstalledFiles.Concat(extraFiles).Distinct());
    }

    private List<ItemRecord> LoadState()
    {
        if (_dataFolder is null)
        {
            return [];
        }

        var path = Path.Combine(_dataFolder, StateFileName);
        try
        {
            if (!File.Exists(path))
            {
                return [];
            }
            var state = JsonSerializer.Deserialize(File.ReadAllText(path), StateJsonContext.Default.StateFile);
            return [.. (state?.Items ?? []).Where(i => i.Id.Length > 0 && (i.InstalledVersion is not null || i.Pending is not null))];
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The state file '{path}' cannot be read, starting empty: {ex.Message}");
            return [];
        }
    }

    private void Save()
    {
        lock (_saveGate)
        {
            string? folder;
            string json;
            lock (_gate)
            {
                folder = _dataFolder;
                if (folder is null)
                {
                    return;
                }
                json = JsonSerializer.Serialize(new StateFile { Items = [.. _items.Values] }, StateJsonContext.Default.StateFile);
            }

            try
            {
                var path = Path.Combine(folder, StateFileName);
                File.WriteAllText(path + ".tmp", json);
                File.Move(path + ".tmp", path, overwrite: true);
            }
            catch (Exception ex)
            {
                Log.Warn($"[Downloader] The state file cannot be written: {ex.Message}");
            }
        }
    }

    private void ReportProgress(Job job, bool force)
    {
        var now = job.Clock.Elapsed;
        var elapsed = now - job.LastReportAt;
        if (!force && elapsed < ProgressInterval)
        {
            return;
        }

        if (job.HasReported && elapsed > TimeSpan.Zero)
        {
            var rate = (job.Done - job.LastReportDone) / elapsed.TotalSeconds;
            job.Speed = job.Speed <= 0 ? rate : job.Speed * 0.7 + rate * 0.3;
        }
        job.HasReported = true;
        job.LastReportAt = now;
        job.LastReportDone = job.Done;

        var secondsLeft = job.Speed > 0 && job.Total > 0 ? Math.Max(0, job.Total - job.Done) / job.Speed : 0;
        ReportState(job.Item, DownloadState.Downloading, job.Pending.Version, job.Fraction, (float)job.Speed, (float)secondsLeft);
    }

    private void ReportState(ItemRecord item, DownloadState state, string? version, double percent, float bytesPerSecond = 0, float secondsLeft = 0)
        => InvokeUpdate(_callbacks, item, ParseVersion(version), state, (float)percent, bytesPerSecond, secondsLeft);

    private void Track(ItemRecord item, string eventName, string version, string? value)
    {
        var callbacks = _callbacks;
        try
        {
            callbacks?.TrackEvent?.Invoke(new AnalyticsNative.EventData
            {
                EventName = eventName,
                Value = value,
                Params = [new EventParam("product_version", version)],
                ProductType = item.Type,
                ProductId = item.Id,
                ProductName = item.Name
            });
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The track-event callback failed: {ex.Message}");
        }
    }

    private static unsafe void InvokeUpdate(Callbacks? callbacks, ItemRecord item, MuseVersion version, DownloadState state, float percent, float bytesPerSecond, float secondsLeft)
    {
        try
        {
            callbacks?.Update?.Invoke((void*)callbacks.UpdateData, item.Type, item.Id, item.Name, version, state, percent, bytesPerSecond, secondsLeft, item.IsHidden ? 1 : 0);
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The update callback failed: {ex.Message}");
        }
    }

    private static unsafe void InvokeInitialState(Callbacks callbacks, ItemRecord item, MuseVersion version, InitialState state)
    {
        try
        {
            callbacks.InitialState?.Invoke((void*)callbacks.InitialStateData, item.Type, item.Id, item.Name, version, state, item.IsHidden ? 1 : 0);
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The initial-state callback failed: {ex.Message}");
        }
    }

    private static unsafe void InvokeError(Callbacks? callbacks, ItemRecord item, string message)
    {
        try
        {
            callbacks?.Error?.Invoke((void*)callbacks.ErrorData, item.Type, item.Id, item.Name, message);
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The error callback failed: {ex.Message}");
        }
    }

    private static unsafe void InvokeCheckForHubUpdate(Callbacks callbacks, MuseVersion version, CheckForHubUpdateState state)
    {
        try
        {
            callbacks.CheckForHubUpdate?.Invoke((void*)callbacks.CheckForHubUpdateData, version, state);
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The check-for-hub-update callback failed: {ex.Message}");
        }
    }

    private static unsafe CoreResult InvokeUpdateHub(Callbacks callbacks, MuseVersion version, string folder)
    {
        try
        {
            return callbacks.UpdateHub?.Invoke((void*)callbacks.UpdateHubData, version, folder) ?? CoreResult.Failure;
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] The update-hub callback failed: {ex.Message}");
            return CoreResult.Failure;
        }
    }

    private static MuseVersion ParseVersion(string? text) => MuseVersion.TryParse(text, out var version) ? version : default;

    private static string PartPath(PendingDownload pending, int index) => Path.Combine(pending.StagingFolder, $"{index}.part");

    private static string SafeFolderName(string id)
    {
        var name = new string([.. id.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' ? c : '_')]);
        return name + "-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(id)))[..8];
    }

    /// <summary>
    /// The absolute path for a library-relative path, or null when it would leave the root (or
    /// land in the staging folder).
    /// </summary>
    private static string? ResolveInside(string root, string localPath)
    {
        if (string.IsNullOrWhiteSpace(localPath))
        {
            return null;
        }

        var relative = localPath.Replace('\\', '/');
        if (Path.IsPathRooted(relative))
        {
            return null;
        }

        var rootFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root)) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(Path.Combine(rootFull, relative));
        return full.StartsWith(rootFull, StringComparison.Ordinal)
               && !full.StartsWith(rootFull + StagingFolderName + Path.DirectorySeparatorChar, StringComparison.Ordinal)
               && full.Length > rootFull.Length
            ? full
            : null;
    }

    private static void DeleteFolder(string? path)
    {
        try
        {
            if (path is not null && Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"[Downloader] Cannot remove '{path}': {ex.Message}");
        }
    }

    private static void DeleteFiles(IEnumerable<string> files)
    {
        foreach (var file in files)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                Log.Warn($"[Downloader] Cannot remove '{file}': {ex.Message}");
            }
            PruneEmptyFolders(Path.GetDirectoryName(file));
        }
    }

    /// <summary>
    /// Removes empty folders upwards, stopping at the library root folder.
    /// </summary>
    private static void PruneEmptyFolders(string? folder)
    {
        try
        {
            while (folder is not null && Path.GetFileName(folder) != LibraryFolderName
                   && Directory.Exists(folder) && !Directory.EnumerateFileSystemEntries(folder).Any())
            {
                Directory.Delete(folder);
                folder = Path.GetDirectoryName(folder);
            }
        }
        catch (Exception)
        {
            // Leaving an empty folder behind is harmless.
        }
    }

    private sealed class InstallException(string message) : Exception(message);

    private sealed class Job(ItemRecord item, PendingDownload pending)
    {
        public ItemRecord Item { get; } = item;
        public PendingDownload Pending { get; } = pending;
        public (ItemType, string) Key => (Item.Type, Item.Id);
        public CancellationTokenSource Cts { get; } = new();
        public Task? Task { get; set; }

        // Guarded by the manager's lock.
        public StopReason Stop { get; set; }
        public bool Installing { get; set; }

        // Used by the job's worker only.
        public List<string> Moved { get; } = [];
        public string CurrentFile { get; set; } = "";
        public long Done { get; set; }
        public long Total { get; set; }
        public Stopwatch Clock { get; } = Stopwatch.StartNew();
        public bool HasReported { get; set; }
        public TimeSpan LastReportAt { get; set; }
        public long LastReportDone { get; set; }
        public double Speed { get; set; }

        public double Fraction => Total > 0 ? Math.Clamp((double)Done / Total, 0, 1) : 0;

        /// <summary>
        /// Recounts the bytes on disk against the known file sizes.
        /// </summary>
        public void Measure()
        {
            long done = 0, total = 0;
            for (var i = 0; i < Pending.Files.Count; i++)
            {
                var size = Pending.Files[i].Size;
                if (size < 0)
                {
                    continue;
                }
                var part = PartPath(Pending, i);
                var length = File.Exists(part) ? new FileInfo(part).Length : 0;
                total += size;
                done += length <= size ? length : 0;
            }
            Done = done;
            Total = total;
            LastReportDone = done;
        }
    }
}
