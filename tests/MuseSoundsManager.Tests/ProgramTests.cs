// Jobs reached by running the built program headless (J6, J10, J11, J14), each with its own HOME.
using System.Text.Json.Nodes;

namespace MuseSoundsManager.Tests;

public class ProgramTests
{
    /// <summary>
    /// Builds a path in the same folder as this HOME's settings file, so a test can read what the
    /// run wrote there; name may hold a subpath such as logs/old.txt.
    /// </summary>
    static string AppData(string home, string name) => Path.Combine(Path.GetDirectoryName(Env.SettingsFile(home))!, name);

    [Fact(Timeout = 180000)]
    public async Task J6_CommandLine_InstallsSkipsBothReportsUnknownThenUninstalls()
    {
        var home = Env.NewHome();
        // Slow enough that the download outlasts the run's first 10 s wait.
        using var slow = new Server($"http://127.0.0.1:{Env.FreePort()}", "--throttle-kbps", "256");
        // The expected install paths come from the server's file list for quiet-keys, rooted at
        // the Muse Sounds folder under HOME; the test checks that each exists after the first run
        // and that each is gone after the second.
        var files = slow.Files("quiet-keys").Select(f => Path.Combine(home, "Muse Sounds", f)).ToList();
        // harbor-brass is named in both the install and the uninstall list, so it is reported as
        // not acted on and no folder is made for it; the unknown id yields an install failure, yet
        // the exit code is still 0.
        var (code, output) = await Env.RunApp(slow, home, "",
            "--install-musesounds=quiet-keys,no-such-library,harbor-brass", "--uninstall-musesounds=harbor-brass");
        Assert.Equal(0, code);
        Assert.All(files, f => Assert.True(File.Exists(f), f));
        Assert.False(Directory.Exists(Path.Combine(home, "Muse Sounds", "harbor-brass")));
        Assert.Contains("will not be acted on: harbor-brass", output);
        Assert.Contains("Failed to install MuseSound 'no-such-library'", output);
        Assert.Contains("Work Complete!", output);

        (code, output) = await Env.RunApp(home, "", "--uninstall-musesounds=quiet-keys"); // state kept from the first run
        Assert.Equal(0, code);
        Assert.All(files, f => Assert.False(File.Exists(f), f));
    }

    [Fact(Timeout = 120000)]
    public async Task J10_StartUpMigrations_SettingsLogsAndV1Downloads()
    {
        var home = Env.NewHome();
        // The saved location is the v1 default folder, which never held a library (no Instruments); its
        // migration moves the location to HOME, which holds a custom v1 folder with a library.
        var v1Default = Path.Combine(home, ".muse-hub", "downloads");
        Directory.CreateDirectory(v1Default);
        // Both v1 folders get a .dlcache marker; the checks at the end expect the migration to
        // remove both.
        File.WriteAllText(Path.Combine(v1Default, ".dlcache"), "");
        var v1 = Path.Combine(home, "Muse Hub Downloads");
        Directory.CreateDirectory(Path.Combine(v1, "Instruments", "old-lib"));
        File.WriteAllText(Path.Combine(v1, "Instruments", "old-lib", "a.smp"), "x");
        File.WriteAllText(Path.Combine(v1, ".dlcache"), "");
        // A log and a Settings.json under .muse-hub let the test check that the log reaches the
        // app data folder and that the old settings file is gone once its location has been read.
        Directory.CreateDirectory(Path.Combine(home, ".muse-hub", "logs"));
        File.WriteAllText(Path.Combine(home, ".muse-hub", "logs", "old.txt"), "old log");
        File.WriteAllText(Path.Combine(home, ".muse-hub", "Settings.json"), new JsonObject { ["MuseDownloadLocation"] = v1Default }.ToJsonString());

        var (code, _) = await Env.RunApp(home, "");
        Assert.Equal(0, code);
        Assert.False(File.Exists(Path.Combine(home, ".muse-hub", "Settings.json")));
        // The new settings must name the custom v1 folder, not the saved default, because only the
        // custom folder holds an Instruments library; its old-lib file is expected under Muse
        // Sounds.
        Assert.Equal(v1, (string)JsonNode.Parse(File.ReadAllText(Env.SettingsFile(home)))!["MuseDownloadLocation"]!);
        Assert.True(File.Exists(Path.Combine(v1, "Muse Sounds", "old-lib", "a.smp")));
        Assert.False(File.Exists(Path.Combine(v1, ".dlcache")));
        Assert.False(File.Exists(Path.Combine(v1Default, ".dlcache")));
        Assert.Equal("old log", File.ReadAllText(AppData(home, "logs/old.txt")));

        // A custom v1 folder with no library is migrated too, with no permission prompt.
        home = Env.NewHome();
        v1 = Path.Combine(home, "Muse Hub Downloads");
        Directory.CreateDirectory(v1);
        File.WriteAllText(Path.Combine(v1, ".dlcache"), "");
        (code, var output) = await Env.RunApp(home, "n");
        Assert.Equal(0, code);
        Assert.DoesNotContain("chown", output);
        Assert.False(File.Exists(Path.Combine(v1, ".dlcache")));
    }

    [Fact(Timeout = 120000)]
    public async Task J11_LogsAndSettings_UnreadableSettingsReset()
    {
        var home = Env.NewHome();
        // Text that is not valid JSON makes loading fail; the run must still write a settings file
        // with a download location and finish with exit code 0.
        File.WriteAllText(Env.SettingsFile(home), "{ not json");
        var (code, output) = await Env.RunApp(home, "");
        Assert.Equal(0, code);
        Assert.NotNull(JsonNode.Parse(File.ReadAllText(Env.SettingsFile(home)))!["MuseDownloadLocation"]);
        var log = File.ReadAllText(AppData(home, "logs/current.txt"));
        Assert.Contains("Unable to load settings, resetting to default", log);
        Assert.Contains("Work Complete!", log);
        Assert.Contains("Work Complete!", output); // and on the console
    }

    [Fact(Timeout = 60000)]
    public async Task J14_DownloadFolderPermission_ChownOfferedDeclinedStartEnds()
    {
        var home = Env.NewHome();
        // The download location lies under a regular file, so that folder can never be created;
        // this is what leads the program to offer chown.
        var blocker = Path.Combine(home, "file");
        File.WriteAllText(blocker, "");
        File.WriteAllText(Env.SettingsFile(home), new JsonObject { ["MuseDownloadLocation"] = Path.Combine(blocker, "sounds") }.ToJsonString());

        var (code, output) = await Env.RunApp(home, "n", "--install-musesounds=quiet-keys");
        Assert.Equal(0, code);
        Assert.Contains("chown", output);
        Assert.Contains("[Y] yes, [N] no", output);
        // Declining must end the run normally: no fatal exception, and no start of the 10 s wait
        // that a download would bring.
        Assert.DoesNotContain("fatal exception", output);
        Assert.DoesNotContain("Waiting 10 seconds", output);
    }
}
