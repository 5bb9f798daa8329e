// Stand-in of the company's server: the workload routes (assigned and unassigned work, the sync ping,
// labor weeks and material summaries). A work order is assigned to the employees who have labor on
// it; a PM or inspection to its EmployeeAssignedId.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class TaskRoutes
    {
        /// <summary>
        /// The filters the app sends: properties, categories, excludeStatuses ('^'-joined, blank for
        /// none), read from the body or, failing that, the query.
        /// </summary>
        public class Filter
        {
            public HashSet<string> Properties;
            public HashSet<string> Categories;
            public HashSet<string> ExcludeStatuses;

            public Filter(JObject body, HttpRequest req)
            {
                Properties = Json.Split(Param(body, req, "properties"));
                Categories = Json.Split(Param(body, req, "categories"));
                ExcludeStatuses = Json.Split(Param(body, req, "excludeStatuses"));
            }

            public bool Matches(JObject item)
            {
                return (Properties.Count == 0 || Properties.Contains(Json.Long(item, "PropertyId").ToString()))
                    && (Categories.Count == 0 || Categories.Contains(Json.Str(item, "Category") ?? ""))
                    && !ExcludeStatuses.Contains(Json.Str(item, "Status") ?? "");
            }
        }

        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapPost("/connect/scheduler/work/assigned", async (HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                var filter = new Filter(body, req);
                var employees = Ids(Param(body, req, "employees"));
                DateTime? from = Json.ParseDate(Param(body, req, "fromActualDate"));
                DateTime? to = Json.ParseDate(Param(body, req, "toActualDate"));
                lock (store.Lock)
                {
                    Func<DateTime?, bool> inWeek = start => from == null || (start.HasValue && start >= from && (to == null || start < to.Value.Date.AddDays(1)));
                    var wos = Json.Objects(store.List("workOrders")).Where(w => filter.Matches(w) &&
                        Json.Objects(Json.Get(w, "Labors")).Any(l => !Json.Bool(l, "IsDeleted") && employees.Contains(Json.Long(l, "EmployeeId")) && inWeek(Json.Date(l, "ActualStartDateTime") ?? Json.Date(l, "ScheduledStartDateTime"))));
                    var pms = Json.Objects(store.List("pms")).Where(p => filter.Matches(p) && (from == null
                        ? employees.Contains(Json.Long(p, "EmployeeAssignedId"))
                        : Json.Objects(Json.Get(p, "Labors")).Any(l => employees.Contains(Json.Long(l, "PersonId")) && inWeek(Json.Date(l, "StartDateTime")))));
                    var insps = Json.Objects(store.List("inspections")).Where(i => filter.Matches(i) && (from == null
                        ? employees.Contains(Json.Long(i, "EmployeeAssignedId"))
                        : Json.Objects(Json.Get(i, "Labors")).Any(l => employees.Contains(Json.Long(l, "PersonId")) && inWeek(Json.Date(l, "StartDateTime")))));
                    return Json.Ok(new JObject
                    {
                        ["WorkOrders"] = new JArray(wos.Select(store.WorkOrderOut)),
                        ["CommInspections"] = new JArray(insps.Select(store.InspectionOut)),
                        ["PlannedMaintenance"] = new JArray(pms.Select(store.PMOut))
                    });
                }
            });

            api.MapPost("/connect/scheduler/workorders/unassigned", async (HttpRequest req) =>
            {
                var filter = new Filter(await Json.ReadBody(req) as JObject ?? new JObject(), req);
                lock (store.Lock)
                {
                    return Json.Ok(new JArray(Json.Objects(store.List("workOrders")).Where(w => filter.Matches(w) && WorkOrderEmployees(w).Count == 0).Select(store.WorkOrderOut)));
                }
            });

            api.MapPost("/connect/scheduler/plannedmaintenance/unassigned", async (HttpRequest req) =>
            {
                var filter = new Filter(await Json.ReadBody(req) as JObject ?? new JObject(), req);
                lock (store.Lock)
                {
                    return Json.Ok(new JArray(Json.Objects(store.List("pms")).Where(p => filter.Matches(p) && Json.Long(p, "EmployeeAssignedId") == 0).Select(store.PMOut)));
                }
            });

            api.MapPost("/connect/scheduler/comminspections/unassigned", async (HttpRequest req) =>
            {
                var filter = new Filter(await Json.ReadBody(req) as JObject ?? new JObject(), req);
                lock (store.Lock)
                {
                    return Json.Ok(new JArray(Json.Objects(store.List("inspections")).Where(i => filter.Matches(i) && Json.Long(i, "EmployeeAssignedId") == 0).Select(store.InspectionOut)));
                }
            });

            // Ids and row versions of the work the app should hold, by list; the app downloads what
            // is new or has a higher version and drops what is missing.
            api.MapPost("/connect/mobile/syncping", async (HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                var filter = new Filter(body, req);
                long me = Ids(Param(body, req, "myEmployeeId")).FirstOrDefault();
                var team = Ids(Param(body, req, "employees"));
                team.Remove(me);
                lock (store.Lock)
                {
                    var wos = Json.Objects(store.List("workOrders")).Where(filter.Matches).ToList();
                    var pms = Json.Objects(store.List("pms")).Where(filter.Matches).ToList();
                    var insps = Json.Objects(store.List("inspections")).Where(filter.Matches).ToList();
                    var assignedWos = wos.Where(w => WorkOrderEmployees(w).Contains(me)).ToList();
                    var teamWos = wos.Where(w => !assignedWos.Contains(w) && WorkOrderEmployees(w).Overlaps(team)).ToList();
                    var unassignedWos = wos.Where(w => WorkOrderEmployees(w).Count == 0).ToList();
                    var assignedPms = pms.Where(p => Json.Long(p, "EmployeeAssignedId") == me).ToList();
                    var teamPms = pms.Where(p => Json.Long(p, "EmployeeAssignedId") != me && team.Contains(Json.Long(p, "EmployeeAssignedId"))).ToList();
                    var assignedInsps = insps.Where(i => Json.Long(i, "EmployeeAssignedId") == me).ToList();
                    var teamInsps = insps.Where(i => Json.Long(i, "EmployeeAssignedId") != me && team.Contains(Json.Long(i, "EmployeeAssignedId"))).ToList();
                    // Work orders made from details of my PMs and inspections, listed nowhere else.
                    var myDetails = new HashSet<long>(assignedPms.Concat(assignedInsps).SelectMany(t => Json.Objects(Json.Get(t, "Details"))).Select(d => Json.Long(d, "ID")));
                    var linkedWos = Json.Objects(store.List("workOrders")).Where(w =>
                        !filter.ExcludeStatuses.Contains(Json.Str(w, "Status") ?? "") && !assignedWos.Contains(w) && !teamWos.Contains(w) && !unassignedWos.Contains(w) &&
                        (myDetails.Contains(Json.Long(w, "PMDetailSourceId")) || myDetails.Contains(Json.Long(w, "CommInspectionDetailSourceId")))).ToList();
                    return Json.Ok(new JObject
                    {
                        ["AssignedWorkorders"] = Versions(assignedWos),
                        ["TeamWorkorders"] = Versions(teamWos),
                        ["UnassignedWorkorders"] = Versions(unassignedWos),
                        ["LinkedWorkorders"] = Versions(linkedWos),
                        ["AssignedInspections"] = Versions(assignedInsps),
                        ["TeamInspections"] = Versions(teamInsps),
                        ["UnassignedInspections"] = Versions(insps.Where(i => Json.Long(i, "EmployeeAssignedId") == 0)),
                        ["AssignedPMs"] = Versions(assignedPms),
                        ["TeamPMs"] = Versions(teamPms),
                        ["UnassignedPMs"] = Versions(pms.Where(p => Json.Long(p, "EmployeeAssignedId") == 0))
                    });
                }
            });

            // Work orders of the employees with the materials created in the period.
            api.MapGet("/connect/mobile/materials", (HttpRequest req) =>
            {
                var employees = Ids(req.Query["forEmployees"]);
                DateTime from = (Json.ParseDate(req.Query["startDate"]) ?? DateTime.MinValue).ToLocalTime().Date;
                DateTime to = (Json.ParseDate(req.Query["endDate"]) ?? DateTime.MaxValue.AddDays(-2)).ToLocalTime().Date.AddDays(1);
                lock (store.Lock)
                {
                    var result = new JArray();
                    foreach (var wo in Json.Objects(store.List("workOrders")).Where(w => employees.Count == 0 || WorkOrderEmployees(w).Overlaps(employees)))
                    {
                        var materials = Json.Objects(Json.Get(wo, "Materials")).Where(m =>
                        {
                            var created = Json.Date(m, "CreatedDateUTC")?.ToLocalTime();
                            return created >= from && created < to;
                        }).ToList();
                        if (materials.Count > 0)
                        {
                            var o = store.WorkOrderOut(wo);
                            o["Materials"] = new JArray(materials.Select(m => m.DeepClone()));
                            result.Add(o);
                        }
                    }
                    return Json.Ok(result);
                }
            });
        }

        public static string Param(JObject body, HttpRequest req, string name)
        {
            return Json.Str(body, name) ?? req.Query[name].ToString();
        }

        public static HashSet<long> Ids(string text)
        {
            return new HashSet<long>(Json.Split(text).Select(s => long.TryParse(s, out long id) ? id : 0).Where(id => id != 0));
        }

        /// <summary>
        /// The employees with labor on a work order.
        /// </summary>
        public static HashSet<long> WorkOrderEmployees(JObject wo)
        {
            return new HashSet<long>(Json.Objects(Json.Get(wo, "Labors")).Where(l => !Json.Bool(l, "IsDeleted")).Select(l => Json.Long(l, "EmployeeId")).Where(id => id > 0));
        }

        private static JArray Versions(IEnumerable<JObject> items)
        {
            return new JArray(items.Select(i => new JObject { ["Item1"] = Json.Long(i, "ID"), ["Item2"] = Json.Long(i, "MaxRowVersion") }));
        }
    }
}
