// Stand-in for the program's Web API back end, which is not part of this repository: written from what
// WebApiHttpClient sends and reads. It issues bearer tokens for the one account given in its settings
// (Email, Senha) and keeps JSON objects in memory, per resource, keyed by their Id member.
using BinaryFormatter;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

public class WebApiServer
{
    const int WrongCredentials = 1, NotFound = 2;

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var tokens = new ConcurrentDictionary<string, bool>();
        var store = new ConcurrentDictionary<string, ConcurrentDictionary<string, JObject>>();
        ConcurrentDictionary<string, JObject> Items(string resource) => store.GetOrAdd(resource, _ => new ConcurrentDictionary<string, JObject>());

        app.MapPost("/token", (HttpRequest request) =>
        {
            var form = request.Form;
            if (form["Email"] != app.Configuration["Email"] || form["Senha"] != app.Configuration["Senha"])
                return Json(new { error = WrongCredentials.ToString(), error_description = "Email or Senha is wrong" }, 400);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            tokens[token] = true;
            return Json(new { access_token = token, token_type = "bearer", expires_in = 3600 });
        });

        app.Use(async (context, next) =>
        {
            var header = context.Request.Headers.Authorization.ToString().Split(' ');
            if (context.Request.Path.StartsWithSegments("/api") &&
                !(header.Length == 2 && header[0].Equals("bearer", StringComparison.OrdinalIgnoreCase) && tokens.ContainsKey(header[1])))
                context.Response.StatusCode = 401;
            else
                await next();
        });

        app.MapGet("/api/{resource}", (string resource) => Json(Items(resource).Values));

        app.MapGet("/api/{resource}/{id}", (string resource, string id) =>
            Items(resource).TryGetValue(id, out var item) ? Json(item) : Missing(resource, id));

        app.MapPost("/api/{resource}", async (string resource, HttpRequest request) =>
        {
            var binary = request.ContentType == "application/x-binary";
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var item = binary ? new BinaryConverter().Deserialize<JObject>(body.ToArray()) : JObject.Parse(Encoding.UTF8.GetString(body.ToArray()));
            Items(resource)[(string)item["Id"]] = item;
            return binary ? Results.Bytes(new BinaryConverter().Serialize(item), "application/x-binary") : Json(item);
        });

        app.MapPut("/api/{resource}/{id?}", async (string resource, string id, HttpRequest request) =>
        {
            var item = await ReadJson(request);
            id ??= (string)item["Id"];
            if (!Items(resource).ContainsKey(id))
                return Missing(resource, id);
            return Json(Items(resource)[id] = item);
        });

        app.MapDelete("/api/{resource}/{id?}", async (string resource, string id, HttpRequest request) =>
        {
            id ??= (string)(await ReadJson(request))["Id"];
            return Items(resource).TryRemove(id, out _) ? Results.Ok() : Missing(resource, id);
        });

        return app;
    }

    static async Task<JObject> ReadJson(HttpRequest request)
    {
        return JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    }

    static IResult Json(object value, int status = 200) =>
        Results.Content(JsonConvert.SerializeObject(value), "application/json", statusCode: status);

    static IResult Missing(string resource, string id) =>
        Json(new { InternalErrorCode = NotFound, Message = $"No item {id} in {resource}" }, 404);
}
