// Jobs reached from the window (J1-J5, J7-J9, J12, J13): the program's MainWindow under Avalonia.Headless.
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Dorbeza.Client.Linux;
using Dorbeza.Client.Linux.Controls;
using Dorbeza.Client.Linux.Controls.Library;
using Dorbeza.Client.Linux.Interop;
using Dorbeza.Client.Linux.Modals;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Client.Linux.ViewModels.Modals;
using Dorbeza.Client.Linux.Views;
using Microsoft.Extensions.DependencyInjection;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;
using static MuseSoundsManager.Tests.Ui;

namespace MuseSoundsManager.Tests;

[Collection("app")]
public class WindowTests
{
    static T Get<T>() where T : notnull => Core.Services.GetRequiredService<T>();
    /// <summary>
    /// Single fails if the id is missing from the window's tiles or appears more than once.
    /// </summary>
    static LibraryControl Tile(MainWindow w, string id) => All<LibraryControl>(w).Single(t => t.Library.Id == id);
    /// <summary>
    /// Exactly one of a tile's Get, PauseResume and Uninstall buttons must be effectively visible,
    /// else Single fails; the tests click whichever one it is, so one call acts as Download, Stop,
    /// Resume or Uninstall depending on the state.
    /// </summary>
    static Button Visible(Visual root) => All<Button>(root).Single(b => b.IsEffectivelyVisible && b.Name is "GetButton" or "PauseResumeButton" or "UninstallButton");
    static Button ByCommand(Visual root, object command) => All<Button>(root).First(b => b.Command == command);
    /// <summary>
    /// A library with no recorded state counts as None.
    /// </summary>
    static DownloadState State(string id) => Get<MuseHubStateManager>().GetItemState(ItemType.Library, id)?.State ?? DownloadState.None;
    /// <summary>
    /// Paths follow the current download location, so they must be taken while the intended
    /// location is set.
    /// </summary>
    static List<string> InstalledFiles(string id) => Api.Main.Files(id).Select(f => Path.Combine(Get<SettingsService>().MuseDownloadLocation, "Muse Sounds", f)).ToList();

    static Popup PopupHost(MainWindow w) => w.FindControl<Popup>("PopupHost")!;

    /// <summary>
    /// Waits up to 10 s for the popup host to hold a T, naming T in the timeout message.
    /// </summary>
    static async Task<T> Modal<T>(MainWindow w) where T : Control
    {
        await Env.Until(() => PopupHost(w).Child is T, 10, typeof(T).Name);
        return (T)PopupHost(w).Child!;
    }

    static async Task<SettingsModal> OpenSettings(MainWindow w)
    {
        Click(ByCommand(w, w.ViewModel.SettingsClickedCommand));
        return await Modal<SettingsModal>(w);
    }

    static SettingsModalViewModel Vm(SettingsModal modal) => (SettingsModalViewModel)modal.DataContext!;

    /// <summary>
    /// Waits until the host is empty, so the next Modal call cannot pick up this modal.
    /// </summary>
    static async Task CloseModal(MainWindow w, Control modal)
    {
        Click(modal.FindControl<Button>("CloseButton")!);
        await Env.Until(() => PopupHost(w).Child == null, 10, "the modal to close");
    }

    /// <summary>
    /// Releasing F5 starts a refresh; the wait ends when RefreshCommand stops running, up to 60 s.
    /// </summary>
    static async Task Refresh(MainWindow w)
    {
        w.KeyRelease(Key.F5, RawInputModifiers.None, PhysicalKey.F5, null);
        await Env.Until(() => !w.ViewModel.RefreshCommand.IsRunning, 60, "refresh");
    }

    [AvaloniaFact(Timeout = 180000)]
    public async Task J1_Browse_TilesThenCacheWhenOfflineThenError()
    {
        var w = await Window();
        // An image set twice, the first load answered last and with no image: the second image stays.
        var slow = new TcpListener(IPAddress.Loopback, 0);
        slow.Start();
        // The listener accepts the first image request but sends no reply, so that load stays
        // pending.
        var image = new MuseImage { ImageSet = new(new Uri($"http://127.0.0.1:{((IPEndPoint)slow.LocalEndpoint).Port}/late.png")) };
        using (var first = await slow.AcceptTcpClientAsync())
        {
            // While the first request hangs, the image set is switched to a tile's icon, which
            // must load.
            image.ImageSet = w.ViewModel.Items[0].IconImage;
            await Env.Until(() => image.Source != null, 10, "the second image");
            // Only then is the first request answered, with an empty 404; the 1 s wait shows that
            // this late failure does not clear the second image.
            await first.GetStream().WriteAsync("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
            await Task.Delay(1000);
            Assert.NotNull(image.Source);
        }
        slow.Stop();

        await Refresh(w); // a success writes the cache
        var titles = Api.Main.Libraries().Select(l => (string)l["title"]!).ToList();
        Assert.Equal(titles, All<LibraryControl>(w).Select(t => t.Library.Title));
        Assert.All(titles, t => Assert.Contains(t, Texts(w)));
        // Nothing is installed here, so every tile shows its Get button.
        Assert.Equal(titles.Count, All<Button>(w).Count(b => b.Name == "GetButton" && b.IsEffectivelyVisible));

        // The API URL points at a port with no server, so each request fails.
        Environment.SetEnvironmentVariable("COSMOS_API_URL", $"http://127.0.0.1:{Env.FreePort()}/graphql");
        try
        {
            await Refresh(w); // API down after a success: the cached list
            Assert.False(w.ViewModel.IsError);
            Assert.Equal(titles, All<LibraryControl>(w).Select(t => t.Library.Title));

            // Deleting the cached home page leaves no fallback, so the error view must show.
            File.Delete(Path.Combine(Constants.RequestsCachePath, "home_page_mhg.json"));
            await Refresh(w); // API down, no cache: the error text with its retry
            Assert.True(w.ViewModel.IsError);
            Assert.Contains(w.ViewModel.ErrorMessage, Texts(w));
        }
        finally { Environment.SetEnvironmentVariable("COSMOS_API_URL", Env.ApiUrl + "/graphql"); }
        // The client's circuit breaker stays open for 30 s after the failures: retry until the list is back.
        var end = DateTime.UtcNow.AddSeconds(60);
        do { await Task.Delay(1000); await Refresh(w); } while (w.ViewModel.IsError && DateTime.UtcNow < end);
        Assert.Equal(titles, All<LibraryControl>(w).Select(t => t.Library.Title));
    }

    [AvaloniaFact(Timeout = 60000)]
    public async Task J2_LibraryDetails_ShowsCatalogEntryAndCloses()
    {
        var w = await Window();
        // Uses the first library that has previews, so the demo controls in the modal can be
        // counted against the catalog.
        var lib = Api.Main.Libraries().First(l => l["previews"]?.AsArray().Count > 0);
        Click(All<Button>(Tile(w, (string)lib["id"]!)).First(b => b.Command == w.ViewModel.LibraryClickedCommand));
        var modal = await Modal<LibraryDetailModal>(w);
        await Env.Until(() => All<LibraryDemoControl>(modal).Count() == lib["previews"]!.AsArray().Count, 10, "previews");
        var texts = Texts(modal).ToList();
        foreach (var key in new[] { "title", "description", "latestVersion" }) Assert.Contains((string)lib[key]!, texts);
        Assert.Contains((string)lib["partner"]!["name"]!, texts);
        Assert.All(lib["features"]!.AsArray(), f => Assert.Contains((string)f!, texts));
        // The modal's progress button must show the same state that the state manager holds for
        // the library.
        Assert.Equal(State((string)lib["id"]!), All<RoundedProgressButton>(modal).Single().DownloadState);

        await CloseModal(w, modal);
    }

    [AvaloniaFact(Timeout = 120000)]
    public async Task J3_InstallStopPauseResumeUninstall()
    {
        var w = await Window();
        await Init("--show-hidden-statuses"); // library downloads are hidden otherwise
        try
        {
            const string id = "harbor-brass";
            var tile = Tile(w, id);
            Click(Visible(tile)); // Download
            await Env.Until(() => State(id) == DownloadState.Downloading, 30, "downloading");
            Click(Visible(tile)); // Stop
            // Stopping must clear both the manager's state and the tile's own progress state.
            await Env.Until(() => State(id) == DownloadState.None && tile.Library.Progress.State == DownloadState.None, 30, "stopped");

            // A second click starts the download again, this time left running so the status pane
            // can offer pausing.
            Click(Visible(tile));
            await Env.Until(() => w.ViewModel.ShowStatusPane && w.ViewModel.StatusPaneCanPauseDownloads, 30, "the status pane");
            Assert.Contains(tile.Library.Title, w.ViewModel.StatusPaneDescription);
            // Pause-all in the status pane pauses this download; the tile's button then resumes
            // it.
            Click(ByCommand(w, w.ViewModel.TryPauseAllDownloadsClickedCommand));
            await Env.Until(() => tile.Library.Progress.State == DownloadState.Paused, 30, "paused");
            Click(Visible(tile)); // Resume
            await Env.Until(() => tile.Library.Progress.State == DownloadState.Installed, 60, "installed");
            Assert.Equal("UninstallButton", Visible(tile).Name);
            var files = InstalledFiles(id);
            Assert.All(files, f => Assert.True(File.Exists(f), f));
            // With nothing left downloading, the status pane hides.
            Assert.False(w.ViewModel.ShowStatusPane);

            Click(Visible(tile)); // Uninstall
            await Env.Until(() => tile.Library.Progress.State == DownloadState.None, 30, "uninstalled");
            Assert.All(files, f => Assert.False(File.Exists(f), f));
        }
        finally { await Init(); }
    }

    [AvaloniaFact(Timeout = 60000)]
    public async Task J4_Settings_AutoUpdateLocationClearCacheSaved()
    {
        var w = await Window();
        var settings = Get<SettingsService>();
        var modal = await OpenSettings(w);
        var vm = Vm(modal);
        // Reads the value from the settings file on disk, so each check shows that the change was
        // written, not only held in memory.
        string Saved(string key) => System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Constants.SettingLocation))![key]!.ToString();

        var toggle = All<ToggleSwitch>(modal).Single();
        var auto = settings.AutomaticallyKeepSoundsUpToDate;
        // Flipping the toggle must save at once; the old value is put back afterwards.
        toggle.IsChecked = !auto;
        Assert.Equal((!auto).ToString(), Saved(nameof(settings.AutomaticallyKeepSoundsUpToDate)), ignoreCase: true);
        toggle.IsChecked = auto;

        // The chosen folder lies under a regular file and cannot be created, so an alert must
        // appear and the saved location must stay the default.
        var blocker = Path.Combine(Env.NewDir("file"), "file");
        File.WriteAllText(blocker, "");
        // Dialogs is cleared under its lock first, so only dialogs raised by this step count.
        lock (TestAppBuilder.Dialogs) TestAppBuilder.Dialogs.Clear();
        vm.MuseDownloadLocation = Path.Combine(blocker, "sounds"); // as the folder picker hands it over
        await Env.Until(() => TestAppBuilder.Dialogs.Any(d => d.StartsWith(L.Localize("Unable to set download location"))), 10, "the alert");
        Assert.Equal(Constants.DefaultMuseSoundsDownloadLocation, Saved(nameof(settings.MuseDownloadLocation)));
        var custom = Env.NewDir("custom");
        vm.MuseDownloadLocation = custom;
        Assert.Equal(custom, Saved(nameof(settings.MuseDownloadLocation)));
        // A custom folder selects index 1, and setting index 0 brings the default back.
        Assert.Equal(1, vm.MuseDownloadLocationIndex);
        vm.MuseDownloadLocationIndex = 0; // Default
        Assert.Equal(Constants.DefaultMuseSoundsDownloadLocation, Saved(nameof(settings.MuseDownloadLocation)));

        // A dummy entry in the requests cache; clearing the cache must delete it.
        var cached = Path.Combine(Constants.RequestsCachePath, "test-entry.json");
        Directory.CreateDirectory(Constants.RequestsCachePath);
        File.WriteAllText(cached, "{}");
        Click(ByCommand(modal, vm.ClearApplicationCache));
        await Env.Until(() => !File.Exists(cached), 10, "the cache to clear");

        // Links go to the desktop's URL opener, xdg-open (here a script that writes down its argument).
        var bin = Env.NewDir("bin");
        var opened = Path.Combine(bin, "opened");
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // The script's folder goes first on PATH so it is found before any real xdg-open, and PATH
        // is restored in finally.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            Click(ByCommand(modal, vm.OpenPrivacyPolicyCommand));
            // The check only needs the argument to contain /privacy.
            await Env.Until(() => File.Exists(opened) && File.ReadAllText(opened).Contains("/privacy"), 10, "the link to open");
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        await CloseModal(w, modal);
    }

    [AvaloniaFact(Timeout = 120000)]
    public async Task J5_Updates_NewerCatalogVersionListedAndUpdated()
    {
        var w = await Window();
        var settings = Get<SettingsService>();
        var updates = w.ViewModel.UpdateManager;
        const string id = "quiet-keys";
        var version = Api.Main.Libraries().Single(l => (string)l["id"]! == id)["latestVersion"]!.ToString();
        // Automatic updating stays off until finally, so the newer version is listed instead of
        // being installed straight away.
        settings.AutomaticallyKeepSoundsUpToDate = false;
        // A check whose wait is cancelled frees no slot it never took.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => updates.CheckForUpdatesAsync(true, new CancellationToken(true)));
        try
        {
            Click(Visible(Tile(w, id)));
            await Env.Until(() => State(id) == DownloadState.Installed, 60, "installed");
            var installed = Get<MuseHubStateManager>().GetItemState(ItemType.Library, id)!.Version;
            // The new version is the installed one with rev raised by one, e.g. an installed 1.2.3
            // gives 1.2.4, and the catalog's latestVersion is edited to it.
            var newer = new MuseHub.Core.MuseVersion(installed.Major, installed.Minor, installed.Rev + 1);
            Api.Main.EditCatalog(libs => libs.First(l => (string)l!["id"]! == id)!["latestVersion"] = newer.ToString());

            var modal = await OpenSettings(w);
            Click(ByCommand(modal, Vm(modal).CheckForUpdatesCommand));
            await Env.Until(() => updates.UpdatableItems.Any(i => i.Id == id), 30, "the update listed");
            // A visible TextBlock on the window must show OutOfDateCount.
            Assert.Contains(All<TextBlock>(w), t => t.IsEffectivelyVisible && t.Text == updates.OutOfDateCount.ToString()); // the gear badge
            var item = updates.UpdatableItems.Single(i => i.Id == id);
            await Env.Until(() => All<Button>(modal).Any(b => b.Command == item.DownloadCommand), 10, "the update button");
            Click(ByCommand(modal, item.DownloadCommand));
            // ItemsUpToDate marks the list as empty again once the update has installed.
            await Env.Until(() => updates.ItemsUpToDate, 60, "the entry to leave the list");
            Assert.Equal(newer, Get<MuseHubStateManager>().GetItemState(ItemType.Library, id)!.Version);
            await CloseModal(w, modal);
        }
        finally
        {
            // Restores the catalog version, deletes the download, switches automatic updating back
            // on and waits for None, so later tests find the library absent.
            Api.Main.EditCatalog(libs => libs.First(l => (string)l!["id"]! == id)!["latestVersion"] = version);
            Get<MuseHubDownloader>().DeleteDownload(ItemType.Library, id);
            settings.AutomaticallyKeepSoundsUpToDate = true;
            await Env.Until(() => State(id) == DownloadState.None, 30, "uninstalled");
        }
    }

    [AvaloniaFact(Timeout = 120000)]
    public async Task J7_Switches_InstallShownThenUninstallWithWindow()
    {
        var w = await Window();
        const string id = "aurora-strings";
        try
        {
            var files = InstalledFiles(id);
            // Init with an install switch acts on the running window; --show-hidden-statuses makes
            // that download show in the status pane.
            await Init("--show-hidden-statuses", "--install-musesounds=" + id);
            await Env.Until(() => w.ViewModel.ShowStatusPane, 30, "the status pane");
            Assert.Contains(Tile(w, id).Library.Title, w.ViewModel.StatusPaneDescription);
            await Env.Until(() => Tile(w, id).Library.Progress.State == DownloadState.Installed, 60, "installed");
            Assert.All(files, f => Assert.True(File.Exists(f), f));
            // A second Init carries only the uninstall switch, which removes what the first one
            // installed.
            await Init("--uninstall-musesounds=" + id);
            await Env.Until(() => Tile(w, id).Library.Progress.State == DownloadState.None, 30, "uninstalled");
            Assert.All(files, f => Assert.False(File.Exists(f), f));
        }
        finally { await Init(); }
    }

    [AvaloniaFact(Timeout = 30000)]
    public async Task J8_AccountButton_ShowsAccountError()
    {
        var w = await Window();
        lock (TestAppBuilder.Dialogs) TestAppBuilder.Dialogs.Clear();
        Click(ByCommand(w, w.ViewModel.AccountClickedCommand));
        // The account button must raise a dialog whose text starts with "Account Error".
        await Env.Until(() => TestAppBuilder.Dialogs.Any(d => d.StartsWith("Account Error")), 10, "the Account Error dialog");
    }

    [AvaloniaFact(Timeout = 30000)]
    public async Task J9_UsageEvents_ReachTheServer()
    {
        await Window();
        var settings = Get<SettingsService>();
        const string key = nameof(SettingsService.AutomaticallyKeepApplicationsUpToDate);
        // Counts APP_SETTINGS_CHANGE events whose params name this setting's key; comparing with
        // the count taken before the toggle ignores events from earlier tests.
        int Changes() => Api.Main.Events().Count(e => (string)e!["event"]! == "APP_SETTINGS_CHANGE"
            && e["params"]?.AsArray().Any(p => (string)p!["key"]! == key) == true);
        var before = Changes();
        settings.AutomaticallyKeepApplicationsUpToDate = !settings.AutomaticallyKeepApplicationsUpToDate;
        await Env.Until(() => Changes() > before, 15, "the event to be sent");
        // APP_OPEN and a PAGE_VIEW of the Home screen must also have reached the server.
        Assert.Contains(Api.Main.Events(), e => (string)e!["event"]! == "APP_OPEN");
        Assert.Contains(Api.Main.Events(), e => (string)e!["event"]! == "PAGE_VIEW" && (string?)e["screen"] == "Home");
    }

    [AvaloniaFact(Timeout = 30000)]
    public async Task J12_Text_ComesFromTheStringsResource()
    {
        var w = await Window();
        var modal = await OpenSettings(w);
        const string key = "DorbezaSounds install location";
        // Finds the line for this key in the en_US strings file; split on quotes, a line "key" =
        // "value"; gives ["", key, " = ", value, ";"], so index 3 is the value.
        var line = File.ReadLines(Path.Combine(Env.Root, "src/Client/Linux/Assets/Strings/en_US/Localizable.strings")).Single(l => l.StartsWith($"\"{key}\""));
        var english = line.Split('"')[3];
        // The value differs from the key, so finding it in the modal shows that the text came from
        // the resource and not from the bare key.
        Assert.NotEqual(key, english);
        Assert.Contains(english, Texts(modal));
        await CloseModal(w, modal);
    }

    [AvaloniaFact(Timeout = 90000)]
    public async Task J13_ProgramUpdate_DownloadedThenPromptDeclined()
    {
        var w = await Window();
        // A second server started with --hub-version 9.9.9, to which the API URL is pointed until
        // finally.
        using var hub = new Server($"http://127.0.0.1:{Env.FreePort()}", "--hub-version", "9.9.9");
        Environment.SetEnvironmentVariable("COSMOS_API_URL", hub.Url + "/graphql");
        try
        {
            lock (TestAppBuilder.Dialogs) TestAppBuilder.Dialogs.Clear();
            var modal = await OpenSettings(w);
            Click(ByCommand(modal, Vm(modal).CheckForUpdatesCommand));
            await Env.Until(() => TestAppBuilder.Dialogs.Any(d => d.StartsWith(L.Localize("MuseSounds Manager Update Available"))), 60, "the update prompt");
            var folder = Path.Combine(Constants.AppDataPath, "hub-update", "9.9.9");
            // By the time the prompt appears, a non-empty .deb must have been downloaded into
            // hub-update/9.9.9 under the app data folder.
            Assert.Contains(Directory.GetFiles(folder), f => f.EndsWith(".deb") && new FileInfo(f).Length > 0);
            await CloseModal(w, modal);
        }
        finally { Environment.SetEnvironmentVariable("COSMOS_API_URL", Env.ApiUrl + "/graphql"); }
    }
}
