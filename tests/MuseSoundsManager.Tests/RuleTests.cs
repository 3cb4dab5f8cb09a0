// The rules the jobs rest on.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Headless.XUnit;
using Dorbeza.Client.Linux;
using Dorbeza.Client.Linux.Helpers;
using Dorbeza.Client.Linux.Services;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using MuseHub.Core;
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;
using static MuseSoundsManager.Tests.Ui;

namespace MuseSoundsManager.Tests;

/// <summary>GraphQLClient on a plain HttpClient whose requests are recorded.</summary>
public class GraphQLClientTests
{
    /// <summary>
    /// One object is both the HTTP handler and the client factory that GraphQLClient is given;
    /// every client it hands out shares this handler (disposeHandler is false) and gets url as
    /// BaseAddress, so Requests collects the calls of all of them.
    /// </summary>
    sealed class Recorder(string url) : DelegatingHandler(new SocketsHttpHandler()), IHttpClientFactory
    {
        public readonly List<string> Requests = [];
        public HttpClient CreateClient(string name) => new(this, false) { BaseAddress = new(url) };

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(token);
            // Each entry is the method, plus " with query" when the body holds a "query" field;
            // this tells a full-text request from a hash-only one.
            Requests.Add(request.Method + (body.Contains("\"query\"") ? " with query" : ""));
            return await base.SendAsync(request, token);
        }
    }

    [Fact(Timeout = 30000)]
    public async Task PersistedQuery_HashFirstFullQueryOnMissThenHashAgain()
    {
        var op = SearchLibrariesQuery.Instance;
        var body = op.Body + "\n#" + Guid.NewGuid(); // a text the server has not seen
        // The persisted-query key is the SHA-256 of the UTF-8 text in lowercase hex, passed along
        // with the text.
        var hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(body)));
        var http = new Recorder(Api.Main.Url + "/graphql");
        var client = new GraphQLClient(NullLogger<GraphQLClient>.Instance, http);
        // Two runs of the same text: the first sends a GET with only the hash, misses, and retries
        // as a POST with the full query; the second GET hits because the server now knows the
        // hash, which gives exactly GET, POST with query, GET.
        for (var i = 0; i < 2; i++)
        {
            var result = await client.ExecuteAsync(body, hash, op.OperationName, op.OperationType, op.TypeInfo, op.RequestTypeInfo,
                op.ResponseTypeInfo, new SearchLibrariesArguments("en-US"), TestContext.Current.CancellationToken);
            Assert.True(result.IsSuccess, result.Error?.ToString());
            Assert.Equal(Api.Main.Libraries().Count, result.Value.ProductsSearch.Items.Count());
        }
        Assert.Equal(new[] { "GET", "POST with query", "GET" }, http.Requests);
    }

    /// <summary>
    /// Each row yields one failure kind: no server listening gives HttpConnection, an unknown id
    /// gives a GraphQL error, and a token cancelled beforehand gives Canceled even with the server
    /// up.
    /// </summary>
    [Theory(Timeout = 30000)]
    [InlineData(false, "aurora-strings", false, GraphQLClientError.HttpConnection)]
    [InlineData(true, "no-such#library", false, GraphQLClientError.GraphQL)] // a '#' reaches the server
    [InlineData(true, "aurora-strings", true, GraphQLClientError.Canceled)]
    public async Task ErrorKinds(bool serverUp, string id, bool canceled, GraphQLClientError expected)
    {
        // When serverUp is false, the URL uses a port from FreePort and no server is started on
        // it.
        var url = serverUp ? Api.Main.Url : $"http://127.0.0.1:{Env.FreePort()}";
        var client = new GraphQLClient(NullLogger<GraphQLClient>.Instance, new Recorder(url + "/graphql"));
        var result = await client.ExecuteAsync(LibraryDownloadInfoQuery.Instance, new LibraryDownloadInfoArguments(id), new CancellationToken(canceled));
        Assert.True(result.IsFailure);
        Assert.Equal(expected, result.Reason);
        // Only the GraphQL case carries server text to match; it must quote the id, '#' included.
        if (expected == GraphQLClientError.GraphQL) Assert.Contains($"No library with id \"{id}\"", result.Error);
    }
}

public class HelperTests
{
    /// <summary>
    /// Units step by 1000, not 1024: 1,500,000 gives (1.5, MB), 2,500 gives (2.5, KB) and 3e12
    /// gives (3, TB), while values below 1000 stay in B; the speed variant returns the same number
    /// with /s on the unit.
    /// </summary>
    [Theory]
    [InlineData(1_500_000, 1.5, "MB")]
    [InlineData(2_500, 2.5, "KB")]
    [InlineData(999, 999, "B")]
    [InlineData(3e12, 3, "TB")]
    public void UnitHelpers_BytesAndSpeedUseDecimalUnits(double bytes, double value, string unit)
    {
        Assert.Equal((value, unit), UnitHelpers.GetFriendlyByteString(bytes));
        Assert.Equal((value, unit + "/s"), UnitHelpers.GetFriendlyBytesSpeed(bytes));
    }

    /// <summary>
    /// Only the two largest non-zero units are kept, and zero units are skipped: 1 d 3 h 5 m gives
    /// "1 day, 3 hours", 2 h 0 m 1 s gives "2 hours, 1 second", a count of 1 takes the singular,
    /// and zero gives an empty string.
    /// </summary>
    [Theory]
    [InlineData(1, 3, 5, 0, "1 day, 3 hours")]
    [InlineData(0, 2, 0, 1, "2 hours, 1 second")]
    [InlineData(0, 0, 1, 30, "1 minute, 30 seconds")]
    [InlineData(0, 0, 0, 0, "")]
    public void UnitHelpers_TimeSpanKeepsTwoLargestUnits(int d, int h, int m, int s, string expected) =>
        Assert.Equal(expected, UnitHelpers.GetFriendlyTimeSpan(new TimeSpan(d, h, m, s)));

    /// <summary>
    /// The split drops empty entries, so "" becomes an empty list; two items are joined with "and",
    /// and three or more with commas and a final ", and".
    /// </summary>
    [Theory]
    [InlineData("", "")]
    [InlineData("a", "a")]
    [InlineData("a,b", "a and b")]
    [InlineData("a,b,c", "a, b, and c")]
    public void StringHelpers_JoinUserFriendly(string items, string expected) =>
        Assert.Equal(expected, StringHelpers.JoinUserFriendly(items.Split(',', StringSplitOptions.RemoveEmptyEntries)));
}

[Collection("app")]
public class AppRuleTests
{
    /// <summary>
    /// Resolves from Core.Services; GetRequiredService throws if T is not registered.
    /// </summary>
    static T Get<T>() where T : notnull => Core.Services.GetRequiredService<T>();

    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task StateManager_DerivesStatus_HiddenOnlyWhenShown(bool showHidden)
    {
        await Window();
        // Init is rerun with or without the switch, and the finally calls Init() with no
        // arguments, so later tests in the "app" collection start without hidden statuses.
        await Init(showHidden ? ["--show-hidden-statuses"] : []);
        try
        {
            var m = new MuseHubStateManager(NullLogger<MuseHubStateManager>.Instance);
            var v = new MuseVersion(1, 0, 0);
            m.UpdateItemState(ItemType.Library, "a", "A", v, 0.5, DownloadState.Downloading, 100, 10, false);
            m.UpdateItemState(ItemType.Library, "b", "B", v, 0.25, DownloadState.Paused, 7, 7, false);
            m.UpdateItemState(ItemType.Library, "h", "H", v, 0.1, DownloadState.Downloading, 50, 5, true);
            m.UpdateItemState(ItemType.Library, "i", "I", v, 1, DownloadState.Installed, 0, 0, false);
            Assert.Equal(showHidden ? "Downloading A, B, and H..." : "Downloading A and B...", m.Description);
            Assert.Equal(showHidden ? 150f : 100f, m.BytesPerSecond);
            Assert.Equal(TimeSpan.FromSeconds(showHidden ? 15 : 10), m.TimeRemaining);
            Assert.Equal(showHidden ? (0.5 + 0.25 + 0.1) / 3 * 100 : (0.5 + 0.25) / 2 * 100, m.Progress!.Value, 6);

            // Once an item is installing, the description gains an Installing part after the
            // downloads, and Progress becomes null.
            m.UpdateItemState(ItemType.Library, "c", "C", v, 0, DownloadState.Installing, 0, 0, false);
            m.UpdateItemState(ItemType.Library, "j", "J", v, 0, DownloadState.Installing, 0, 0, true);
            Assert.EndsWith(showHidden ? ", Installing C and J..." : ", Installing C...", m.Description);
            Assert.Null(m.Progress);
        }
        finally { await Init(); }
    }

    [AvaloniaTheory]
    [InlineData(-1, true)]
    [InlineData(0, false)]
    public async Task UpdateManager_ListsOnlyOlderInstalledVersions(int minorDelta, bool listed)
    {
        await Window();
        var lib = Api.Main.Libraries().First();
        var id = (string)lib["id"]!;
        var latest = MuseVersion.Parse((string)lib["latestVersion"]!);
        var installed = new MuseVersion(latest.Major, latest.Minor + minorDelta, latest.Rev);
        var states = Get<MuseHubStateManager>();
        var updates = Get<UpdateManager>();
        var settings = Get<SettingsService>();
        settings.AutomaticallyKeepSoundsUpToDate = false;
        try
        {
            states.UpdateItemState(ItemType.Library, id, "", installed, 1, DownloadState.Installed, 0, 0, true);
            Assert.True((await updates.CheckForUpdatesAsync(true)).IsSuccess);
            Assert.Equal(listed, updates.UpdatableItems.Any(i => i.Id == id && i.Version == latest));
        }
        finally
        {
            // Resets the item to None and checks again, so the update list no longer carries this
            // id; automatic updating, switched off for the check, is switched back on.
            states.UpdateItemState(ItemType.Library, id, "", default, 0, DownloadState.None, 0, 0, true);
            await updates.CheckForUpdatesAsync(true);
            settings.AutomaticallyKeepSoundsUpToDate = true;
        }
    }

    [AvaloniaTheory]
    [InlineData(".muse-hub/Settings.json", "{\"AutomaticallyKeepApplicationsUpToDate\": true}", true)] // legacy file moved in
    [InlineData(".local/share/muse-sounds-manager/settings.json", "{\"AutomaticallyKeepApplicationsUpToDate\": true}", true)]
    [InlineData(".local/share/muse-sounds-manager/settings.json", "{ not json", false)] // reset
    public async Task SettingsService_ReloadMigratesOrResets(string file, string text, bool readable)
    {
        await Window();
        var settings = Get<SettingsService>();
        settings.AutomaticallyKeepApplicationsUpToDate = false;
        var path = Path.Combine(Env.Home, file);
        // In the move case the current file is deleted first, so the reload can take its value
        // only from the moved file; afterwards that file must no longer exist (File.Exists equals
        // path == SettingLocation).
        if (path != Constants.SettingLocation) File.Delete(Constants.SettingLocation);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);

        Assert.Equal(readable, settings.Reload().IsSuccess);
        Assert.Equal(path == Constants.SettingLocation, File.Exists(path));
        var saved = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Constants.SettingLocation))!;
        Assert.Equal(readable, settings.AutomaticallyKeepApplicationsUpToDate);
        Assert.Equal(readable, (bool)saved[nameof(settings.AutomaticallyKeepApplicationsUpToDate)]!);
        // Writes the values back so the shared settings file is left readable for later tests.
        settings.Save();
    }

    [AvaloniaFact]
    public async Task L_ParsesEscapesAndFallsBackToEnglish()
    {
        await Window();
        // LoadLanguageDictionary is reached by reflection as a non-public static method; for the
        // two-entry text, the test expects the escaped quote and \n in the value to come back as a
        // real quote and newline.
        var load = typeof(L).GetMethod("LoadLanguageDictionary", BindingFlags.NonPublic | BindingFlags.Static)!;
        var strings = (Dictionary<string, string>)load.Invoke(null, [new MemoryStream(Encoding.UTF8.GetBytes("\"k\" = \"say \\\"hi\\\"\\nbye\";\n\"x\" = \"y\";"))])!;
        Assert.Equal("say \"hi\"\nbye", strings["k"]);
        Assert.Equal("y", strings["x"]);

        // The key must localize to text other than itself, and the same text must still come back
        // after de-DE is requested and en-US is returned.
        const string key = "httpConnectionError";
        L.SetApplicationLanguage("en-US", NullLogger.Instance);
        var english = L.Localize(key);
        Assert.NotEqual(key, english);
        Assert.Equal("en-US", L.SetApplicationLanguage("de-DE", NullLogger.Instance)); // no German resource ships
        Assert.Equal(english, L.Localize(key));
    }

    [AvaloniaFact]
    public async Task CoreApp_ParsesFeatureConfigurationAndStartLists()
    {
        await Window();
        try
        {
            // zz-both is in both lists, so it ends up in neither; --FC-nokey has no value and adds
            // no key starting with nokey; --bogus must not stop Init.
            await Init("--FC-colour=blue", "--FC-nokey", "--install-musesounds=zz-one,zz-both", "--uninstall-musesounds=zz-both", "--bogus");
            var fc = AnalyticsManager.Instance.Core.GetFeatureConfigurations();
            Assert.Equal("blue", fc["colour"]);
            Assert.DoesNotContain(fc.Keys, k => k.StartsWith("nokey"));
            Assert.Equal(new[] { "zz-one" }, Core.MuseSoundsToInstall);
            Assert.Empty(Core.MuseSoundsToUninstall);
        }
        finally { await Init(); }
    }
}
