// Stand-in for the shop's backend: the paths src/Api builds, each answering HTTP 200 with a JSON object
// whose "retorno" is "ok" or the code the screens check. Answers are computed from seed.json and from what
// the app stored (kept in memory).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class ServerApp
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var data = new Data(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(data);
            var app = builder.Build();
            Stores.Map(app, data);
            Products.Map(app, data);
            Service.Map(app, data);
            Orders.Map(app, data);
            Users.Map(app, data);
            Gateways.Map(app, data);
            return app;
        }

        /// <summary>A JSON reply: {"retorno":"ok", ...fields}.</summary>
        public static IResult Ok(object fields = null)
        {
            var reply = new JObject { ["retorno"] = "ok" };
            if (fields != null) reply.Merge(JObject.FromObject(fields, JsonSerializer.CreateDefault()));
            return Json(reply);
        }

        /// <summary>A JSON reply with a retorno the screens check ("unauthorized", "email-exists" ...).</summary>
        public static IResult Retorno(string retorno) => Json(new JObject { ["retorno"] = retorno });

        public static IResult Json(JToken body) => Results.Content(body.ToString(Formatting.None), "application/json");

        /// <summary>The POST body as JSON (it arrives as text/plain).</summary>
        public static async Task<JObject> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            string text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }
    }
}
