// Stand-in for the ValleTo server, which can't be had here: a small ASP.NET Core server on
// 127.0.0.1 that answers every route the app's ApiCalls calls, with the JSON shapes the app sends
// and reads ({Result, StatusCode, Log}; StatusCode 200 ok, 0 = no session). Its state lives in
// memory, loaded at start from data.json beside it (Store.cs); the routes and their rules are in
// Routes.cs. A SignalR hub at /hubs/repartidor raises the app's refresh events.
// Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValleTo.Backend
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server; args as for any ASP.NET Core host (--urls). It listens on
        /// http://127.0.0.1:5080 unless told otherwise.
        /// </summary>
        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSignalR();
            builder.Services.AddSingleton<StoreHolder>();
            var app = builder.Build();

            var store = new Store(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"),
                app.Services.GetRequiredService<IHubContext<RepartidorHub>>());
            app.Services.GetRequiredService<StoreHolder>().Store = store;
            app.Lifetime.ApplicationStopped.Register(() =>
            {
                if (Directory.Exists(store.Uploads))
                    Directory.Delete(store.Uploads, true);
            });

            app.MapHub<RepartidorHub>("/hubs/repartidor");
            // This run's uploads, else the seed files data.json names (Archivos/ beside it).
            string seeds = Path.Combine(AppContext.BaseDirectory, "Archivos") + Path.DirectorySeparatorChar;
            app.MapGet("/Archivos/{**ruta}", (string ruta) =>
            {
                foreach (string root in new[] { store.Uploads, seeds })
                {
                    string file = Path.GetFullPath(Path.Combine(root, ruta));
                    if (file.StartsWith(root) && File.Exists(file))
                        return Results.File(file);
                }
                return Results.NotFound();
            });
            new Routes(app, store);
            return app;
        }
    }

    /// <summary>
    /// Lets a test reach the running server's Store (app.Services).
    /// </summary>
    public class StoreHolder
    {
        public Store Store { get; set; }
    }

    /// <summary>
    /// The app's live connection; the server only sends on it (Store.Raise).
    /// </summary>
    public class RepartidorHub : Hub
    {
    }

    /// <summary>
    /// One request: its route values, JSON body, uploaded file and the driver of its session.
    /// </summary>
    public class Call
    {
        public const string Cookie = "ValleTo.Sesion";

        public HttpContext Http;
        public JToken Body;
        public IFormFile File;
        public string Token;
        public JObject Driver;

        public string this[string name] => Http.Request.RouteValues[name]?.ToString();

        public int Int(string name) => int.Parse(this[name]);

        public T Read<T>() => Body == null || Body.Type == JTokenType.Null ? default : Body.ToObject<T>();

        public static async Task<Call> Read(HttpContext http)
        {
            var call = new Call { Http = http, Token = http.Request.Cookies[Cookie] };
            if (http.Request.HasFormContentType)
            {
                var form = await http.Request.ReadFormAsync();
                call.File = form.Files.FirstOrDefault();
            }
            else
            {
                string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
                call.Body = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
            }
            return call;
        }
    }
}
