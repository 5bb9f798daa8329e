// Stand-in of the company's server: attachments (upload, update, delete, download, thumbnails,
// equipment attachments) and signatures.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class AttachmentRoutes
    {
        public static void Map(RouteGroupBuilder api, Store store)
        {
            api.MapPost("/connect/attachments", (HttpRequest req) => Save(store, req));
            api.MapPost("/connect/attachments/update", (HttpRequest req) => Save(store, req));

            // The app names the object type here (WorkOrder, PMDetail, ...); the attachment is the
            // one of the body (by id, else by file name).
            api.MapPost("/connect/attachments/{type}/{objectId:long}/delete", async (string type, long objectId, HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                int pointerType = Json.PointerType(type);
                lock (store.Lock)
                {
                    var att = Json.Objects(store.List("attachments")).FirstOrDefault(a =>
                        Json.PointerType(Json.Str(a, "ObjectType")) == pointerType && Json.Long(a, "ObjectId") == objectId &&
                        (Json.Long(body, "ID") > 0 ? Json.Long(a, "ID") == Json.Long(body, "ID") : Json.Str(a, "FileName") == Json.Str(body, "FileName")));
                    if (att == null)
                    {
                        return Json.Error(404, "The attachment was not found.");
                    }
                    att.Remove();
                    store.TouchOwner(pointerType, objectId);
                    return Json.Ok(true);
                }
            });

            // The file itself, found by its path.
            api.MapGet("/connect/attachments/{type:int}", (int type, HttpRequest req) =>
            {
                string path = req.Query["filename"];
                lock (store.Lock)
                {
                    var att = Json.Objects(store.List("attachments")).FirstOrDefault(a => Json.PointerType(Json.Str(a, "ObjectType")) == type && Json.Str(a, "FullFilePath") == path);
                    if (att == null)
                    {
                        return Results.NotFound();
                    }
                    return Results.Bytes(Convert.FromBase64String(Json.Str(att, "Data") ?? ""), ContentType(Json.Str(att, "FileName")));
                }
            });

            api.MapGet("/connect/attachments/thumbnails/{id:long}", (long id) =>
            {
                lock (store.Lock)
                {
                    var att = Store.ById(store.List("attachments"), id);
                    return att == null ? Json.Error(404, "The attachment was not found.") : Json.Ok(Json.Str(att, "Data") ?? "");
                }
            });

            api.MapGet("/connect/attachments/equipment/export", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    return Json.Ok(store.AttachmentsOf(Json.EquipmentType, SetupRoutes.Number(req, "id")));
                }
            });

            api.MapPost("/connect/signatures", async (HttpRequest req) =>
            {
                var body = await Json.ReadBody(req) as JObject ?? new JObject();
                int type = Json.PointerType(Json.Str(body, "Type"));
                long record = Json.Long(body, "RecordId");
                lock (store.Lock)
                {
                    var sig = Store.ById(store.List("signatures"), Json.Long(body, "ID"));
                    if (sig == null)
                    {
                        sig = store.AddSignature(type, record, body);
                    }
                    else
                    {
                        Json.Apply(sig, body, "ID", "Type", "RecordId");
                        store.TouchOwner(type, record);
                    }
                    return Json.Ok(sig.DeepClone());
                }
            });
        }

        /// <summary>
        /// New attachment (id 0 or below, or unknown) or a change of one (data, description, name).
        /// Answers it without its data, which the app already holds.
        /// </summary>
        private static async System.Threading.Tasks.Task<IResult> Save(Store store, HttpRequest req)
        {
            var body = await Json.ReadBody(req) as JObject ?? new JObject();
            int type = Json.PointerType(Json.Str(body, "ObjectType"));
            long objectId = Json.Long(body, "ObjectId");
            if (type == 0 || objectId <= 0)
            {
                return Json.Error(400, "The attachment has no object it belongs to.");
            }
            lock (store.Lock)
            {
                var att = Store.ById(store.List("attachments"), Json.Long(body, "ID"));
                if (att == null)
                {
                    att = store.AddAttachment(type, objectId, body);
                }
                else
                {
                    // A change without data (description, name) keeps the file.
                    Json.Apply(att, body, "ID", "ObjectType", "ObjectId", "FullFilePath", string.IsNullOrEmpty(Json.Str(body, "Data")) ? "Data" : "");
                    store.TouchOwner(type, objectId);
                }
                var answer = (JObject)att.DeepClone();
                Json.Set(answer, "Data", "");
                return Json.Ok(answer);
            }
        }

        private static string ContentType(string fileName)
        {
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }
}
