// Plain stand-in for the backend service at server.url (Main/src/Resources/Lang.xaml,
// http://localhost:8086). The real service checks accounts, runs the client's SQL on the
// company's Oracle database and serves several hundred business routes; none of that can be had
// here. This stand-in only lets the program start and log in: POST /user/login checks the account
// and password against users.json beside it, POST /data answers an empty table, and every other
// POST answers a plain success. It listens on 127.0.0.1:8086 only, or on the --urls given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:8086");
}
// One console line per request is written below; the framework's own request log stays quiet.
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

// The client reads answers with DataContractJsonSerializer (Core.Proxy.JSON) and Newtonsoft, both
// by the exact member names: no camelCase renaming.
var plain = new JsonSerializerOptions();
var users = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));

// LoginWindow posts {"account":...,"password":...} and reads Core.Proxy.Result<Dictionary<string, object>>:
// status "success" with the user's fields in data, else it shows its login-failed message.
app.MapPost("/user/login", async (HttpRequest request) =>
{
    string account = null;
    string password = null;
    try
    {
        var body = await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(request.Body);
        if (body.TryGetValue("account", out var a)) account = a.GetString();
        if (body.TryGetValue("password", out var p)) password = p.GetString();
    }
    catch (JsonException)
    {
    }
    foreach (var user in users)
    {
        if (user["account"] == account && user["password"] == password)
        {
            Console.WriteLine("/user/login " + account + ": success");
            var data = new Dictionary<string, string>(user);
            data.Remove("account");
            data.Remove("password");
            return Results.Json(new { status = "success", data = data, message = (string)null }, plain);
        }
    }
    Console.WriteLine("/user/login " + account + ": wrong account or password");
    return Results.Json(new { status = "error", data = (object)null, message = "Wrong account or password" }, plain);
});

// DataRequest.Query/QueryList post {"sql":...,"args":[...]} and read DataRequestResult<JSONTable>:
// an empty table, so every page opens on an empty grid.
app.MapPost("/data", async (HttpRequest request) =>
{
    try
    {
        var body = await JsonSerializer.DeserializeAsync<Dictionary<string, JsonElement>>(request.Body);
        if (body.TryGetValue("sql", out var sql))
        {
            Console.WriteLine("/data " + sql.GetString());
        }
    }
    catch (JsonException)
    {
    }
    var table = new { ColumnCount = 0, ColumnNames = new string[0], ColumnMeta = new object[0], Data = new object[0][] };
    return Results.Json(new { status = "success", data = table, message = (string)null }, plain);
});

// Every other route the client posts (DataRequest.Post, JSON or form body).
app.MapPost("/{**route}", (string route) =>
{
    Console.WriteLine("/" + route);
    return Results.Json(new { status = "success", data = (object)null, message = (string)null }, plain);
});

app.Run();
