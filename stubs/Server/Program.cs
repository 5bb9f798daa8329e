// Stand-in of the company's server, which can't be had here: the app's web API and its sign-in, on
// ASP.NET Core's own web server. Start: dotnet run -- --urls http://127.0.0.1:5080
// Options: --Seed <file> (default seed.json beside the program), --TokenMinutes <n> (default 480),
// --SigningKey <text> (the key of its access tokens, kept across runs; a default is built in).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Server.Stub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Photos and signatures come inside the bodies.
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            var app = builder.Build();

            var store = Store.Load(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var tokens = new Tokens(TimeSpan.FromMinutes(builder.Configuration.GetValue("TokenMinutes", 480)), builder.Configuration["SigningKey"] ?? "acme-facilities-server-stand-in");

            // The app's data routes (connect/...) and the user profile need a bearer token this
            // server issued, still valid.
            app.Use(async (context, next) =>
            {
                string path = context.Request.Path.Value ?? "";
                if (path.Contains("/connect/", StringComparison.OrdinalIgnoreCase) || path.EndsWith("/userprofile", StringComparison.OrdinalIgnoreCase))
                {
                    string email = tokens.Validate(context.Request.Headers.Authorization);
                    if (email == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                        context.Response.ContentType = "application/json";
                        await context.Response.WriteAsync("{\"Message\":\"Authorization has been denied for this request.\"}");
                        return;
                    }
                    context.Items["email"] = email;
                }
                await next();
            });

            // The app puts its routes under facilitymanager/api/, and sign-in, user profile and
            // the blank-domain host under api/.
            foreach (string prefix in new[] { "/facilitymanager/api", "/api" })
            {
                var api = app.MapGroup(prefix);
                SignInRoutes.Map(api, store, tokens);
                SetupRoutes.Map(api, store);
                TaskRoutes.Map(api, store);
                WorkOrderRoutes.Map(api, store);
                JobRoutes.Map(api, store);
                AttachmentRoutes.Map(api, store);
            }
            SignInRoutes.MapPages(app, store, tokens);

            // Everything the server holds now, with what the app uploaded (e-mails sent, mobile
            // statuses, push tokens): for tests and for looking.
            app.MapGet("/stub/data", () =>
            {
                lock (store.Lock)
                {
                    return Results.Text(store.Data.ToString(Formatting.Indented), "application/json");
                }
            });

            // What the office does on the web between two setup downloads: a row added to a setup
            // list (PropertyList, CategoryList...).
            app.MapPost("/stub/setup/{list}", async (string list, HttpRequest req) =>
            {
                var row = await Json.ReadBody(req);
                lock (store.Lock)
                {
                    store.SetupList(list).Add(row);
                }
                return Results.Ok();
            });

            app.Run();
        }
    }
}
