/*
 * Stand-in for the company server, for local runs and tests of the desktop agent. It serves the calls the agent
 * makes and does their work for real over one seed file (tenants, users, desktop tokens, tracker settings, projects,
 * news alerts) and a data folder that keeps what the agent uploads. Nothing here is the real server.
 *   dotnet run -- --urls http://localhost:5055 [--seed <file>] [--data <dir>]
 * Config keys: Seed (default: seed.json next to this project), DataDir (default: ./stub-data under the current
 * directory), CryptoKey / CryptoVector (used when a request carries no X-VF-ENC-CRYPTO header; default: the agent's).
 * Admin part (the web admin's side): POST /admin/push/{method}, /admin/settings/{tenancy}, /admin/projects/{tenancy},
 * /admin/appcast?version=X.
 */
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.AddSignalR();
var cfg = builder.Configuration;

var projectDir = typeof(Seed).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "ProjectDir")?.Value ?? "";
var seedPath = Path.GetFullPath(cfg["Seed"] ?? new[] { Path.Combine(projectDir, "seed.json"), Path.Combine(AppContext.BaseDirectory, "seed.json") }
    .FirstOrDefault(File.Exists) ?? "seed.json");
var store = new Store(Path.GetFullPath(cfg["Data"] ?? cfg["DataDir"] ?? "stub-data"),
    JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), Store.Read) ?? throw new InvalidOperationException("empty seed"));
var defaultCrypto = (Key: Encoding.UTF8.GetBytes(cfg["CryptoKey"] ?? "Vf7kQ2mZ9pL4tX8wR3nB6yH1sD5gJ0cE"),
                     IV: Encoding.UTF8.GetBytes(cfg["CryptoVector"] ?? "aK4nW8qZ2rT6yU1m"));
var gate = store.Gate;
Console.WriteLine($"Stand-in server: seed {seedPath}, data {store.Dir}");

var app = builder.Build();

// One console line per request: method, path, status, user id.
app.Use(async (c, next) =>
{
    try { await next(); }
    finally { Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Path} -> {c.Response.StatusCode} user={(c.Items["user"] as User)?.Profile.UserId.ToString() ?? "-"}"); }
});

// ---- sign-in (anonymous) ----
app.MapPost("/api/TokenAuth/DesktopAuthenticate", (HttpContext c, LoginBody b) =>
{
    var name = b.UserNameOrEmailAddress?.Trim() ?? "";
    // The tenancy name arrives encrypted as "<tenancy>#<guid>#<ticks>"; plain text is accepted too.
    var tenancy = string.IsNullOrWhiteSpace(b.TenancyName) ? null
        : (Decrypt(b.TenancyName, CryptoOf(c)) ?? Decrypt(b.TenancyName, defaultCrypto) ?? b.TenancyName).Split('#')[0].Trim();
    List<User> found;
    lock (gate)
        found = store.Seed.Users.Where(u => name != "" && (Eq(u.UserName, name) || Eq(u.Profile.EmailAddress, name))
                                            && (tenancy is null || Eq(u.Profile.TenancyName, tenancy))).ToList();
    if (tenancy is null && found.Select(u => u.Profile.TenancyName?.ToLowerInvariant()).Distinct().Count() > 1)
        return Ok(new AuthResult { RequiresTenancySelection = true });
    var user = found.FirstOrDefault(u => u.Password == b.Password);
    return user is null ? Unauthorized() : Ok(SignIn(c, user));
});

app.MapPost("/api/TokenAuth/LoginWithDesktopAuthToken", (HttpContext c, TokenBody b) =>
    UserOfToken(b.Token?.Trim()) is { } u ? Ok(SignIn(c, u)) : Unauthorized());

// Token-file sign-in at start: also tells the agent this server's root as its company API URL.
app.MapPost("/api/TokenAuth/LoginWithTenantSecretKey", (HttpContext c, SecretKeyBody b) =>
{
    var u = UserOfToken(b.AuthToken?.Trim());
    if (u is null || (!string.IsNullOrEmpty(b.CompanyToken) && b.CompanyToken != store.TenantOf(u).CompanyToken)) return Unauthorized();
    var r = SignIn(c, u);
    return Ok(new { r.UserId, r.DesktopAuthToken, ApiUrl = $"{c.Request.Scheme}://{c.Request.Host}" });
});

// Issued tokens stay valid: the agent keeps sending its first token until it restarts.
app.MapMethods("/api/TokenAuth/DesktopLogout", ["GET", "POST"], () => Ok(null));

// ---- authorized calls: VF-API-KEY = "<token>#VF-TRK#<machine>#VF-TRK#<version>" ----
var api = app.MapGroup("/api/services/app").AddEndpointFilter(async (ctx, next) =>
{
    var c = ctx.HttpContext;
    var key = c.Request.Headers["VF-API-KEY"].ToString();
    var i = key.IndexOf("#VF-TRK#", StringComparison.Ordinal);
    var token = (i >= 0 ? key[..i] : key).Trim();
    if (UserOfToken(token) is not { } u) return Unauthorized();
    c.Items["user"] = u;
    c.Items["token"] = token;
    return await next(ctx);
});

Func<HttpContext, IResult> settings = c =>
{
    lock (gate) return Ok(store.TenantOf(U(c)).Settings with { CurrentUserProfile = ProfileOf(c) });
};
foreach (var p in new[] { "desktoptenantsettings/getall", "desktoptenantsettings/gettrackersettings", "desktoplitetenantsettings/gettrackersettings" })
    api.MapGet(p, settings);

api.MapGet("desktopprojects/getprojectdetails", (HttpContext c) => { lock (gate) return Ok(store.TenantOf(U(c)).Projects.ToList()); });

api.MapGet("DesktopProfile/GetCurrentUserProfileForEdit", (HttpContext c) => Ok(ProfileOf(c)));

api.MapGet("DesktopNewsAlerts/GetUnreadNewsAlerts", (HttpContext c) =>
{
    lock (gate)
    {
        var u = U(c);
        var read = store.ReadMarks.GetValueOrDefault(u.Profile.UserId) ?? [];
        var items = store.TenantOf(u).NewsAlerts
            .Where(a => !read.Contains(a.Id) && (a.ValidTill is null || a.ValidTill > DateTime.Now))
            .OrderByDescending(a => a.Id).Select(a => new { NewsAlert = a with { IsRead = false } }).ToList();
        return Ok(new { TotalCount = items.Count, Items = items });
    }
});

api.MapPost("DesktopNewsAlerts/MarkNewsAlertsAsRead", async (HttpContext c) =>
{
    if ((await Body(c))?["newsAlertIds"] is not JsonArray ids) return BadRequest("newsAlertIds missing or body not decryptable");
    lock (gate)
    {
        var id = U(c).Profile.UserId;
        var set = store.ReadMarks.TryGetValue(id, out var s) ? s : store.ReadMarks[id] = [];
        foreach (var n in ids) if (Num(n) is { } alertId) set.Add((int)alertId);
        store.Save("newsalerts-read.json", store.ReadMarks);
    }
    return Ok(null);
});

api.MapGet("desktoptrackeractivitylog/getappsdata", (HttpContext c) =>
{
    lock (gate)
    {
        var u = U(c);
        var list = store.TenantOf(u).Apps.ToList();
        var next = list.Select(a => long.TryParse(a.Value, out var v) ? v : 0).DefaultIfEmpty(0).Max();
        foreach (var name in (store.Apps.GetValueOrDefault(u.Profile.UserId)?.Keys.ToList() ?? []).Order())
            if (!list.Any(a => Eq(a.Name, name))) list.Add(new NameValue(name, (++next).ToString()));
        return Ok(list);
    }
});

Func<HttpContext, Task<IResult>> installedApps = async c =>
{
    if (await Body(c) is not JsonObject b) return BadRequest("body not decryptable");
    lock (gate)
    {
        var id = U(c).Profile.UserId;
        var apps = store.Apps.TryGetValue(id, out var a) ? a : store.Apps[id] = new(StringComparer.OrdinalIgnoreCase);
        foreach (var n in b["apps"] as JsonArray ?? new JsonArray())
        {
            if (n is not JsonObject app || Str(app["name"]) is not { Length: > 0 } name) continue;
            if (app["isUninstalled"] is JsonValue v && v.TryGetValue<bool>(out var gone) && gone) apps.Remove(name);
            else apps[name] = app.DeepClone();
        }
        store.Save($"installedapps/{id}.json", apps);
        Console.WriteLine($"  installed apps of user {id}: {apps.Count}");
    }
    return Ok(null);
};
api.MapPost("desktoptrackeractivitylog/PostInstalledApps", installedApps);
api.MapPost("desktoplitetrackeractivitylog/PostInstalledApps", installedApps);

api.MapPost("DesktopUserAttentivenessLog/Create", async (HttpContext c) =>
{
    if (await Body(c) is not JsonObject b) return BadRequest("body not decryptable");
    b["receivedAt"] = DateTime.Now;
    lock (gate) store.Append($"attentiveness/{U(c).Profile.UserId}.json", b);
    return Ok(null);
});

Func<HttpContext, Task<IResult>> systemInfo = async c =>
{
    if (await Body(c) is not JsonObject b) return BadRequest("body not decryptable");
    b["receivedAt"] = DateTime.Now;
    lock (gate) store.Save($"systeminfo/{U(c).Profile.UserId}.json", b);
    return Ok(null);
};
api.MapPost("desktoptrackeractivitylog/CreateUserSystemInformationData", systemInfo);
api.MapPost("desktoplitetrackeractivitylog/CreateUserSystemInformationData", systemInfo);

// A batch of tracker logs: each item accepted when it names a file and belongs to the signed-in user.
Func<HttpContext, Task<IResult>> batch = async c =>
{
    if (await Body(c) is not JsonArray items) return BadRequest("body not a decryptable JSON array");
    var id = U(c).Profile.UserId;
    var dir = Path.Combine(store.Dir, "trackerlogs", id.ToString());
    var results = new List<BatchItem>();
    foreach (var n in items)
    {
        var o = n as JsonObject;
        var fileName = Str(o?["fileName"]);
        var ok = o is not null && !string.IsNullOrWhiteSpace(fileName) && fileName == Path.GetFileName(fileName)
                 && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && Num(o["userId"]) == id;
        byte[]? bytes = null;
        if (ok && Str(o!["fileBytes"]) is { Length: > 0 } b64)
            try { bytes = Convert.FromBase64String(b64); } catch (FormatException) { ok = false; }
        if (ok)
        {
            o!.Remove("fileBytes");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, fileName + ".json"), o.ToJsonString(Store.Write));
            if (bytes is not null) File.WriteAllBytes(Path.Combine(dir, fileName + ".png"), bytes);
        }
        results.Add(new BatchItem(fileName, ok));
    }
    Console.WriteLine($"  tracker logs of user {id}: {results.Count(r => r.IsSuccess)} of {results.Count} accepted");
    return Ok(results);
};
api.MapPost("desktoptrackeractivitylog/batchcreatetrackerdata", batch);
api.MapPost("desktoplitetrackeractivitylog/batchcreatetrackerdata", batch);

// ---- SignalR hub and the web admin's part ----
app.MapHub<AgentHub>("/signalr-chat");

string[] pushes = ["NewsAlertMessageFromWeb", "SystemConfigSyncRequestFromWeb", "SettingSyncRequestFromWeb", "ProjectListSyncRequestFromWeb"];
// Body: JSON array of the positional arguments, e.g. [7,"Title","Text",[101]] for NewsAlertMessageFromWeb.
app.MapPost("/admin/push/{method}", async (string method, JsonElement body, IHubContext<AgentHub> hub) =>
{
    var m = pushes.FirstOrDefault(p => Eq(p, method));
    if (m is null || body.ValueKind != JsonValueKind.Array) return Results.BadRequest($"method one of {string.Join(", ", pushes)}; body a JSON array");
    var args = body.EnumerateArray().Select(Plain).ToArray();
    if (m == pushes[0])
    {
        if (args.Length != 4 || args[3] is not List<object?> userIds) return Results.BadRequest("expected [newsAlertId, title, description, [userIds]]");
        var alert = new NewsAlert { Id = Convert.ToInt32(args[0]), Title = args[1] as string ?? "", Description = args[2] as string,
                                    PublishedOn = DateTime.Now, ValidTill = DateTime.Now.AddDays(30) };
        lock (gate)
            foreach (var u in store.Seed.Users.Where(u => userIds.Any(x => Convert.ToInt64(x) == u.Profile.UserId)))
            {
                var t = store.TenantOf(u);
                t.NewsAlerts.RemoveAll(a => a.Id == alert.Id);
                t.NewsAlerts.Add(alert);
                store.ReadMarks.GetValueOrDefault(u.Profile.UserId)?.Remove(alert.Id);
            }
    }
    await hub.Clients.All.SendCoreAsync(m, args);
    return Results.Ok(new { Sent = m, Arguments = args });
});

app.MapPost("/admin/settings/{tenancyName}", (string tenancyName, JsonObject body) =>
{
    lock (gate)
    {
        if (store.Tenant(tenancyName) is not { } t) return Results.NotFound();
        var merged = Merge(JsonSerializer.SerializeToNode(t.Settings)!.AsObject(), body);
        try { t.Settings = merged.Deserialize<Settings>(Store.Read)!; }
        catch (JsonException e) { return Results.BadRequest(e.Message); }
        return Results.Ok(t.Settings);
    }
});

app.MapPost("/admin/projects/{tenancyName}", (string tenancyName, Project project) =>
{
    lock (gate)
    {
        if (store.Tenant(tenancyName) is not { } t) return Results.NotFound();
        if (project.Id == 0) project = project with { Id = t.Projects.Select(p => p.Id).DefaultIfEmpty(0).Max() + 1 };
        t.Projects.RemoveAll(p => p.Id == project.Id);
        t.Projects.Add(project);
        return Results.Ok(t.Projects);
    }
});

app.MapPost("/admin/appcast", (string version) => { lock (gate) store.Seed.AppcastVersion = version; return Results.Ok(new { Version = version }); });

// ---- internet check, public-address lookup and update feed ----
app.MapMethods("/generate_204", ["GET", "HEAD"], () => Results.NoContent());
app.MapGet("/ip", (HttpContext c) => Results.Json(new { ip = c.Connection.RemoteIpAddress?.ToString() }));

app.MapGet("/appcast.xml", (HttpContext c) =>
{
    string v;
    lock (gate) v = SecurityElement.Escape(store.Seed.AppcastVersion);
    var root = $"{c.Request.Scheme}://{c.Request.Host}";
    var xml = $"""
        <?xml version="1.0" encoding="utf-8"?>
        <rss version="2.0" xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle">
          <channel>
            <title>Desktop agent updates</title>
            <link>{root}/appcast.xml</link>
            <item>
              <title>Version {v}</title>
              <pubDate>{DateTime.UtcNow:R}</pubDate>
              <sparkle:version>{v}</sparkle:version>
              <sparkle:shortVersionString>{v}</sparkle:shortVersionString>
              <enclosure url="{root}/download/agent-{v}-linux.tar.gz" sparkle:version="{v}" sparkle:shortVersionString="{v}" sparkle:os="linux" length="0" type="application/octet-stream" />
            </item>
          </channel>
        </rss>
        """;
    return Results.Text(xml, "application/xml", Encoding.UTF8);
});

app.Run();

// ---- helpers ----
static bool Eq(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
static IResult Ok(object? result) => Results.Json(new Wrapper(result));
static IResult Unauthorized() => Results.Json(new Wrapper(null, false, "Unauthorized", true), statusCode: 401);
static IResult BadRequest(string error) => Results.Json(new Wrapper(null, false, error), statusCode: 400);
static User U(HttpContext c) => (User)c.Items["user"]!;
static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
static long? Num(JsonNode? n) => n is JsonValue v && v.TryGetValue<long>(out var l) ? l : null;

static object? Plain(JsonElement e) => e.ValueKind switch
{
    JsonValueKind.Array => e.EnumerateArray().Select(Plain).ToList(),
    JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Plain(p.Value)),
    JsonValueKind.String => e.GetString(),
    JsonValueKind.Number => e.TryGetInt64(out var l) ? l : (object)e.GetDouble(),
    JsonValueKind.True => true,
    JsonValueKind.False => false,
    _ => null,
};

static JsonObject Merge(JsonObject into, JsonObject from)
{
    foreach (var (k, v) in from.ToList())
    {
        var key = into.Select(p => p.Key).FirstOrDefault(x => Eq(x, k)) ?? k;
        if (into[key] is JsonObject a && v is JsonObject b) Merge(a, b);
        else into[key] = v?.DeepClone();
    }
    return into;
}

// X-VF-ENC-CRYPTO = base64(UTF8(vector + ":" + key)), split on the first ':'.
(byte[] Key, byte[] IV) CryptoOf(HttpContext c)
{
    try
    {
        var text = Encoding.UTF8.GetString(Convert.FromBase64String(c.Request.Headers["X-VF-ENC-CRYPTO"].ToString()));
        var i = text.IndexOf(':');
        if (i > 0) return (Encoding.UTF8.GetBytes(text[(i + 1)..]), Encoding.UTF8.GetBytes(text[..i]));
    }
    catch (FormatException) { }
    return defaultCrypto;
}

static string? Decrypt(string base64, (byte[] Key, byte[] IV) k)
{
    try
    {
        using var aes = Aes.Create();
        aes.Key = k.Key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(base64), k.IV, PaddingMode.PKCS7));
    }
    catch (Exception e) when (e is FormatException or CryptographicException or ArgumentException) { return null; }
}

// Body {"encryptedData":"<base64 AES-CBC>"} → the decrypted JSON (camelCase, read case-insensitively), or null.
async Task<JsonNode?> Body(HttpContext c)
{
    try
    {
        var envelope = await JsonNode.ParseAsync(c.Request.Body, Store.NodeOptions);
        var plain = Str(envelope?["encryptedData"]) is { } data ? Decrypt(data, CryptoOf(c)) : null;
        return plain is null ? null : JsonNode.Parse(plain, Store.NodeOptions);
    }
    catch (JsonException) { return null; }
}

User? UserOfToken(string? token)
{
    lock (gate) return !string.IsNullOrEmpty(token) && store.Tokens.TryGetValue(token, out var id) ? store.User(id) : null;
}

AuthResult SignIn(HttpContext c, User u)
{
    c.Items["user"] = u;
    return new AuthResult { UserId = u.Profile.UserId, DesktopAuthToken = store.Issue(u), UserName = u.UserName };
}

Profile ProfileOf(HttpContext c) => U(c).Profile with { DesktopAuthToken = c.Items["token"] as string, AppLogo = U(c).Profile.AppLogo ?? "" };

// ---- state: the seed in memory, plus what the agent uploads, kept under the data folder ----
class Store
{
    public static readonly JsonSerializerOptions Read = new(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
    public static readonly JsonSerializerOptions Write = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };
    public readonly object Gate = new();
    public readonly string Dir;
    public readonly Seed Seed;
    public readonly Dictionary<string, long> Tokens = new();                 // desktop token → user id (seeded and issued)
    public readonly Dictionary<string, long> Issued;                         // issued ones, kept in tokens.json
    public readonly Dictionary<long, HashSet<int>> ReadMarks;                // user id → news alerts marked read
    public readonly Dictionary<long, Dictionary<string, JsonNode?>> Apps = new(); // user id → installed apps by name

    public Store(string dir, Seed seed)
    {
        Dir = dir;
        Seed = seed;
        foreach (var u in seed.Users)
        {
            if (Tenant(u.Profile.TenancyName) is null) throw new InvalidOperationException($"seed: user {u.UserName} names unknown tenancy {u.Profile.TenancyName}");
            foreach (var t in u.DesktopTokens) Tokens[t] = u.Profile.UserId;
        }
        Issued = Load<Dictionary<string, long>>("tokens.json") ?? new();
        foreach (var (t, id) in Issued) Tokens.TryAdd(t, id);
        ReadMarks = Load<Dictionary<long, HashSet<int>>>("newsalerts-read.json") ?? new();
        var appsDir = Path.Combine(Dir, "installedapps");
        foreach (var f in Directory.Exists(appsDir) ? Directory.GetFiles(appsDir, "*.json") : [])
            if (long.TryParse(Path.GetFileNameWithoutExtension(f), out var id))
                Apps[id] = new(Load<Dictionary<string, JsonNode?>>(Path.Combine("installedapps", Path.GetFileName(f))) ?? new(), StringComparer.OrdinalIgnoreCase);
    }

    public Tenant? Tenant(string? name) => Seed.Tenants.FirstOrDefault(t => string.Equals(t.TenancyName, name, StringComparison.OrdinalIgnoreCase));
    public Tenant TenantOf(User u) => Tenant(u.Profile.TenancyName)!;
    public User? User(long id) => Seed.Users.FirstOrDefault(u => u.Profile.UserId == id);

    public string Issue(User u)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
        lock (Gate)
        {
            Tokens[token] = Issued[token] = u.Profile.UserId;
            Save("tokens.json", Issued);
        }
        return token;
    }

    public void Save(string relative, object value)
    {
        var path = Path.Combine(Dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(value, Write));
    }

    public void Append(string relative, JsonNode item)
    {
        var list = Load<JsonArray>(relative) ?? new JsonArray();
        list.Add(item.DeepClone());
        Save(relative, list);
    }

    T? Load<T>(string relative) where T : class
    {
        var path = Path.Combine(Dir, relative);
        return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Read) : null;
    }
}

class AgentHub : Hub;

record Wrapper(object? Result, bool Success = true, string? Error = null, bool UnAuthorizedRequest = false, bool Abp = true);
record LoginBody(string? UserNameOrEmailAddress, string? Password, string? TenancyName);
record TokenBody(string? Token);
record SecretKeyBody(string? AuthToken, string? CompanyToken, string? MachineName);
record BatchItem(string? FileName, bool IsSuccess);
record NameValue(string Name, string Value);

record AuthResult
{
    public long UserId { get; init; }
    public string? DesktopAuthToken { get; init; }
    public string? UserName { get; init; }
    public bool RequiresTenancySelection { get; init; }
    public bool ShouldResetPassword { get; init; }
}

record Seed
{
    public string AppcastVersion { get; set; } = "1.0.0";
    public List<Tenant> Tenants { get; init; } = [];
    public List<User> Users { get; init; } = [];
}

record Tenant
{
    public string TenancyName { get; init; } = "";
    public string CompanyToken { get; init; } = "";
    public Settings Settings { get; set; } = new();
    public List<Project> Projects { get; init; } = [];
    public List<NewsAlert> NewsAlerts { get; init; } = [];
    public List<NameValue> Apps { get; init; } = [];   // getappsdata list; the user's installed apps are added after it
}

record User
{
    public string UserName { get; init; } = "";
    public string Password { get; init; } = "";
    public List<string> DesktopTokens { get; init; } = [];
    public Profile Profile { get; init; } = new();
}

// Field names as the agent's UserProfileDetailsDto; DesktopAuthToken is filled with the token of the request.
record Profile
{
    public long UserId { get; init; }
    public string? Name { get; init; }
    public string? Surname { get; init; }
    public string? EmailAddress { get; init; }
    public string? PhoneNumber { get; init; }
    public string? Timezone { get; init; }
    public string? TenancyName { get; init; }
    public string? ShiftStartTime { get; init; }
    public string? ShiftEndTime { get; init; }
    public string? AppLogo { get; init; }
    public string? DesktopAuthToken { get; init; }
}

// As the agent's TrackerSettingsDto; enums are numbers.
record Settings
{
    public int TimeInterval { get; init; } = 5;
    public int ImageQuality { get; init; } = 50;
    public int TakeScreenshotFrom { get; init; }
    public int IdleTime { get; init; } = 5;
    public bool ShowScreenshotPopup { get; init; }
    public int ActivityPopupTime { get; init; }
    public bool RunOnStartup { get; init; }
    public bool IsPrivateIdle { get; init; }
    public bool IsMeetingIdle { get; init; }
    public bool IsZeroClick { get; init; }
    public string? LastSyncTime { get; init; }
    public Attentiveness UserAttentivenessSettings { get; init; } = new();
    public Dictionary<string, bool> GrantedPermissions { get; init; } = [];
    public Profile? CurrentUserProfile { get; init; }
}

record Attentiveness
{
    public bool IsUserAttentivenessEnabled { get; init; }
    public int DisappearQuestionPopupTime { get; init; } = 30;
    public int ShowQuestionPopupCount { get; init; } = 1;
    public int UserShiftHours { get; init; } = 8;
    public int QuestionType { get; init; } = 10;
}

record Project
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? Description { get; init; }
    public DateTime? StartDate { get; init; }
    public DateTime? EndDate { get; init; }
    public double TotalTime { get; init; }
    public string? Status { get; init; }
}

record NewsAlert
{
    public int Id { get; init; }
    public string Title { get; init; } = "";
    public string? Description { get; init; }
    public bool? IsRead { get; init; }
    public DateTime? PublishedOn { get; init; }
    public DateTime? ValidTill { get; init; }
}
