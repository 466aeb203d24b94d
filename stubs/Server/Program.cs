// Stands in for the app's backend and its Event Hub, on this machine (127.0.0.1): it issues Event Hub
// tokens, receives the telemetry posted with them and prints each record, and answers CMS values and
// the app version from data.json (or --data PATH).
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
//
// GET  /api/eventhub/token?deviceId=ID   (printed as "token ID until EXPIRY")
//      200 {"authorizationToken":"SharedAccessSignature sr=ID&sig=SIG&se=EXPIRY",
//           "eventHubUrl":"http://HOST/eventhub/ID/messages","expiryTimestamp":EXPIRY (Unix seconds),
//           "sourceId":N,"appName":"..."}; 400 without a device id
// POST /eventhub/ID/messages   header Authorization: the authorizationToken issued for ID
//      body {"Version":"1","CorrelationId":"...","Telemetry":[{record},...]}
//      201, each record printed as one line "telemetry ID {record}"; 401 for a missing, unknown
//      (not signed for ID) or expired token; 400 for a body without a Telemetry array
// GET  /api/cms?key=KEY   200 {"key":"KEY","value":"..."}; 404 for an unknown key
// GET  /api/appversion    200 {"version_ios":"...","version_android":"..."}
// data.json (// comments allowed): {"signingKey":"...","tokenLifetimeMinutes":N,"sourceId":N,"appName":"...",
//             "appVersion":{"version_ios":"...","version_android":"..."},"cms":{"KEY":"VALUE",...}}
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var data = JsonNode.Parse(File.ReadAllText(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")),
    documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
var signingKey = Encoding.UTF8.GetBytes((string)data["signingKey"]);

// A token is the device id and its expiry signed with the key, so it outlives a restart of the server.
string Sign(string deviceId, long expiry) =>
    Convert.ToBase64String(HMACSHA256.HashData(signingKey, Encoding.UTF8.GetBytes(deviceId + "\n" + expiry)));

app.MapGet("/api/eventhub/token", (string deviceId, HttpRequest request) =>
{
    if (string.IsNullOrEmpty(deviceId))
    {
        return Results.BadRequest();
    }
    var expiry = DateTimeOffset.UtcNow.AddMinutes((double)data["tokenLifetimeMinutes"]).ToUnixTimeSeconds();
    var device = Uri.EscapeDataString(deviceId);
    Console.WriteLine($"token {deviceId} until {DateTimeOffset.FromUnixTimeSeconds(expiry):u}");
    return Results.Json(new
    {
        authorizationToken = $"SharedAccessSignature sr={device}&sig={Uri.EscapeDataString(Sign(deviceId, expiry))}&se={expiry}",
        eventHubUrl = $"{request.Scheme}://{request.Host}/eventhub/{device}/messages",
        expiryTimestamp = expiry,
        sourceId = (int)data["sourceId"],
        appName = (string)data["appName"]
    });
});

app.MapPost("/eventhub/{deviceId}/messages", (string deviceId, HttpRequest request, JsonObject body) =>
{
    var token = HttpUtility.ParseQueryString(request.Headers.Authorization.ToString().Replace("SharedAccessSignature ", ""));
    if (!long.TryParse(token["se"], out var expiry) || expiry <= DateTimeOffset.UtcNow.ToUnixTimeSeconds() || token["sig"] != Sign(deviceId, expiry))
    {
        return Results.Unauthorized();
    }
    if (body["Telemetry"] is not JsonArray records)
    {
        return Results.BadRequest();
    }
    foreach (var record in records)
    {
        Console.WriteLine($"telemetry {deviceId} {record?.ToJsonString()}");
    }
    return Results.StatusCode(StatusCodes.Status201Created);
});

app.MapGet("/api/cms", (string key) =>
    data["cms"][key ?? ""] is JsonNode value ? Results.Json(new { key, value = (string)value }) : Results.NotFound());

app.MapGet("/api/appversion", () => Results.Json(data["appVersion"]));

app.Run();
