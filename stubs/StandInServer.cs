// STAND-IN for the VisuPress WebAPI server, which can't be had here: a small ASP.NET Core app that
// answers VisuPressWebAPIClient's routes under /api and keeps users, customers and records in memory.
// It is not the product. Start: dotnet run --project stubs -- --urls http://127.0.0.1:5080 --user admin:secret
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Channels;

public static class StandInServer
{
    class StoredRecord
    {
        public byte[] File, Report;
        public ConcurrentDictionary<string, StoredRecord> Children = new();
    }

    class StoredCustomer
    {
        public JsonObject MasterData;
        public byte[] Image;
        public ConcurrentDictionary<string, StoredRecord> Records = new();
    }

    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        var users = new ConcurrentDictionary<string, JsonObject>();
        var tokens = new ConcurrentDictionary<string, bool>();
        var customers = new ConcurrentDictionary<string, StoredCustomer>();
        var subscribers = new ConcurrentDictionary<string, Channel<string>>();
        long lastCleanUp = -1;

        if (app.Configuration["user"]?.Split(':', 2) is [var account, var password])
            users[account] = new JsonObject { ["AccountId"] = account, ["Password"] = password };
        app.Lifetime.ApplicationStopping.Register(() =>
        {
            foreach (var subscriber in subscribers.Values) subscriber.Writer.TryComplete();
        });

        var api = app.MapGroup("/api");
        api.MapMethods("", new[] { "HEAD" }, () => Results.Ok());
        api.MapPost("auth/login", (JsonObject user) =>
        {
            if (!users.TryGetValue(Text(user, "AccountId"), out var stored) || Text(stored, "Password") != Text(user, "Password"))
                return Results.Unauthorized();
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Text(token);
        });

        var secured = api.MapGroup("").AddEndpointFilter(async (context, next) =>
        {
            var authorization = context.HttpContext.Request.Headers.Authorization.ToString();
            return authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization.Substring(7))
                ? await next(context) : Results.Unauthorized();
        });

        // Users
        secured.MapGet("auth/userlist", () => Results.Json(users.Values.ToArray()));
        secured.MapPost("auth/adduser", (JsonObject user) =>
            users.TryAdd(Text(user, "AccountId"), user) ? Results.Ok() : Results.Conflict());
        secured.MapPut("auth/updateuser", (JsonObject user) =>
        {
            if (!users.ContainsKey(Text(user, "AccountId"))) return Results.NotFound();
            users[Text(user, "AccountId")] = user;
            return Results.Ok();
        });
        secured.MapGet("auth/userdata/{accountId}", (string accountId) =>
            users.TryGetValue(accountId, out var user) ? Results.Json(user) : Results.NotFound());
        secured.MapDelete("auth/deleteuserdata/{accountId}", (string accountId) =>
            users.TryRemove(accountId, out _) ? Results.Ok() : Results.NotFound());

        // Customers' master data and image
        secured.MapGet("customers", () => Results.Json(customers.Values.Select(c => c.MasterData).ToArray()));
        secured.MapGet("customers/{id}/masterdata", (string id) =>
            customers.TryGetValue(id, out var c) ? Results.Json(c.MasterData) : Results.NotFound());
        secured.MapPost("customers/{id}/masterdata", (string id, JsonObject masterData) =>
        {
            customers.GetOrAdd(id, _ => new StoredCustomer()).MasterData = masterData;
            return Results.Ok();
        });
        secured.MapGet("customers/{id}/masterdata/info", (string id) =>
            customers.TryGetValue(id, out var c)
                ? Results.Json(new JsonObject { ["Id"] = id, ["Name"] = Text(c.MasterData, "Name") })
                : Results.NotFound());
        secured.MapDelete("customers/{id}", (string id) =>
            customers.TryRemove(id, out _) ? Results.Ok() : Results.NotFound());
        secured.MapGet("customers/{id}/image", (string id) =>
            customers.TryGetValue(id, out var c) && c.Image != null ? Results.Bytes(c.Image, "image/png") : Results.NotFound());
        secured.MapPut("customers/{id}/image", async (string id, HttpContext http) =>
        {
            if (!customers.TryGetValue(id, out var c)) return Results.NotFound();
            var image = await ReadFileAsync(http, "imageFile");
            if (image == null) return Results.BadRequest();
            c.Image = image.Value.Content;
            return Results.Ok();
        });
        secured.MapDelete("customers/{id}/image", (string id) =>
        {
            if (!customers.TryGetValue(id, out var c) || c.Image == null) return Results.NotFound();
            c.Image = null;
            return Results.Ok();
        });

        // Measuring data records and their child records
        MapRecords(secured, "customers/{id}/records", http =>
            customers.TryGetValue((string)http.GetRouteValue("id"), out var c) ? c.Records : null);
        Func<HttpContext, ConcurrentDictionary<string, StoredRecord>> childrenOf = http =>
            customers.TryGetValue((string)http.GetRouteValue("id"), out var c)
            && c.Records.TryGetValue((string)http.GetRouteValue("pid"), out var parent) ? parent.Children : null;
        MapRecords(secured, "customers/{id}/records/{pid}/childrecords", childrenOf);
        secured.MapDelete("customers/{id}/records/{pid}/childrecords", (HttpContext http) =>
        {
            var children = childrenOf(http);
            if (children == null) return Results.NotFound();
            children.Clear();
            return Results.Ok();
        });

        // Functions
        secured.MapGet("functions/{guid}/subscribe", async (string guid, HttpContext http) =>
        {
            var channel = Channel.CreateUnbounded<string>();
            if (subscribers.TryRemove(guid, out var previous)) previous.Writer.TryComplete();
            subscribers[guid] = channel;
            http.Response.ContentType = "application/json";
            await http.Response.StartAsync();
            try
            {
                await foreach (var line in channel.Reader.ReadAllAsync(http.RequestAborted))
                {
                    await http.Response.WriteAsync(line + "\n");
                    await http.Response.Body.FlushAsync();
                }
            }
            catch (OperationCanceledException) { }
            subscribers.TryRemove(new KeyValuePair<string, Channel<string>>(guid, channel));
        });
        secured.MapGet("functions/{guid}/unsubscribe", (string guid) =>
        {
            if (subscribers.TryRemove(guid, out var channel)) channel.Writer.TryComplete();
            return Results.Ok();
        });
        secured.MapGet("functions/shutdown_for_service", (HttpContext http) =>
        {
            foreach (var subscriber in subscribers.Values)
                subscriber.Writer.TryWrite("{\"FunctionName\":\"shutdown_for_service\"}");
            http.Response.OnCompleted(() => { app.Lifetime.StopApplication(); return Task.CompletedTask; });
            return Results.Ok();
        });
        secured.MapDelete("functions/dbcleanup", () =>
        {
            Interlocked.Exchange(ref lastCleanUp, Environment.TickCount);
            return Results.Ok();
        });
        secured.MapGet("functions/dbcleanup_setting", () => Results.Json(Interlocked.Read(ref lastCleanUp)));
        secured.MapDelete("functions/dbdelete", () =>
        {
            customers.Clear();
            return Results.Ok();
        });
        return app;
    }

    static void MapRecords(RouteGroupBuilder secured, string prefix,
                           Func<HttpContext, ConcurrentDictionary<string, StoredRecord>> recordsOf)
    {
        secured.MapGet(prefix, (HttpContext http) => recordsOf(http) is { } records
            ? Results.Json(records.Keys.Select(rid => new JsonObject { ["RecordId"] = rid }).ToArray())
            : Results.NotFound());
        secured.MapPut(prefix, async (HttpContext http) =>
        {
            var records = recordsOf(http);
            if (records == null) return Results.NotFound();
            var file = await ReadFileAsync(http, "recordFile");
            if (file == null) return Results.BadRequest();
            records.GetOrAdd(Path.GetFileNameWithoutExtension(file.Value.Name), _ => new StoredRecord()).File = file.Value.Content;
            return Results.Ok();
        });
        secured.MapGet(prefix + "/{rid}", (string rid, HttpContext http) =>
            Find(http, rid) is { } record ? Results.Bytes(record.File, "application/octet-stream") : Results.NotFound());
        secured.MapDelete(prefix + "/{rid}", (string rid, HttpContext http) =>
            recordsOf(http) is { } records && records.TryRemove(rid, out _) ? Results.Ok() : Results.NotFound());
        secured.MapGet(prefix + "/{rid}/info", (string rid, HttpContext http) =>
            Find(http, rid) != null ? Results.Json(new JsonObject { ["RecordId"] = rid }) : Results.NotFound());
        secured.MapPut(prefix + "/{rid}/pdfreport", async (string rid, HttpContext http) =>
        {
            var record = Find(http, rid);
            if (record == null) return Results.NotFound();
            var file = await ReadFileAsync(http, "reportFile");
            if (file == null) return Results.BadRequest();
            record.Report = file.Value.Content;
            return Results.Ok();
        });
        secured.MapGet(prefix + "/{rid}/pdfreport", (string rid, HttpContext http) =>
            Find(http, rid) is { Report: not null } record ? Results.Bytes(record.Report, "application/pdf") : Results.NotFound());
        secured.MapDelete(prefix + "/{rid}/pdfreport", (string rid, HttpContext http) =>
        {
            if (Find(http, rid) is not { Report: not null } record) return Results.NotFound();
            record.Report = null;
            return Results.Ok();
        });

        StoredRecord Find(HttpContext http, string rid) =>
            recordsOf(http) is { } records && records.TryGetValue(rid, out var record) ? record : null;
    }

    static async Task<(string Name, byte[] Content)?> ReadFileAsync(HttpContext http, string field)
    {
        if (!http.Request.HasFormContentType) return null;
        var file = (await http.Request.ReadFormAsync()).Files[field];
        if (file == null) return null;
        using var content = new MemoryStream();
        await file.CopyToAsync(content);
        return (file.FileName, content.ToArray());
    }

    static string Text(JsonNode node, string key) => node?[key]?.ToString() ?? "";
}
