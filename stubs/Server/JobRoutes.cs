// Stand-in of the company's server: PMs and inspections (one, lists, the whole job posted by the
// app with the work orders made from its details, details, notes and labor), PM forecasts,
// inspection templates, instances and the creation of inspections.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class JobRoutes
    {
        public const string Completed = "Completed";

        /// <summary>
        /// What differs between PMs and inspections.
        /// </summary>
        private class Kind
        {
            public string Route;
            public string List;
            public string Name;
            public string BodyKey;
            public string ParentKey;
            public string SourceKey;
            public int Type;
            public int DetailType;
            public Func<JObject, JObject> Out;
        }

        public static void Map(RouteGroupBuilder api, Store store)
        {
            var pm = new Kind { Route = "/connect/pms", List = "pms", Name = "PM", BodyKey = "PM", ParentKey = "PMId", SourceKey = "PMDetailSourceId", Type = Json.PMType, DetailType = Json.PMDetailType, Out = store.PMOut };
            var insp = new Kind { Route = "/connect/comminspections", List = "inspections", Name = "Inspection", BodyKey = "CommInspection", ParentKey = "CommInspectionId", SourceKey = "CommInspectionDetailSourceId", Type = Json.InspectionType, DetailType = Json.InspectionDetailType, Out = store.InspectionOut };
            foreach (var kind in new[] { pm, insp })
            {
                MapJob(api, store, kind);
            }
            api.MapPost("/connect/pms/postPM", (HttpRequest req) => PostWhole(store, pm, req));
            api.MapPost("/connect/comminspections/postCommInspection", (HttpRequest req) => PostWhole(store, insp, req));

            // Coming PMs of the given templates in the period, one per recurrence.
            api.MapGet("/connect/pms/forecast", (HttpRequest req) =>
            {
                var templates = TaskRoutes.Ids(req.Query["pmTemplates"]);
                DateTime start = Json.ParseDate(req.Query["startDate"]) ?? DateTime.Today;
                DateTime end = Json.ParseDate(req.Query["endDate"]) ?? start.AddYears(1);
                lock (store.Lock)
                {
                    var result = new JArray();
                    foreach (var t in Json.Objects(store.List("pmTemplates")).Where(t => templates.Contains(Json.Long(t, "ID")) && !Json.Bool(t, "IsInactive")))
                    {
                        int months = Math.Max(1, (int)Json.Long(t, "RecurrenceMonths"));
                        for (DateTime date = start.Date.AddDays(7); date <= end; date = date.AddMonths(months))
                        {
                            var forecast = new JObject
                            {
                                ["ID"] = 0,
                                ["PMTemplateId"] = Json.Long(t, "ID"),
                                ["PMTemplateName"] = Json.Str(t, "Name"),
                                ["PropertyId"] = Json.Long(t, "PropertyId"),
                                ["EquipmentId"] = Json.Long(t, "EquipmentId"),
                                ["EquipmentName"] = Json.Str(t, "EquipmentName"),
                                ["Category"] = Json.Str(t, "Category"),
                                ["Status"] = "Scheduled",
                                ["ScheduledDate"] = Json.DateText(date),
                                ["RecurrenceDate"] = Json.DateText(date),
                                ["Details"] = new JArray(),
                                ["Labors"] = new JArray()
                            };
                            store.FillNames(forecast);
                            result.Add(forecast);
                        }
                    }
                    return Json.Ok(result);
                }
            });

            api.MapGet("/connect/comminspectiontemplates/{id:long}", (long id) =>
            {
                lock (store.Lock)
                {
                    var t = Template(store, id);
                    if (t == null)
                    {
                        return Json.Error(404, $"Inspection template {id} was not found.");
                    }
                    var o = (JObject)t.DeepClone();
                    o.Remove("Details");
                    return Json.Ok(o);
                }
            });

            // The inspections a template would post for a property: one per building, or one.
            api.MapGet("/connect/comminspections/instances", (HttpRequest req) =>
            {
                var properties = TaskRoutes.Ids(req.Query["properties"]);
                var templates = TaskRoutes.Ids(req.Query["templates"]);
                lock (store.Lock)
                {
                    var result = new JArray();
                    foreach (long templateId in templates)
                    {
                        var t = Template(store, templateId);
                        if (t == null)
                        {
                            continue;
                        }
                        foreach (long propertyId in properties)
                        {
                            var buildings = Json.Bool(t, "PostPerBuilding")
                                ? store.SetupList("BuildingList").OfType<JObject>().Where(b => Json.Long(b, "PropertyId") == propertyId).Select(b => Json.Long(b, "ID")).ToList()
                                : new List<long> { 0 };
                            foreach (long buildingId in buildings)
                            {
                                var instance = new JObject
                                {
                                    ["ID"] = 0,
                                    ["CommInspectionTemplateId"] = templateId,
                                    ["CommInspectionTemplateName"] = Json.Str(t, "Name"),
                                    ["PropertyId"] = propertyId,
                                    ["BuildingId"] = buildingId,
                                    ["Category"] = Json.Str(t, "Category"),
                                    ["Status"] = "Scheduled",
                                    ["ScheduledDate"] = Json.DateText(DateTime.Today),
                                    ["Details"] = new JArray(),
                                    ["Labors"] = new JArray()
                                };
                                store.FillNames(instance);
                                result.Add(instance);
                            }
                        }
                    }
                    return Json.Ok(result);
                }
            });

            // Creates the inspections the app picked, with the details of their template.
            api.MapPost("/connect/comminspections/batch", async (HttpRequest req) =>
            {
                var body = await Json.ReadBody(req);
                if (!(body is JArray list) || list.Count == 0)
                {
                    return Json.Error(400, "The request holds no inspections.");
                }
                lock (store.Lock)
                {
                    var result = new JArray();
                    foreach (var sent in list.OfType<JObject>())
                    {
                        var t = Template(store, Json.Long(sent, "CommInspectionTemplateId"));
                        if (t == null)
                        {
                            return Json.Error(400, $"Inspection template {Json.Long(sent, "CommInspectionTemplateId")} was not found.");
                        }
                        long id = store.NewId();
                        var created = new JObject { ["ID"] = id, ["Code"] = id.ToString() };
                        Json.Apply(created, sent, "ID", "Code", "MaxRowVersion");
                        Json.Set(created, "CommInspectionTemplateName", Json.Str(t, "Name"));
                        Json.Set(created, "Category", Json.Str(created, "Category") ?? Json.Str(t, "Category"));
                        Json.Set(created, "Status", Json.Str(created, "Status") ?? "Scheduled");
                        Json.Set(created, "CreatedDate", Json.DateText(DateTime.Now));
                        Json.Set(created, "ScheduledDate", Json.Str(created, "ScheduledDate") ?? Json.DateText(DateTime.Today));
                        Json.Set(created, "SignatureSetup", Json.Get(t, "SignatureSetup")?.DeepClone() ?? new JArray());
                        var details = new JArray();
                        foreach (var td in Json.Objects(Json.Get(t, "Details")))
                        {
                            var detail = new JObject { ["ID"] = store.NewId() };
                            Json.Apply(detail, td, "ID");
                            Json.Set(detail, "CommInspectionId", id);
                            Json.Set(detail, "CommInspectionTemplateDetailId", Json.Long(td, "ID"));
                            Json.Set(detail, "BuildingId", Json.Long(created, "BuildingId"));
                            Json.Set(detail, "UnitId", Json.Long(created, "UnitId"));
                            store.FillNames(detail);
                            details.Add(detail);
                        }
                        Json.Set(created, "Details", details);
                        Json.Set(created, "Labors", new JArray());
                        store.FillNames(created);
                        store.Touch(created);
                        store.List("inspections").Add(created);
                        result.Add(store.InspectionOut(created));
                    }
                    return Json.Ok(result);
                }
            });
        }

        private static JObject Template(Store store, long id)
        {
            return Json.Objects(store.List("inspectionTemplates")).FirstOrDefault(t => Json.Long(t, "Id") == id);
        }

        private static void MapJob(RouteGroupBuilder api, Store store, Kind kind)
        {
            // Closed look-up: statuses, created-in period (CreatedDateTimePeriod names), properties,
            // categories, units, tenants; fields=id without includeAll gives ids only.
            api.MapGet(kind.Route, (HttpRequest req) =>
            {
                var filter = new TaskRoutes.Filter(new JObject(), req);
                var statuses = Json.Split(req.Query["statuses"]);
                var units = TaskRoutes.Ids(req.Query["unitIds"]);
                var tenants = TaskRoutes.Ids(req.Query["tenantIds"]);
                DateTime? from = PeriodStart(req.Query["createdDateTimePeriod"]);
                lock (store.Lock)
                {
                    var list = Json.Objects(store.List(kind.List)).Where(j => filter.Matches(j)
                        && (statuses.Count == 0 || statuses.Contains(Json.Str(j, "Status") ?? ""))
                        && (units.Count == 0 || units.Contains(Json.Long(j, "UnitId")))
                        && (tenants.Count == 0 || tenants.Contains(Json.Long(j, "TenantId")))
                        && (from == null || (Json.Date(j, "CompletedDate") ?? Json.Date(j, "LastModifiedDate") ?? Json.Date(j, "CreatedDate")) >= from));
                    return Json.Ok(WorkOrderRoutes.ListOut(req, list.Select(kind.Out)));
                }
            });

            api.MapGet(kind.Route + "/{id:long}", (long id) =>
            {
                lock (store.Lock)
                {
                    var job = store.Find(kind.List, id);
                    return job == null ? Json.Error(404, $"{kind.Name} {id} was not found.") : Json.Ok(kind.Out(job));
                }
            });

            api.MapPost(kind.Route + "/{id:long}/details", async (long id, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                lock (store.Lock)
                {
                    var job = store.Find(kind.List, id);
                    if (job == null)
                    {
                        return Json.Error(404, $"{kind.Name} {id} was not found.");
                    }
                    var detail = SaveDetail(store, kind, job, body, null);
                    Changed(store, job);
                    return Json.Ok(store.DetailOut(detail, kind.DetailType));
                }
            });

            api.MapPost(kind.Route + "/{id:long}/details/{detailId:long}/notes", async (long id, long detailId, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                lock (store.Lock)
                {
                    var job = store.Find(kind.List, id);
                    var detail = job == null ? null : Store.ById(Json.Get(job, "Details"), detailId);
                    if (detail == null)
                    {
                        return Json.Error(404, $"{kind.Name} detail {detailId} was not found.");
                    }
                    Json.Set(detail, "Notes", Json.Str(body, "Notes"));
                    Json.Set(detail, "NotesCount", string.IsNullOrEmpty(Json.Str(body, "Notes")) ? 0 : 1);
                    Changed(store, job);
                    return Json.Ok(new JObject { ["Notes"] = Json.Str(body, "Notes") });
                }
            });

            api.MapPost(kind.Route + "/{id:long}/techniciannotes", async (long id, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                lock (store.Lock)
                {
                    var job = store.Find(kind.List, id);
                    if (job == null)
                    {
                        return Json.Error(404, $"{kind.Name} {id} was not found.");
                    }
                    Json.Set(job, "TechnicianNotes", Json.Str(body, "Notes"));
                    Changed(store, job);
                    return Json.Ok(new JObject { ["Notes"] = Json.Str(body, "Notes") });
                }
            });

            api.MapPost(kind.Route + "/{id:long}/labors", async (long id, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req);
                lock (store.Lock)
                {
                    var job = store.Find(kind.List, id);
                    if (job == null)
                    {
                        return Json.Error(404, $"{kind.Name} {id} was not found.");
                    }
                    var saved = new List<JObject>();
                    store.Upsert(Json.Arr(job, "Labors"), body is JArray ? body : new JArray(body), kind.ParentKey, id, saved);
                    Changed(store, job);
                    return Json.Ok(saved.FirstOrDefault()?.DeepClone() ?? new JObject());
                }
            });
        }

        /// <summary>
        /// A whole PM or inspection with the work orders made from its details:
        /// { WorkOrders, PM } or { WorkOrders, CommInspection }. Answers the same shape as saved.
        /// </summary>
        private static async System.Threading.Tasks.Task<IResult> PostWhole(Store store, Kind kind, HttpRequest req)
        {
            var body = await Json.ReadBody(req) as JObject ?? new JObject();
            if (!(Json.Get(body, kind.BodyKey) is JObject sent))
            {
                return Json.Error(400, $"The request holds no {kind.Name}.");
            }
            lock (store.Lock)
            {
                long id = Json.Long(sent, "ID");
                var job = store.Find(kind.List, id);
                if (job == null)
                {
                    return Json.Error(404, $"{kind.Name} {id} was not found.");
                }
                Json.Apply(job, sent, "ID", "Code", "MaxRowVersion");
                var detailIds = new Dictionary<long, long>();
                foreach (var d in Json.Objects(Json.Get(sent, "Details")))
                {
                    SaveDetail(store, kind, job, d, detailIds);
                }
                var workOrders = new JArray();
                var workOrderIds = new Dictionary<long, long>();
                foreach (var w in Json.Objects(Json.Get(body, "WorkOrders")))
                {
                    long oldId = Json.Long(w, "ID");
                    if (detailIds.TryGetValue(Json.Long(w, kind.SourceKey), out long detailId))
                    {
                        Json.Set(w, kind.SourceKey, detailId);
                    }
                    var wo = WorkOrderRoutes.Save(store, w);
                    if (wo == null)
                    {
                        continue;
                    }
                    workOrderIds[oldId] = Json.Long(wo, "ID");
                    var source = Store.ById(Json.Get(job, "Details"), Json.Long(wo, kind.SourceKey));
                    if (source != null)
                    {
                        Json.Set(source, "WorkOrderId", Json.Long(wo, "ID"));
                    }
                    workOrders.Add(store.WorkOrderOut(wo));
                }
                foreach (var d in Json.Objects(Json.Get(job, "Details")))
                {
                    if (workOrderIds.TryGetValue(Json.Long(d, "WorkOrderId"), out long woId))
                    {
                        Json.Set(d, "WorkOrderId", woId);
                    }
                }
                store.Upsert(Json.Arr(job, "Labors"), Json.Get(sent, "Labors"), kind.ParentKey, id);
                var signatures = store.SignaturesOf(kind.Type, id).OfType<JObject>().Select(s => Json.Long(s, "ID")).ToList();
                foreach (var sig in Json.Objects(Json.Get(sent, "Signatures")).Where(s => !signatures.Contains(Json.Long(s, "ID"))))
                {
                    store.AddSignature(kind.Type, id, sig);
                }
                Changed(store, job);
                return Json.Ok(new JObject { ["ID"] = 0, ["WorkOrders"] = workOrders, [kind.BodyKey] = kind.Out(job) });
            }
        }

        /// <summary>
        /// Adds (id 0 or below) or updates one detail with its new attachments.
        /// </summary>
        private static JObject SaveDetail(Store store, Kind kind, JObject job, JObject sent, Dictionary<long, long> ids)
        {
            var details = Json.Arr(job, "Details");
            long sentId = Json.Long(sent, "ID");
            var detail = sentId > 0 ? Store.ById(details, sentId) : null;
            if (detail == null)
            {
                detail = new JObject { ["ID"] = store.NewId() };
                details.Add(detail);
                if (ids != null)
                {
                    ids[sentId] = Json.Long(detail, "ID");
                }
            }
            long id = Json.Long(detail, "ID");
            Json.Apply(detail, sent, "ID", "ImageCount", "AttachmentCount");
            Json.Set(detail, kind.ParentKey, Json.Long(job, "ID"));
            if (Json.Get(sent, "OneToManyData") is JObject form)
            {
                Json.Set(detail, "OneToManyData", form.DeepClone());
            }
            store.AddNewAttachments(kind.DetailType, id, Json.Get(sent, "Attachments"));
            store.FillNames(detail);
            return detail;
        }

        private static void Changed(Store store, JObject job)
        {
            store.FillNames(job);
            if (Json.Str(job, "Status") == Completed && Json.Date(job, "CompletedDate") == null)
            {
                Json.Set(job, "CompletedDate", Json.DateText(DateTime.Now));
            }
            Json.Set(job, "LastModifiedDate", Json.DateText(DateTime.Now));
            store.Touch(job);
        }

        /// <summary>
        /// Start of a TimePeriodOptionEnum period, by name; None or unknown gives no limit.
        /// </summary>
        private static DateTime? PeriodStart(string period)
        {
            DateTime today = DateTime.Today;
            switch (period ?? "")
            {
                case "Today": return today;
                case "Yesterday": return today.AddDays(-1);
                case "Last3Days": return today.AddDays(-3);
                case "Last5Days": return today.AddDays(-5);
                case "Last7Days": return today.AddDays(-7);
                case "Last14Days": return today.AddDays(-14);
                case "Last30Days": return today.AddDays(-30);
                case "Last60Days": return today.AddDays(-60);
                case "Last90Days": return today.AddDays(-90);
                case "Last6Months": return today.AddMonths(-6);
                case "Last12Months": return today.AddMonths(-12);
                default: return null;
            }
        }
    }
}
