// Stand-in of the company's server: setup, look-ups (vendors, contacts, autocomplete lists) and
// equipment.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class SetupRoutes
    {
        private static readonly Dictionary<string, string> SetupParts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "buildings", "BuildingList" }, { "categories", "CategoryList" }, { "floors", "FloorList" }, { "priorities", "PriorityList" },
            { "properties", "PropertyList" }, { "statuses", "StatusList" }, { "units", "UnitList" }
        };

        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapGet("/connect/setup", () =>
            {
                lock (store.Lock)
                {
                    return Json.Ok(store.Setup.DeepClone());
                }
            });

            api.MapGet("/connect/setup/{part}", (string part) =>
            {
                lock (store.Lock)
                {
                    return SetupParts.TryGetValue(part, out string list) ? Json.Ok(store.SetupList(list).DeepClone()) : Json.Error(404, "No such setup list.");
                }
            });

            api.MapGet("/connect/vendors/{id:long}", (long id) =>
            {
                lock (store.Lock)
                {
                    var vendor = store.Find("vendors", id);
                    return vendor == null ? Json.Error(404, $"Vendor {id} was not found.") : Json.Ok(vendor.DeepClone());
                }
            });

            api.MapGet("/connect/contacts", (HttpRequest req) =>
            {
                long propertyId = Number(req, "propid");
                long objectId = Number(req, "objectid");
                string type = req.Query["type"].ToString();
                lock (store.Lock)
                {
                    var tenants = store.SetupList("TenantList").OfType<JObject>().Where(t => Json.Long(t, "PropertyId") == propertyId).Select(t => Json.Long(t, "ID")).ToList();
                    var vendors = VendorsOf(store, propertyId).Select(v => Json.Long(v, "ID")).ToList();
                    var contacts = Json.Objects(store.List("contacts")).Where(c =>
                    {
                        string contactType = Json.Str(c, "ContactType");
                        long record = Json.Long(c, "RecordId");
                        bool isProperty = contactType == "Property" && record == propertyId;
                        bool isLease = contactType == "Lease" && (type.Equals("Lease", StringComparison.OrdinalIgnoreCase) ? record == objectId : tenants.Contains(record));
                        bool isVendor = contactType == "Vendor" && (type.Equals("Vendor", StringComparison.OrdinalIgnoreCase) ? record == objectId : vendors.Contains(record));
                        switch (type.ToLowerInvariant())
                        {
                            case "property":
                                return isProperty;
                            case "lease":
                                return isLease;
                            case "vendor":
                                return isVendor;
                            default:
                                return isProperty || isLease || isVendor;
                        }
                    });
                    return Json.Ok(new JArray(contacts.Select(c => c.DeepClone())));
                }
            });

            api.MapGet("/connect/scriptingengine/report/filterautocomplete/{type}", (string type, HttpRequest req) =>
            {
                long propertyId = Number(req, "propertyorlist") + Number(req, "property");
                lock (store.Lock)
                {
                    IEnumerable<JObject> rows;
                    switch (type.ToLowerInvariant())
                    {
                        case "comminspectiontemplate":
                            rows = Json.Objects(store.List("inspectionTemplates"))
                                .Where(t => !Json.Bool(t, "IsInactive") && (propertyId == 0 || Json.Long(t, "PropertyId") == 0 || Json.Long(t, "PropertyId") == propertyId))
                                .Select(t => Row(Json.Long(t, "Id"), Json.Str(t, "Name"), Json.Str(t, "Category")));
                            break;
                        case "vendor":
                            rows = VendorsOf(store, propertyId).Select(v => Row(Json.Long(v, "ID"), Json.Str(v, "Name"), Json.Str(v, "Code")));
                            break;
                        case "tenant":
                            rows = store.SetupList("TenantList").OfType<JObject>()
                                .Where(t => propertyId == 0 || Json.Long(t, "PropertyId") == propertyId)
                                .Select(t => Row(Json.Long(t, "ID"), Json.Str(t, "LastName"), Json.Str(t, "Code")));
                            break;
                        case "propertyorlist":
                            rows = store.SetupList("PropertyList").OfType<JObject>().Select(p => Row(Json.Long(p, "ID"), Json.Str(p, "Name"), Json.Str(p, "Code")));
                            break;
                        case "equipmentorcomponent":
                            rows = Json.Objects(store.List("equipment"))
                                .Where(e => propertyId == 0 || Json.Long(e, "PropertyId") == propertyId)
                                .Select(e => Row(Json.Long(e, "ID"), Json.Str(e, "Name"), Json.Str(e, "EquipmentTypeName")));
                            break;
                        default:
                            rows = Enumerable.Empty<JObject>();
                            break;
                    }
                    return Json.Ok(new JArray(rows));
                }
            });

            api.MapGet("/connect/equipmenttypes", () =>
            {
                lock (store.Lock)
                {
                    return Json.Ok(store.List("equipmentTypes").DeepClone());
                }
            });

            api.MapGet("/connect/equipment", (HttpRequest req) =>
            {
                var properties = Json.Split(req.Query["properties"]);
                var types = Json.Split(req.Query["equipmentTypes"]);
                lock (store.Lock)
                {
                    var list = Json.Objects(store.List("equipment")).Where(e =>
                        Json.Long(e, "ParentEquipmentId") == 0 &&
                        (properties.Count == 0 || properties.Contains(Json.Str(e, "PropertyId"))) &&
                        (types.Count == 0 || types.Contains(Json.Str(e, "EquipmentTypeId"))));
                    return Json.Ok(new JArray(list.Select(e => EquipmentOut(store, e, false))));
                }
            });

            api.MapGet("/connect/equipment/{id:long}", (long id) =>
            {
                lock (store.Lock)
                {
                    var eq = store.Find("equipment", id);
                    return eq == null ? Json.Error(404, $"Equipment {id} was not found.") : Json.Ok(EquipmentOut(store, eq, true));
                }
            });
        }

        public static long Number(HttpRequest req, string name)
        {
            long.TryParse(req.Query[name].ToString(), out long value);
            return value;
        }

        private static JObject Row(long id, string label, string label2)
        {
            return new JObject { ["ID"] = id, ["label"] = label, ["label2"] = label2, ["label3"] = null };
        }

        /// <summary>
        /// Vendors serving a property (all vendors when no property is given).
        /// </summary>
        private static IEnumerable<JObject> VendorsOf(Store store, long propertyId)
        {
            return Json.Objects(store.List("vendors")).Where(v => propertyId == 0 || Json.Get(v, "PropertyIds")?.Values<long>().Contains(propertyId) != false);
        }

        /// <summary>
        /// Equipment with its components; the full form adds history, PM templates, warranties,
        /// user-defined fields and attachments, as the equipment page reads them.
        /// </summary>
        private static JObject EquipmentOut(Store store, JObject eq, bool full)
        {
            var o = (JObject)eq.DeepClone();
            long id = Json.Long(o, "ID");
            var components = Json.Objects(store.List("equipment")).Where(c => Json.Long(c, "ParentEquipmentId") == id).ToList();
            o["Components"] = new JArray(components.Select(c => EquipmentOut(store, c, false)));
            if (!full)
            {
                return o;
            }
            var pms = Json.Objects(store.List("pms")).Where(p => Json.Long(p, "EquipmentId") == id).ToList();
            o["TaskHistory"] = new JArray(pms.Select(p => new JObject
            {
                ["Id"] = Json.Long(p, "ID"),
                ["EquipmentId"] = id,
                ["ScheduledDate"] = Json.Get(p, "ScheduledDate")?.DeepClone(),
                ["CompletedDate"] = Json.Get(p, "CompletedDate")?.DeepClone(),
                ["Status"] = Json.Str(p, "Status"),
                ["Category"] = Json.Str(p, "Category"),
                ["Description"] = Json.Str(p, "PMTemplateName"),
                ["Result"] = Json.Get(p, "Result")?.DeepClone()
            }));
            o["WorkOrderHistory"] = new JArray(Json.Objects(store.List("workOrders"))
                .Where(w => Json.Objects(Json.Get(w, "EquipmentList")).Any(x => Json.Long(x, "EquipmentId") == id))
                .Select(w => new JObject
                {
                    ["Id"] = Json.Long(w, "ID"),
                    ["EquipmentId"] = id,
                    ["ScheduledDate"] = Json.Get(w, "ScheduledDate")?.DeepClone(),
                    ["CompletedDate"] = Json.Get(w, "WorkCompletedDate")?.DeepClone(),
                    ["Status"] = Json.Str(w, "Status"),
                    ["Category"] = Json.Str(w, "Category"),
                    ["Priority"] = Json.Str(w, "Priority"),
                    ["Description"] = Json.Str(w, "BriefDescription")
                }));
            o["InspectionHistory"] = new JArray(Json.Objects(store.List("inspections"))
                .Where(i => Json.Objects(Json.Get(i, "Details")).Any(d => Json.Long(d, "EquipmentId") == id))
                .Select(i => new JObject
                {
                    ["Id"] = Json.Long(i, "ID"),
                    ["EquipmentId"] = id,
                    ["ScheduledDate"] = Json.Get(i, "ScheduledDate")?.DeepClone(),
                    ["CompletedDate"] = Json.Get(i, "CompletedDate")?.DeepClone(),
                    ["Status"] = Json.Str(i, "Status"),
                    ["Category"] = Json.Str(i, "Category"),
                    ["Description"] = Json.Str(i, "CommInspectionTemplateName"),
                    ["Result"] = Json.Get(i, "Result")?.DeepClone()
                }));
            o["PMTemplates"] = new JArray(Json.Objects(store.List("pmTemplates"))
                .Where(t => Json.Long(t, "EquipmentId") == id || (Json.Long(t, "EquipmentId") == 0 && Json.Long(t, "EquipmentTypeId") == Json.Long(eq, "EquipmentTypeId")))
                .Select(t => t.DeepClone()));
            o["EquipmentListPMTemplates"] = new JArray();
            o["EquipmentListXrefs"] = new JArray();
            Json.Arr(o, "Warranties");
            var udfs = Json.Arr(o, "UserDefinedFields");
            while (udfs.Count < 8)
            {
                udfs.Add(JValue.CreateNull());
            }
            o["Attachments"] = store.AttachmentsOf(Json.EquipmentType, id);
            var done = pms.Select(p => Json.Date(p, "CompletedDate")).Where(d => d.HasValue).ToList();
            o["LastServiceDate"] = done.Count > 0 ? Json.DateText(done.Max().Value) : null;
            o["OverduePMCount"] = pms.Count(p => Json.Date(p, "CompletedDate") == null && Json.Date(p, "ScheduledDate") < DateTime.Today);
            o["IncompletePMCount"] = pms.Count(p => Json.Date(p, "CompletedDate") == null);
            o["FailurePMCount"] = pms.Count(p => Json.Long(p, "Result") == 2 || Json.Str(p, "Result") == "Fail");
            return o;
        }
    }
}
