// Stand-in of the company's server: sign-in (authentication type, a plain single sign-on page that
// hands back a token, user profile) and the employee routes the app calls right after it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class SignInRoutes
    {
        public static void Map(RouteGroupBuilder api, Store store, Tokens tokens)
        {
            // Users of the seed sign in by single sign-on (mode 1, yAuth). An address the server
            // does not know gets 404 with a Message, which the app shows.
            api.MapGet("/common/GetAuthenticationType", (HttpRequest req) =>
            {
                string email = req.Query["UserName"].ToString().Trim();
                lock (store.Lock)
                {
                    if (store.EmployeeByEmail(email) == null)
                    {
                        return Json.Error(404, $"No account was found for {email}.");
                    }
                }
                string url = $"{req.Scheme}://{req.Host}/signin/authorize?response_type=token&login_hint={Uri.EscapeDataString(email)}";
                return Json.Ok(new JObject { ["mode"] = 1, ["yardioneurl"] = url });
            });

            // Password sign-in: no account of this server has a password.
            api.MapPost("/oauth2/token", () => Json.Ok(new JObject
            {
                ["error"] = "invalid_grant",
                ["error_description"] = "The user name or password is incorrect."
            }, 400));

            api.MapGet("/userprofile", (HttpContext ctx) =>
            {
                lock (store.Lock)
                {
                    var e = store.EmployeeByEmail(ctx.Items["email"] as string);
                    if (e == null)
                    {
                        return Json.Error(404, "No user profile was found for this account.");
                    }
                    var roleNames = Json.Get(e, "Roles")?.Values<string>().ToList() ?? new List<string>();
                    var roles = new JArray(Json.Objects(store.List("roles"))
                        .Where(r => roleNames.Contains(Json.Str(r, "Name"), StringComparer.OrdinalIgnoreCase))
                        .Select(r => r.DeepClone()));
                    var databases = new JArray(roles.OfType<JObject>().SelectMany(r => Json.Objects(Json.Get(r, "Databases")))
                        .Select(d => Json.Str(d, "Name")).Distinct().Select(n => new JObject { ["Name"] = n }));
                    var company = (JObject)store.Data["company"];
                    return Json.Ok(new JObject
                    {
                        ["Id"] = Json.Long(e, "ID"),
                        ["CompanyId"] = Json.Long(company, "ID"),
                        ["CompanyName"] = Json.Str(company, "Name"),
                        ["Email"] = Json.Str(e, "Email"),
                        ["FirstName"] = Json.Str(e, "Name"),
                        ["LastName"] = Json.Str(e, "LastName"),
                        ["FullName"] = Json.Str(e, "FullName"),
                        ["Name"] = Json.Str(e, "FullName"),
                        ["isAdmin"] = false,
                        ["MobilePhone"] = Json.Str(e, "MobilePhone"),
                        ["ClientPIN"] = null,
                        ["ProfileImage"] = null,
                        ["VoyagerDatabases"] = databases,
                        ["Culture"] = "en-US",
                        ["Roles"] = roles
                    });
                }
            });

            api.MapGet("/connect/employees/info", (HttpContext ctx) =>
            {
                lock (store.Lock)
                {
                    var e = store.EmployeeByEmail(ctx.Items["email"] as string);
                    if (e == null)
                    {
                        return Json.Error(404, "No employee is linked to this user.");
                    }
                    return Json.Ok(new JObject
                    {
                        ["ID"] = Json.Long(e, "ID"),
                        ["Code"] = Json.Str(e, "Code"),
                        ["Name"] = Json.Str(e, "Name"),
                        ["LastName"] = Json.Str(e, "LastName"),
                        ["FullName"] = Json.Str(e, "FullName"),
                        ["Description"] = Json.Str(e, "FullName")
                    });
                }
            });

            api.MapGet("/connect/employees/{id:long}/teams", (long id) =>
            {
                lock (store.Lock)
                {
                    var teams = new JArray();
                    foreach (var t in Json.Objects(store.List("teams")).Where(t => Json.Get(t, "EmployeeIds")?.Values<long>().Contains(id) == true))
                    {
                        teams.Add(TeamOut(store, t));
                    }
                    return Json.Ok(teams);
                }
            });

            api.MapPost("/connect/firebaseUserTokens", async (HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                lock (store.Lock)
                {
                    var list = store.List("firebaseTokens");
                    Json.Objects(list).FirstOrDefault(t => string.Equals(Json.Str(t, "MultitenantUserName"), Json.Str(body, "MultitenantUserName"), StringComparison.OrdinalIgnoreCase))?.Remove();
                    list.Add(new JObject { ["Token"] = Json.Str(body, "Token"), ["MultitenantUserName"] = Json.Str(body, "MultitenantUserName") });
                }
                return Json.Ok(body);
            });

            api.MapPost("/connect/mobilestatus/{id:long}", async (long id, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                var status = new JObject { ["PersonId"] = id, ["Status"] = Json.Get(body, "Status")?.DeepClone(), ["Updated"] = Json.DateText(DateTime.Now) };
                lock (store.Lock)
                {
                    var list = store.List("mobileStatuses");
                    Json.Objects(list).FirstOrDefault(s => Json.Long(s, "PersonId") == id)?.Remove();
                    list.Add(status);
                }
                return Json.Ok(new JObject { ["PersonId"] = id, ["Status"] = status["Status"] });
            });
        }

        /// <summary>
        /// The single sign-on pages: authorize answers a known user with a redirect whose fragment
        /// holds access_token, as the real sign-in does after the user signs in.
        /// </summary>
        public static void MapPages(WebApplication app, Store store, Tokens tokens)
        {
            app.MapGet("/signin/authorize", (HttpRequest req) =>
            {
                string email = req.Query["login_hint"].ToString().Trim();
                JObject e;
                lock (store.Lock)
                {
                    e = store.EmployeeByEmail(email);
                }
                if (e == null)
                {
                    return Page("Sign in", $"No account was found for {WebUtility.HtmlEncode(email)}.");
                }
                string token = tokens.Issue(Json.Str(e, "Email"), Json.Str(e, "FullName"));
                return Results.Redirect($"{req.Scheme}://{req.Host}/signin/done#access_token={token}&token_type=Bearer&expires_in={(long)tokens.Lifetime.TotalSeconds}");
            });

            app.MapGet("/signin/done", () => Page("Signed in", "You are signed in."));
        }

        private static IResult Page(string title, string text)
        {
            return Results.Content($"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p>{text}</p></body></html>", "text/html", Encoding.UTF8);
        }

        /// <summary>
        /// A team as the app stores it: categories, and employee and property links with their
        /// names (link ids made from team and member ids, unique over all teams).
        /// </summary>
        private static JObject TeamOut(Store store, JObject team)
        {
            long id = Json.Long(team, "ID");
            string name = Json.Str(team, "Name");
            var o = new JObject
            {
                ["ID"] = id,
                ["Name"] = name,
                ["Code"] = Json.Str(team, "Code"),
                ["PropertyId"] = Json.Long(team, "PropertyId"),
                ["Categories"] = Json.Get(team, "Categories")?.DeepClone() ?? new JArray()
            };
            store.FillNames(o);
            var employees = new JArray();
            foreach (long employeeId in Json.Get(team, "EmployeeIds")?.Values<long>() ?? Enumerable.Empty<long>())
            {
                employees.Add(new JObject { ["ID"] = id * 1000 + employeeId, ["TeamId"] = id, ["TeamName"] = name, ["EmployeeId"] = employeeId, ["EmployeeName"] = store.EmployeeName(employeeId) });
            }
            var properties = new JArray();
            foreach (long propertyId in Json.Get(team, "PropertyIds")?.Values<long>() ?? Enumerable.Empty<long>())
            {
                var link = new JObject { ["ID"] = id * 1000 + propertyId, ["TeamId"] = id, ["TeamName"] = name, ["PropertyId"] = propertyId };
                store.FillNames(link);
                properties.Add(link);
            }
            o["Employees"] = employees;
            o["Properties"] = properties;
            return o;
        }
    }
}
