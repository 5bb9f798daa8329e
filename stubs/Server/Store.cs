// Stand-in of the company's server: the data it answers from, held in memory, loaded at start from
// seed.json beside the program and changed by what the app uploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public class Store
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        /// <summary>
        /// Every route holds this while it reads or changes the data.
        /// </summary>
        public readonly object Lock = new object();

        public JObject Data { get; private set; }

        private long lastId = 100000;
        private long lastVersion;

        /// <summary>
        /// Loads the seed. A text value "@today", "@today-2" or "@today+1T14:30" becomes that date
        /// (local time), so the seed's work stays current.
        /// </summary>
        public static Store Load(string path)
        {
            var store = new Store { Data = (JObject)Json.Parse(File.ReadAllText(path)) };
            foreach (var value in store.Data.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            {
                var m = Regex.Match((string)value, @"^@today(?<days>[+-]\d+)?(T(?<time>\d\d:\d\d))?$");
                if (m.Success)
                {
                    DateTime date = DateTime.Today.AddDays(m.Groups["days"].Success ? int.Parse(m.Groups["days"].Value) : 0);
                    if (m.Groups["time"].Success)
                    {
                        date = date.Add(TimeSpan.Parse(m.Groups["time"].Value));
                    }
                    value.Value = Json.DateText(date);
                }
            }
            foreach (var item in store.List("workOrders").Concat(store.List("pms")).Concat(store.List("inspections")).OfType<JObject>())
            {
                store.Touch(item);
            }
            return store;
        }

        public JObject Setup
        {
            get { return (JObject)Data["setup"]; }
        }

        public JArray List(string name)
        {
            if (!(Data[name] is JArray list))
            {
                list = new JArray();
                Data[name] = list;
            }
            return list;
        }

        public JArray SetupList(string name)
        {
            return Json.Arr(Setup, name);
        }

        public long NewId()
        {
            return ++lastId;
        }

        /// <summary>
        /// Gives the item a new row version; the app compares these to find changed work.
        /// </summary>
        public void Touch(JObject item)
        {
            Json.Set(item, "MaxRowVersion", ++lastVersion);
        }

        public static JObject ById(JToken list, long id)
        {
            return Json.Objects(list).FirstOrDefault(o => Json.Long(o, "ID") == id);
        }

        public JObject Find(string list, long id)
        {
            return ById(List(list), id);
        }

        public JObject EmployeeByEmail(string email)
        {
            return Json.Objects(List("employees")).FirstOrDefault(e => string.Equals(Json.Str(e, "Email"), (email ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public string EmployeeName(long id)
        {
            var e = Find("employees", id);
            return e == null ? null : Json.Str(e, "FullName");
        }

        /// <summary>
        /// Fills names and codes the app shows from the ids an uploaded item carries, where blank.
        /// </summary>
        public void FillNames(JObject item)
        {
            FillName(item, "PropertyId", SetupList("PropertyList"), ("PropertyName", "Name"), ("PropertyCode", "Code"));
            FillName(item, "BuildingId", SetupList("BuildingList"), ("BuildingCode", "Code"));
            FillName(item, "FloorId", SetupList("FloorList"), ("FloorCode", "Code"));
            FillName(item, "UnitId", SetupList("UnitList"), ("UnitCode", "Code"));
            FillName(item, "TenantId", SetupList("TenantList"), ("TenantName", "LastName"));
            FillName(item, "VendorId", List("vendors"), ("VendorName", "Name"));
            FillName(item, "EmployeeAssignedId", List("employees"), ("EmployeeName", "FullName"));
            FillName(item, "EmployeeId", List("employees"), ("EmployeeName", "FullName"));
            FillName(item, "PersonId", List("employees"), ("PersonName", "FullName"));
        }

        private static void FillName(JObject item, string idName, JArray source, params (string Target, string From)[] names)
        {
            long id = Json.Long(item, idName);
            var found = id > 0 ? ById(source, id) : null;
            if (found == null)
            {
                return;
            }
            foreach (var (target, from) in names)
            {
                if (string.IsNullOrWhiteSpace(Json.Str(item, target)))
                {
                    Json.Set(item, target, Json.Get(found, from)?.DeepClone());
                }
            }
        }

        /// <summary>
        /// Adds or updates the children an upload carries (labors, materials, memos, details):
        /// ID 0 or below is new and gets a server id, IsDeleted removes. Returns old id to new id.
        /// </summary>
        public Dictionary<long, long> Upsert(JArray list, JToken incoming, string parentKey, long parentId, List<JObject> saved = null)
        {
            var ids = new Dictionary<long, long>();
            foreach (var item in Json.Objects(incoming).ToList())
            {
                long id = Json.Long(item, "ID");
                var existing = id > 0 ? ById(list, id) : null;
                if (Json.Bool(item, "IsDeleted"))
                {
                    existing?.Remove();
                    saved?.Add((JObject)item.DeepClone());
                    continue;
                }
                if (existing == null)
                {
                    existing = new JObject { ["ID"] = NewId() };
                    list.Add(existing);
                    ids[id] = Json.Long(existing, "ID");
                }
                Json.Apply(existing, item, "ID");
                Json.Set(existing, parentKey, parentId);
                FillNames(existing);
                saved?.Add(existing);
            }
            return ids;
        }

        public JObject AddAttachment(int type, long objectId, JObject source)
        {
            var att = new JObject { ["ID"] = NewId() };
            Json.Apply(att, source, "ID");
            long id = Json.Long(att, "ID");
            Json.Set(att, "ObjectType", type);
            Json.Set(att, "ObjectId", objectId);
            if (string.IsNullOrWhiteSpace(Json.Str(att, "FullFilePath")))
            {
                Json.Set(att, "FullFilePath", $"{type}/{objectId}/{id}/{Json.Str(att, "FileName")}");
            }
            if (Json.Str(att, "CreatedDate") == null)
            {
                Json.Set(att, "CreatedDate", Json.DateText(DateTime.Now));
            }
            List("attachments").Add(att);
            TouchOwner(type, objectId);
            return att;
        }

        /// <summary>
        /// The attachments an uploaded object carries that the server does not have yet (not by id,
        /// nor by file name, as a repeated upload would be).
        /// </summary>
        public void AddNewAttachments(int type, long objectId, JToken sent)
        {
            var known = AttachmentsOf(type, objectId).OfType<JObject>().ToList();
            foreach (var att in Json.Objects(sent))
            {
                if (!known.Any(k => Json.Long(k, "ID") == Json.Long(att, "ID") || Json.Str(k, "FileName") == Json.Str(att, "FileName")))
                {
                    known.Add(AddAttachment(type, objectId, att));
                }
            }
        }

        /// <summary>
        /// Attachments of one object, without their data (the app downloads that on demand).
        /// </summary>
        public JArray AttachmentsOf(int type, long objectId)
        {
            var result = new JArray();
            foreach (var att in Json.Objects(List("attachments")).Where(a => Json.PointerType(Json.Str(a, "ObjectType")) == type && Json.Long(a, "ObjectId") == objectId))
            {
                var copy = (JObject)att.DeepClone();
                Json.Set(copy, "Data", JValue.CreateNull());
                result.Add(copy);
            }
            return result;
        }

        public static bool IsImage(JObject attachment)
        {
            string name = Json.Str(attachment, "FileName") ?? "";
            return ImageExtensions.Any(e => name.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        }

        public JObject AddSignature(int type, long recordId, JObject source)
        {
            var sig = new JObject { ["ID"] = NewId() };
            Json.Apply(sig, source, "ID");
            Json.Set(sig, "Type", type);
            Json.Set(sig, "RecordId", recordId);
            List("signatures").Add(sig);
            TouchOwner(type, recordId);
            return sig;
        }

        public JArray SignaturesOf(int type, long recordId)
        {
            return new JArray(Json.Objects(List("signatures"))
                .Where(s => Json.PointerType(Json.Str(s, "Type")) == type && Json.Long(s, "RecordId") == recordId)
                .Select(s => s.DeepClone()));
        }

        /// <summary>
        /// The work order, PM or inspection an attachment or signature belongs to gets a new row
        /// version, as a change of its children.
        /// </summary>
        public void TouchOwner(int type, long objectId)
        {
            JObject owner = null;
            switch (type)
            {
                case Json.WorkOrderType:
                    owner = Find("workOrders", objectId);
                    break;
                case Json.PMType:
                    owner = Find("pms", objectId);
                    break;
                case Json.PMDetailType:
                    owner = Json.Objects(List("pms")).FirstOrDefault(p => ById(Json.Get(p, "Details"), objectId) != null);
                    break;
                case Json.InspectionType:
                    owner = Find("inspections", objectId);
                    break;
                case Json.InspectionDetailType:
                    owner = Json.Objects(List("inspections")).FirstOrDefault(i => ById(Json.Get(i, "Details"), objectId) != null);
                    break;
            }
            if (owner != null)
            {
                Touch(owner);
            }
        }

        /// <summary>
        /// A work order as the app reads it: child lists present, attachments and signature from
        /// their stores (AttachmentCount counts the files that are not images, as its attachment
        /// list shows), seven user-defined fields.
        /// </summary>
        public JObject WorkOrderOut(JObject wo)
        {
            var o = (JObject)wo.DeepClone();
            long id = Json.Long(o, "ID");
            foreach (var name in new[] { "Labors", "Materials", "Memos", "VendorProposals", "EquipmentList" })
            {
                Json.Arr(o, name);
            }
            var udfs = Json.Arr(o, "UserDefinedFields");
            while (udfs.Count < 7)
            {
                udfs.Add(JValue.CreateNull());
            }
            var atts = AttachmentsOf(Json.WorkOrderType, id);
            Json.Set(o, "Attachments", atts);
            Json.Set(o, "AttachmentCount", atts.OfType<JObject>().Count(a => !IsImage(a)));
            Json.Set(o, "ImageCount", atts.OfType<JObject>().Count(IsImage));
            Json.Set(o, "Signature", SignaturesOf(Json.WorkOrderType, id).LastOrDefault());
            return o;
        }

        public JObject DetailOut(JObject detail, int type)
        {
            var o = (JObject)detail.DeepClone();
            var atts = AttachmentsOf(type, Json.Long(o, "ID"));
            Json.Set(o, "Attachments", atts);
            Json.Set(o, "AttachmentCount", atts.OfType<JObject>().Count(a => !IsImage(a)));
            Json.Set(o, "ImageCount", atts.OfType<JObject>().Count(IsImage));
            return o;
        }

        public JObject PMOut(JObject pm)
        {
            return TaskOut(pm, Json.PMType, Json.PMDetailType);
        }

        public JObject InspectionOut(JObject insp)
        {
            var o = TaskOut(insp, Json.InspectionType, Json.InspectionDetailType);
            Json.Arr(o, "SignatureSetup");
            return o;
        }

        private JObject TaskOut(JObject task, int type, int detailType)
        {
            var o = (JObject)task.DeepClone();
            long id = Json.Long(o, "ID");
            Json.Set(o, "Details", new JArray(Json.Objects(Json.Get(task, "Details")).Select(d => DetailOut(d, detailType))));
            Json.Arr(o, "Labors");
            Json.Set(o, "Signatures", SignaturesOf(type, id));
            Json.Set(o, "Documents", AttachmentsOf(type, id));
            Json.Set(o, "HasImages", Json.Objects(Json.Get(o, "Details")).Any(d => Json.Long(d, "ImageCount") > 0));
            return o;
        }
    }
}
