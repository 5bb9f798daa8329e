// Stand-in of the company's server: work orders (one, lists, changes since a row version, the whole
// work order posted by the app, and its labor, materials, notes and vendor e-mail).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class WorkOrderRoutes
    {
        public const string Completed = "Work Completed";

        public static void Map(RouteGroupBuilder api, Store store)
        {
            // Closed-work look-up: statuses, a from date, properties, categories, tenants; fields=id
            // without includeAll gives ids only.
            api.MapGet("/connect/workorders", (HttpRequest req) =>
            {
                var filter = new TaskRoutes.Filter(new JObject(), req);
                var statuses = Json.Split(req.Query["statuses"]);
                var tenants = TaskRoutes.Ids(req.Query["tenantIds"]);
                DateTime? from = Json.ParseDate(req.Query["fromDate"]);
                lock (store.Lock)
                {
                    var list = Json.Objects(store.List("workOrders")).Where(w => filter.Matches(w)
                        && (statuses.Count == 0 || statuses.Contains(Json.Str(w, "Status") ?? ""))
                        && (tenants.Count == 0 || tenants.Contains(Json.Long(w, "TenantId")))
                        && (from == null || (Json.Date(w, "WorkCompletedDate") ?? Json.Date(w, "LastUpdateDate") ?? Json.Date(w, "CallDate")) >= from));
                    return Json.Ok(ListOut(req, list.Select(store.WorkOrderOut)));
                }
            });

            api.MapGet("/connect/workorders/{id:long}", (long id) =>
            {
                lock (store.Lock)
                {
                    var wo = store.Find("workOrders", id);
                    return wo == null ? Json.Error(404, $"Work order {id} was not found.") : Json.Ok(store.WorkOrderOut(wo));
                }
            });

            // Ids of work orders assigned to the employees that changed after the app's highest row
            // version.
            api.MapGet("/connect/workorders/syncdata", (HttpRequest req) =>
            {
                var filter = new TaskRoutes.Filter(new JObject(), req);
                var employees = TaskRoutes.Ids(req.Query["employeesAssignedTo"]);
                bool assigned = !string.Equals(req.Query["assigned"], "false", StringComparison.OrdinalIgnoreCase);
                long.TryParse(req.Query["mobileMaxRowVersion"], out long version);
                lock (store.Lock)
                {
                    var ids = Json.Objects(store.List("workOrders")).Where(w => filter.Matches(w)
                        && Json.Long(w, "MaxRowVersion") > version
                        && (!assigned || TaskRoutes.WorkOrderEmployees(w).Overlaps(employees)))
                        .Select(w => Json.Long(w, "ID"));
                    return Json.Ok(new JArray(ids));
                }
            });

            api.MapPost("/connect/workorders", (HttpRequest req) => PostWhole(store, req));
            api.MapPost("/connect/workorders/postworkorder", (HttpRequest req) => PostWhole(store, req));

            api.MapPost("/connect/workorders/{id:long}/labors", (long id, HttpRequest req) => PostChild(store, req, id, "Labors"));
            api.MapPost("/connect/workorders/{id:long}/labors/batch", (long id, HttpRequest req) => PostChild(store, req, id, "Labors"));
            api.MapPost("/connect/workorders/{id:long}/labors/{laborId:long}", (long id, HttpRequest req) => PostChild(store, req, id, "Labors"));
            api.MapPost("/connect/workorders/{id:long}/materials", (long id, HttpRequest req) => PostChild(store, req, id, "Materials"));

            api.MapPost("/connect/workorders/{id:long}/techniciannotes", async (long id, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                lock (store.Lock)
                {
                    var wo = store.Find("workOrders", id);
                    if (wo == null)
                    {
                        return Json.Error(404, $"Work order {id} was not found.");
                    }
                    Json.Set(wo, "TechnicianNotes", Json.Str(body, "Notes"));
                    Changed(store, wo);
                    return Json.Ok(new JObject { ["Notes"] = Json.Str(body, "Notes") });
                }
            });

            // The server sends the e-mail; here it is kept in sentEmails.
            api.MapPost("/connect/workorders/woEmail", async (HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                if (string.IsNullOrWhiteSpace(Json.Str(body, "EmailToCommaSeparated")))
                {
                    return Json.Error(400, "No recipient was given.");
                }
                lock (store.Lock)
                {
                    store.List("sentEmails").Add(new JObject
                    {
                        ["EmailToCommaSeparated"] = Json.Str(body, "EmailToCommaSeparated"),
                        ["EmailSubject"] = Json.Str(body, "EmailSubject"),
                        ["Notes"] = Json.Str(body, "Notes"),
                        ["ReplyToEmail"] = Json.Str(body, "ReplyToEmail"),
                        ["WorkOrderId"] = Json.Get(body, "WorkOrder") is JObject w ? Json.Long(w, "ID") : 0,
                        ["AttachmentCount"] = Json.Objects(Json.Get(body, "EmailAttachments")).Count(),
                        ["Sent"] = Json.DateText(DateTime.Now)
                    });
                }
                return Json.Ok(body);
            });
        }

        /// <summary>
        /// fields without includeAll=true gives only those fields (the app's count requests).
        /// </summary>
        public static JArray ListOut(HttpRequest req, IEnumerable<JObject> items)
        {
            string fields = req.Query["fields"];
            bool all = string.Equals(req.Query["includeAll"], "true", StringComparison.OrdinalIgnoreCase);
            return new JArray(items.Select(i => string.IsNullOrWhiteSpace(fields) || all ? i : Json.Project(i, fields)));
        }

        private static async System.Threading.Tasks.Task<IResult> PostWhole(Store store, HttpRequest req)
        {
            var body = await Json.ReadBody(req) as JObject ?? new JObject();
            lock (store.Lock)
            {
                var wo = Save(store, body);
                if (wo != null && Json.Bool(body, "MyWorkCompleted"))
                {
                    CompleteWork(store, wo, store.EmployeeByEmail(req.HttpContext.Items["email"] as string));
                }
                return wo == null ? Json.Error(404, $"Work order {Json.Long(body, "ID")} was not found.") : Json.Ok(store.WorkOrderOut(wo));
            }
        }

        /// <summary>
        /// The sender has completed their work: their labor is completed, and the work order too once
        /// no one's labor is left open.
        /// </summary>
        private static void CompleteWork(Store store, JObject wo, JObject employee)
        {
            var labors = Json.Objects(Json.Get(wo, "Labors")).Where(l => !Json.Bool(l, "IsDeleted")).ToList();
            foreach (var l in labors.Where(l => employee != null && Json.Long(l, "EmployeeId") == Json.Long(employee, "ID")))
            {
                Json.Set(l, "IsCompleted", true);
            }
            if (labors.All(l => Json.Bool(l, "IsCompleted")))
            {
                Json.Set(wo, "Status", Completed);
            }
            Changed(store, wo);
        }

        /// <summary>
        /// Applies a whole work order: its values, and the labor, materials, memos, vendor
        /// proposals, equipment, user-defined fields, new attachments and signature it carries. An
        /// id of 0 or below (or a known GUID) is a new work order. Null when the id is unknown.
        /// </summary>
        public static JObject Save(Store store, JObject body)
        {
            long id = Json.Long(body, "ID");
            string guid = Json.Str(body, "GUID");
            var wo = id > 0 ? store.Find("workOrders", id) : null;
            if (wo == null && !string.IsNullOrWhiteSpace(guid))
            {
                wo = Json.Objects(store.List("workOrders")).FirstOrDefault(w => Json.Str(w, "GUID") == guid);
            }
            if (wo == null && id > 0)
            {
                return null;
            }
            bool isNew = wo == null;
            if (isNew)
            {
                wo = new JObject { ["ID"] = store.NewId() };
                Json.Set(wo, "Code", Json.Long(wo, "ID").ToString());
                store.List("workOrders").Add(wo);
            }
            id = Json.Long(wo, "ID");
            Json.Apply(wo, body, "ID", "Code", "MaxRowVersion", "OriginalJSON", "AttachmentCount", "ImageCount");
            if (isNew)
            {
                // The tenant leasing the unit, and the property's address.
                long unitId = Json.Long(wo, "UnitId");
                var lease = store.SetupList("TenantList").OfType<JObject>().SelectMany(t => Json.Objects(Json.Get(t, "LeaseInformation"))).FirstOrDefault(l => unitId > 0 && Json.Long(l, "UnitId") == unitId);
                if (Json.Long(wo, "TenantId") == 0 && lease != null)
                {
                    Json.Set(wo, "TenantId", Json.Long(lease, "TenantId"));
                }
                var property = Store.ById(store.SetupList("PropertyList"), Json.Long(wo, "PropertyId"));
                if (property != null)
                {
                    Json.Set(wo, "EntityInformation", new JObject { ["Description"] = Json.Str(property, "Name"), ["Code"] = Json.Str(property, "Code"), ["Address"] = Json.Get(property, "Address")?.DeepClone() });
                }
            }
            if (string.IsNullOrWhiteSpace(Json.Str(wo, "Status")))
            {
                Json.Set(wo, "Status", "Call");
            }
            if (Json.Date(wo, "CallDate") == null)
            {
                Json.Set(wo, "CallDate", Json.DateText(DateTime.Now));
            }
            store.Upsert(Json.Arr(wo, "Labors"), Json.Get(body, "Labors"), "WorkOrderId", id);
            store.Upsert(Json.Arr(wo, "Materials"), Json.Get(body, "Materials"), "WorkOrderId", id);
            store.Upsert(Json.Arr(wo, "Memos"), Json.Get(body, "Memos"), "ObjectRef", id);
            store.Upsert(Json.Arr(wo, "VendorProposals"), Json.Get(body, "VendorProposals"), "WorkOrderId", id);
            foreach (var m in Json.Objects(Json.Get(wo, "Materials")).Where(m => (Json.Date(m, "CreatedDateUTC") ?? DateTime.MinValue).Year < 2))
            {
                Json.Set(m, "CreatedDateUTC", Json.DateText(DateTime.UtcNow));
            }
            if (Json.Get(body, "EquipmentList") is JArray equipment)
            {
                // The app sends the equipment's id alone (0 to unlink); names come from the
                // equipment list.
                var list = new JArray();
                foreach (var x in equipment.OfType<JObject>())
                {
                    var item = store.Find("equipment", Json.Long(x, "EquipmentId"));
                    if (item == null)
                    {
                        continue;
                    }
                    var copy = new JObject { ["ID"] = Json.Long(x, "ID") > 0 ? Json.Long(x, "ID") : store.NewId() };
                    Json.Apply(copy, x, "ID");
                    Json.Set(copy, "WorkOrderId", id);
                    Json.Set(copy, "EquipmentName", Json.Get(item, "Name")?.DeepClone());
                    Json.Set(copy, "EquipmentDescription", Json.Get(item, "Description")?.DeepClone());
                    Json.Set(copy, "ParentEquipmentId", Json.Long(item, "ParentEquipmentId"));
                    Json.Set(copy, "ParentEquipmentName", Json.Get(item, "ParentEquipmentName")?.DeepClone());
                    list.Add(copy);
                }
                Json.Set(wo, "EquipmentList", list);
            }
            if (Json.Get(body, "UserDefinedFields") is JArray udfs)
            {
                Json.Set(wo, "UserDefinedFields", udfs.DeepClone());
            }
            store.AddNewAttachments(Json.WorkOrderType, id, Json.Get(body, "Attachments"));
            if (Json.Get(body, "Signature") is JObject sig && !store.SignaturesOf(Json.WorkOrderType, id).OfType<JObject>().Any(s => Json.Long(s, "ID") == Json.Long(sig, "ID")))
            {
                store.AddSignature(Json.WorkOrderType, id, sig);
            }
            Changed(store, wo);
            return wo;
        }

        /// <summary>
        /// One labor or material (or a list of them) for a work order; answers what was saved,
        /// with server ids.
        /// </summary>
        private static async System.Threading.Tasks.Task<IResult> PostChild(Store store, HttpRequest req, long id, string list)
        {
            var body = await Json.ReadBody(req);
            lock (store.Lock)
            {
                var wo = store.Find("workOrders", id);
                if (wo == null)
                {
                    return Json.Error(404, $"Work order {id} was not found.");
                }
                var saved = new List<JObject>();
                store.Upsert(Json.Arr(wo, list), body is JArray ? body : new JArray(body), "WorkOrderId", id, saved);
                foreach (var m in saved.Where(m => list == "Materials" && (Json.Date(m, "CreatedDateUTC") ?? DateTime.MinValue).Year < 2))
                {
                    Json.Set(m, "CreatedDateUTC", Json.DateText(DateTime.UtcNow));
                }
                Changed(store, wo);
                return body is JArray ? Json.Ok(new JArray(saved.Select(s => s.DeepClone()))) : Json.Ok(saved.FirstOrDefault()?.DeepClone() ?? new JObject());
            }
        }

        /// <summary>
        /// Names from ids, the completion date when completed, the update date and a new row
        /// version.
        /// </summary>
        private static void Changed(Store store, JObject wo)
        {
            store.FillNames(wo);
            if (Json.Str(wo, "Status") == Completed && Json.Date(wo, "WorkCompletedDate") == null)
            {
                Json.Set(wo, "WorkCompletedDate", Json.DateText(DateTime.Now));
            }
            Json.Set(wo, "LastUpdateDate", Json.DateText(DateTime.Now));
            store.Touch(wo);
        }
    }
}
