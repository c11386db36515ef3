// Stand-in for the backend servers the desktop program calls, whose real addresses are placeholders that can't be
// had here: the writing API ("CoreServices" client: paraphrase, language detection, translation), the
// sign-in/token service ("TokenManager" client), the spam check ("SpamCheck" client), the GeoIP init call ("GeoIp"
// client) and the analytics HTTP API ("Amplitude" client). The core checker's endpoints are in CoreCheckEndpoints.cs.
// Answers are computed from the request text with plain word-level rules; this is no paraphraser, translator or
// detector. Sign-in is a plain stand-in: any custom token signs in, and premium always answers unpaid.
// Start: dotnet run --project stubs/BackendStandIn -- --urls http://127.0.0.1:5799
// (without --urls it binds 127.0.0.1 on $PORT, else 5799).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using BackendStandIn;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    var port = Environment.GetEnvironmentVariable("PORT") ?? "5799";
    builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
}
var app = builder.Build();
var log = app.Logger;

// ---- Writing API ("CoreServices" client, base .../api/) ----
app.MapPost("/api/paraphraser/single-paraphrase/{mode:int}", async (int mode, HttpRequest request) =>
{
    var body = await ReadJson(request);
    var text = body?["text"]?.GetValue<string>() ?? "";
    var sentence = new JsonObject
    {
        ["sent"] = text,
        ["modelID"] = "standin-paraphraser",
        [$"paras_{mode + 1}"] = new JsonArray(TextRules.Paraphrase(text, mode)
            .Select(alt => (JsonNode)new JsonObject { ["alt"] = alt }).ToArray())
    };
    return Results.Json(new JsonObject { ["data"] = new JsonArray(sentence) });
});

app.MapPost("/api/utils/detect-language", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    var text = body?["Text"]?.GetValue<string>() ?? body?["text"]?.GetValue<string>() ?? "";
    var (language, score) = TextRules.DetectLanguage(text);
    return Results.Json(Envelope(new JsonObject
    {
        ["language"] = language,
        ["score"] = score,
        ["status"] = 200,
        ["languagePreferenceByCountry"] = new JsonArray()
    }));
});

app.MapPost("/api/translator/translate", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    var text = body?["text"]?.GetValue<string>() ?? "";
    var target = body?["targetLang"]?.GetValue<string>() ?? "en";
    var source = body?["sourceLang"]?.GetValue<string>();
    if (string.IsNullOrEmpty(source) || source == "auto")
    {
        source = TextRules.DetectLanguage(text).Language;
    }
    var sentences = TextRules.SplitSentences(text)
        .Select(s => (JsonNode)new JsonObject { ["text"] = s, ["translation"] = TextRules.Translate(s, source, target) })
        .ToArray();
    return Results.Json(Envelope(new JsonObject
    {
        ["translatedSentences"] = new JsonArray(sentences),
        ["modelID"] = "standin-translator",
        ["sourceLang"] = source,
        ["targetLang"] = target,
        ["timedOut"] = false
    }));
});

// ---- Sign-in / token service ("TokenManager" client): plain stand-in, premium answers unpaid ----
var sessions = new ConcurrentDictionary<string, (string UserId, string Email)>();
var idTokens = new ConcurrentDictionary<string, string>();

JsonObject IssueTokens(string userId, string email)
{
    var refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    var idToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    sessions[refreshToken] = (userId, email);
    idTokens[idToken] = email;
    return new JsonObject
    {
        ["idToken"] = idToken, ["refreshToken"] = refreshToken, ["expiresIn"] = 3600,
        ["userId"] = userId, ["email"] = email
    };
}

bool Authorized(HttpRequest request) =>
    request.Headers.Authorization.ToString() is var auth && auth.StartsWith("Bearer ")
    && idTokens.ContainsKey(auth["Bearer ".Length..]);

app.MapPost("/auth/sign-in-with-custom-token", async (HttpRequest request) =>
{
    var token = (await ReadJson(request))?["token"]?.GetValue<string>();
    if (string.IsNullOrEmpty(token))
    {
        return Results.BadRequest(new { error = "INVALID_CUSTOM_TOKEN" });
    }
    // The user follows from the custom token, so the same token always signs in the same user.
    var userId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)))[..12].ToLowerInvariant();
    return Results.Json(IssueTokens(userId, $"user-{userId}@standin.invalid"));
});

app.MapPost("/auth/refresh-token", async (HttpRequest request) =>
{
    var refreshToken = (await ReadJson(request))?["refreshToken"]?.GetValue<string>() ?? "";
    if (!sessions.TryRemove(refreshToken, out var user))
    {
        return Results.BadRequest(new { error = "INVALID_REFRESH_TOKEN" });
    }
    return Results.Json(IssueTokens(user.UserId, user.Email));
});

app.MapGet("/users/premium", (HttpRequest request) =>
    Authorized(request) ? Results.Json(new { isPremium = false }) : Results.Unauthorized());

app.MapGet("/users/privacy-banner", (HttpRequest request) =>
    Authorized(request) ? Results.Json(new { accepted = false }) : Results.Unauthorized());

app.MapPost("/auth/logout", (HttpRequest request) =>
{
    var auth = request.Headers.Authorization.ToString();
    if (auth.StartsWith("Bearer "))
    {
        idTokens.TryRemove(auth["Bearer ".Length..], out _);
    }
    return Results.Ok();
});

// ---- Spam check ("SpamCheck" client): hands out the session cookie the retried request then carries ----
app.MapPost("/api/spam-check", (HttpResponse response) =>
{
    response.Cookies.Append("spam_check", Convert.ToHexString(RandomNumberGenerator.GetBytes(8)));
    return Results.Json(new { passed = true });
});

// ---- GeoIP init ("GeoIp" client): every caller is on this machine, so the country is the GeoIpCountry setting, else US ----
app.MapGet("/webextension/init", (IConfiguration configuration) =>
{
    var country = configuration["GeoIpCountry"] ?? "US";
    return Results.Json(new { geoIpCountry = country, geoIpLanguages = TextRules.LanguagesOfCountry(country) });
});

// ---- Analytics HTTP API ("Amplitude" client) ----
app.MapPost("/2/httpapi", async (HttpRequest request) =>
{
    var body = await ReadJson(request);
    if (body?["events"] is not JsonArray events || string.IsNullOrEmpty(body["api_key"]?.GetValue<string>()))
    {
        return Results.BadRequest(new { code = 400, error = "missing api_key or events" });
    }
    foreach (var e in events)
    {
        log.LogInformation("analytics event {EventType} device {DeviceId}", e?["event_type"], e?["device_id"]);
    }
    return Results.Json(new
    {
        code = 200, events_ingested = events.Count, payload_size_bytes = request.ContentLength ?? 0,
        server_upload_time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
    });
});

app.MapCoreCheck();
app.Run();

static async Task<JsonNode?> ReadJson(HttpRequest request)
{
    try
    {
        return await JsonNode.ParseAsync(request.Body);
    }
    catch (System.Text.Json.JsonException)
    {
        return null;
    }
}

static JsonObject Envelope(JsonNode data) => new()
{
    ["message"] = "Successful request",
    ["traceID"] = Guid.NewGuid().ToString("N")[..16],
    ["code"] = "SUCCESS",
    ["data"] = data,
    ["status"] = 200,
    ["flags"] = new JsonObject { ["sessExT"] = DateTime.UtcNow.AddHours(1).ToString("o") }
};
