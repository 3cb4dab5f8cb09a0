// Stand-in for the GraphQL API server (and file/update host) that the program talks to.
// /graphql answers the operations SearchLibraries, LibraryDownloadInfo and AnalyticsTrackEvent with
// persisted queries (hash first, full query text on a miss), built from catalog.json and the request.
// It also serves the instrument files (Range + optional throttle), icon images, preview media,
// partner pages, the program-update feed and package, and /events (the analytics events received).
// Options: --urls (default http://127.0.0.1:5080), --catalog PATH, --throttle-kbps N, --hub-version X.Y.Z
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CosmosApiServer;
using Microsoft.Net.Http.Headers;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders().AddSimpleConsole(o => { o.SingleLine = true; o.TimestampFormat = "HH:mm:ss "; })
    .AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");

var catalogPath = Path.GetFullPath(builder.Configuration["catalog"] ?? Path.Combine(AppContext.BaseDirectory, "catalog.json"));
var throttleBytesPerSecond = builder.Configuration.GetValue("throttle-kbps", 0) * 1024;
var hubVersion = builder.Configuration["hub-version"];
var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

var persistedQueries = new ConcurrentDictionary<string, string>(); // sha256 hex -> query text
var events = new List<JsonNode>();

var app = builder.Build();
var log = app.Logger;
var startCatalog = Catalog.Load(catalogPath); // fail at start on a broken catalog
log.LogInformation("Catalog {Path}: {Ids}; throttle {Throttle}; hub update {Hub}", catalogPath,
    string.Join(", ", startCatalog.Libraries.Select(l => $"{l.Id} {l.LatestVersion}")),
    throttleBytesPerSecond > 0 ? $"{throttleBytesPerSecond / 1024} KB/s" : "off", hubVersion ?? "none offered");

Catalog Cat() => Catalog.Load(catalogPath);
static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}{r.PathBase}";
IResult JsonResult(JsonNode node, int status = 200) => Results.Text(node.ToJsonString(jsonOptions), "application/json", Encoding.UTF8, status);

// GraphQL error response: {"errors":[{"message":...,"path":[...],"extensions":{"code":...}}]} and no data.
IResult Error(int status, string message, string code, params string[] path)
{
    var error = new JsonObject { ["message"] = message };
    if (path.Length > 0) error["path"] = new JsonArray(path.Select(p => (JsonNode?)p).ToArray());
    error["extensions"] = new JsonObject { ["code"] = code };
    if (code != "PERSISTED_QUERY_NOT_FOUND") log.LogWarning("GraphQL error {Code}: {Message}", code, message);
    return JsonResult(new JsonObject { ["errors"] = new JsonArray(error) }, status);
}

IResult Data(JsonObject data) => JsonResult(new JsonObject { ["data"] = data });

app.MapMethods("/graphql", ["GET", "POST"], async (HttpContext ctx) =>
{
    var req = ctx.Request;
    string? query, operationName;
    JsonElement? variables, extensions;
    try
    {
        if (HttpMethods.IsGet(req.Method))
        {
            query = req.Query["query"];
            operationName = req.Query["operationName"];
            variables = ParseJson(req.Query["variables"]);
            extensions = ParseJson(req.Query["extensions"]);
        }
        else
        {
            using var doc = await JsonDocument.ParseAsync(req.Body, cancellationToken: ctx.RequestAborted);
            var root = doc.RootElement.Clone();
            query = Str(root, "query");
            operationName = Str(root, "operationName");
            variables = Prop(root, "variables");
            extensions = Prop(root, "extensions");
        }
    }
    catch (JsonException e)
    {
        return Error(400, "Invalid JSON in request: " + e.Message, "BAD_REQUEST");
    }

    var hash = Str(Prop(extensions, "persistedQuery"), "sha256Hash");
    if (query is not null)
    {
        var actual = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(query)));
        if (hash is not null && hash != actual)
            return Error(400, $"provided sha does not match query (sha256 of the query text is {actual}, given {hash})", "PERSISTED_QUERY_HASH_MISMATCH");
        if (persistedQueries.TryAdd(actual, query))
            log.LogInformation("Registered persisted query {Operations} {Hash}", string.Join(",", Operations(query).Select(o => o.Name)), actual);
    }
    else if (hash is null)
        return Error(400, "GraphQL operations must contain a non-empty `query` or a `persistedQuery` extension.", "BAD_REQUEST");
    else if (!persistedQueries.TryGetValue(hash, out query))
        return Error(200, "PersistedQueryNotFound", "PERSISTED_QUERY_NOT_FOUND");

    var operations = Operations(query);
    var op = operationName is null
        ? operations.Count == 1 ? operations[0] : null
        : operations.FirstOrDefault(o => o.Name == operationName);
    if (op is null)
        return Error(400, operationName is null ? "The query must hold exactly one named operation or the request must name one." : $"Unknown operation named \"{operationName}\".", "BAD_REQUEST");
    if (op.Kind == "mutation" && !HttpMethods.IsPost(req.Method))
        return Error(405, "Can only perform a mutation operation from a POST request.", "BAD_REQUEST");
    log.LogInformation("GraphQL {Kind} {Name} ({Method}) variables {Variables}", op.Kind, op.Name, req.Method,
        op.Name == "AnalyticsTrackEvent" ? $"{Prop(variables, "input")?.GetArrayLength()} events" : variables?.GetRawText());

    return (op.Kind, op.Name) switch
    {
        ("query", "SearchLibraries") => Data(SearchLibraries(Cat(), Str(variables, "locale"), BaseUrl(req))),
        ("query", "LibraryDownloadInfo") => LibraryDownloadInfo(Cat(), Str(variables, "id"), BaseUrl(req)),
        ("mutation", "AnalyticsTrackEvent") => TrackEvents(Prop(variables, "input")),
        _ => Error(400, $"The {op.Kind} \"{op.Name}\" is not served by this stand-in server.", "OPERATION_NOT_SUPPORTED"),
    };
});

JsonObject SearchLibraries(Catalog catalog, string? locale, string baseUrl)
{
    var items = new JsonArray();
    foreach (var lib in catalog.Libraries)
    {
        var text = lib.For(locale);
        var previews = new JsonArray();
        for (var i = 0; i < (lib.Previews?.Count ?? 0); i++)
            previews.Add(new JsonObject
            {
                ["title"] = text?.PreviewTitles?.ElementAtOrDefault(i) ?? lib.Previews![i].Title,
                ["assetFileUrl"] = $"{baseUrl}/previews/{lib.Id}/{i}",
                ["type"] = lib.Previews![i].Type,
            });
        items.Add(new JsonObject
        {
            ["id"] = lib.Id,
            ["productType"] = "library",
            ["partner"] = new JsonObject { ["name"] = lib.Partner.Name, ["websiteUrl"] = $"{baseUrl}/partners/{lib.Id}" },
            ["title"] = text?.Title ?? lib.Title,
            ["subtitle"] = text?.Subtitle ?? lib.Subtitle,
            ["description"] = text?.Description ?? lib.Description,
            ["releaseDate"] = lib.ReleaseDate,
            ["features"] = new JsonArray((text?.Features ?? lib.Features ?? []).Select(f => (JsonNode?)f).ToArray()),
            ["iconImageUrl"] = $"{baseUrl}/images/{lib.Id}.png",
            ["latestVersion"] = lib.LatestVersion,
            ["downloadSize"] = (double)lib.Files.Sum(f => (long)f.Size),
            ["previews"] = previews,
            ["whatIsNew"] = text?.WhatIsNew ?? lib.WhatIsNew,
        });
    }
    return new JsonObject { ["products_search"] = new JsonObject { ["items"] = items, ["totalCount"] = catalog.Libraries.Count } };
}

IResult LibraryDownloadInfo(Catalog catalog, string? id, string baseUrl)
{
    if (id is null)
        return Error(200, "Variable \"$id\" of required type \"String!\" was not provided.", "BAD_USER_INPUT");
    var lib = catalog.Find(id);
    if (lib is null)
        return Error(200, $"No library with id \"{id}\".", "NOT_FOUND", "product");

    JsonObject? FileInfo(FileEntry? file) => file is null ? null : new JsonObject
    {
        ["fileRefreshUrl"] = $"{baseUrl}/files/{lib.Id}/{lib.LatestVersion}/{Uri.EscapeDataString(file.File)}",
        ["localPath"] = $"{lib.Id}/{file.File}",
        ["md5Checksum"] = Generated.File(lib, lib.LatestVersion, file).Md5,
    };
    var instruments = new JsonArray(lib.Instruments.Select(i => (JsonNode?)new JsonObject
    {
        ["definitionFileInfo"] = FileInfo(i.Definition),
        ["samplesFileInfo"] = FileInfo(i.Samples),
    }).ToArray());
    return Data(new JsonObject
    {
        ["product"] = new JsonObject { ["latestVersion"] = lib.LatestVersion, ["title"] = lib.Title, ["instruments"] = instruments },
    });
}

IResult TrackEvents(JsonElement? input)
{
    if (input is not { ValueKind: JsonValueKind.Array })
        return Error(200, "Variable \"$input\" of required type \"[NativeAppEventInput!]!\" was not provided.", "BAD_USER_INPUT");
    foreach (var e in input.Value.EnumerateArray())
    {
        lock (events) events.Add(JsonNode.Parse(e.GetRawText())!);
        var details = new[] { "screen", "previous_screen", "item", "item_id", "item_name", "value" }
            .Where(k => Prop(e, k) is not null).Select(k => $"{k}={Prop(e, k)!.Value.ToString()}");
        var parameters = Prop(e, "params")?.EnumerateArray()
            .Select(p => $"{Str(p, "key")}={Str(p, "str_value") ?? Prop(p, "value")?.ToString()}") ?? [];
        log.LogInformation("Analytics event {Event} {Details} params [{Params}]", Str(e, "event"), string.Join(" ", details), string.Join(", ", parameters));
    }
    return Data(new JsonObject { ["analyticsEvents_track_event"] = true });
}

// Instrument files: the seeded bytes of the listed size for that library version.
app.MapMethods("/files/{libraryId}/{version}/{fileName}", ["GET", "HEAD"], (string libraryId, string version, string fileName, HttpRequest req) =>
{
    var lib = Cat().Find(libraryId);
    var file = lib?.Files.FirstOrDefault(f => f.File == fileName);
    if (lib is null || file is null) return Results.NotFound();
    var (bytes, md5) = Generated.File(lib, version, file);
    log.LogInformation("{Method} {Path} {Range}", req.Method, req.Path, req.Headers.Range.Count > 0 ? req.Headers.Range.ToString() : "(whole file)");
    return Results.Stream(new ThrottledStream(bytes, throttleBytesPerSecond), "application/octet-stream",
        entityTag: new EntityTagHeaderValue($"\"{md5}\""), enableRangeProcessing: true);
});

app.MapGet("/images/{libraryId}.png", (string libraryId) =>
    Cat().Find(libraryId) is { } lib ? Results.Bytes(Media.Png(lib.IconColor), "image/png") : Results.NotFound());

app.MapGet("/previews/{libraryId}/{index:int}", (string libraryId, int index) =>
{
    var lib = Cat().Find(libraryId);
    var preview = lib?.Previews?.ElementAtOrDefault(index);
    if (lib is null || preview is null) return Results.NotFound();
    return preview.Type switch
    {
        "audio" => Results.Bytes(Media.Wav(220 * Math.Pow(2, (lib.Id.Length + index) % 12 / 12.0)), "audio/wav"),
        "image" => Results.Bytes(Media.Png(lib.IconColor, 256), "image/png"),
        _ => Results.Content($"<!doctype html><title>{WebUtility.HtmlEncode(preview.Title)}</title><h1>{WebUtility.HtmlEncode(lib.Title)}</h1><p>{WebUtility.HtmlEncode(preview.Title)} ({WebUtility.HtmlEncode(preview.Type)} preview stand-in)</p>", "text/html"),
    };
});

app.MapGet("/partners/{libraryId}", (string libraryId) =>
    Cat().Find(libraryId) is { } lib
        ? Results.Content($"<!doctype html><title>{WebUtility.HtmlEncode(lib.Partner.Name)}</title><h1>{WebUtility.HtmlEncode(lib.Partner.Name)}</h1><p>Maker of {WebUtility.HtmlEncode(lib.Title)} (partner site stand-in)</p>", "text/html")
        : Results.NotFound());

// Program-update feed: offers --hub-version when set, else nothing (204).
string PackageName(string version) => $"muse-sounds-manager_{version}_amd64.deb";
app.MapGet("/hub-update/latest", (HttpRequest req) => hubVersion is null
    ? Results.NoContent()
    : JsonResult(new JsonObject { ["version"] = hubVersion, ["url"] = $"{BaseUrl(req)}/hub-update/package/{PackageName(hubVersion)}" }));
app.MapMethods("/hub-update/package/{name}", ["GET", "HEAD"], (string name) =>
    hubVersion is not null && name == PackageName(hubVersion)
        ? Results.Stream(new ThrottledStream(Generated.Content("hub-update/" + name, 64 * 1024).Bytes, throttleBytesPerSecond),
            "application/vnd.debian.binary-package", enableRangeProcessing: true)
        : Results.NotFound());

// The analytics events received so far, as sent (for tests).
app.MapGet("/events", () => { lock (events) return JsonResult(new JsonArray(events.Select(e => e.DeepClone()).ToArray())); });

app.Run();

static JsonElement? ParseJson(string? text)
{
    if (string.IsNullOrEmpty(text)) return null;
    using var doc = JsonDocument.Parse(text);
    return Prop(doc.RootElement.Clone());
}

static JsonElement? Prop(JsonElement? e, string? name = null)
{
    if (e is not { } el) return null;
    if (name is not null && (el.ValueKind != JsonValueKind.Object || !el.TryGetProperty(name, out el))) return null;
    return el.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined ? null : el;
}

static string? Str(JsonElement? e, string name) => Prop(e, name) is { ValueKind: JsonValueKind.String } s ? s.GetString() : null;

// The named operations at the top level of a GraphQL document (text inside braces is skipped).
static List<Op> Operations(string query)
{
    var top = new StringBuilder();
    var depth = 0;
    foreach (var ch in query)
    {
        if (ch == '{') depth++;
        else if (ch == '}') depth--;
        else if (depth == 0) top.Append(ch);
    }
    return Regex.Matches(top.ToString(), @"\b(query|mutation|subscription)\s+([_A-Za-z][_0-9A-Za-z]*)")
        .Select(m => new Op(m.Groups[1].Value, m.Groups[2].Value)).ToList();
}

record Op(string Kind, string Name);
