// Stand-in of the company's server: JSON helpers. Entities are kept as JObjects with the names the app
// uses; names are matched without regard to case, as the app's own deserialiser does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server.Stub
{
    public static class Json
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Numbers of the app's PointerTypeEnum, so that a type sent by name (the attachment delete
        /// route) or by number (JSON bodies, other routes) compares alike.
        /// </summary>
        private static readonly Dictionary<string, int> PointerTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Property", 3 }, { "Unit", 4 }, { "WorkOrder", 25 }, { "Asset", 28 }, { "Building", 239 }, { "Room", 567 },
            { "DueDiligenceProperty", 20015 }, { "DueDiligenceUnit", 20016 }, { "WOVendorProposal", 22010 }, { "WOVendorCafeSetup", 22011 },
            { "CommInspection", 22012 }, { "CommInspectionDetail", 22013 }, { "PMTemplate", 22014 }, { "PMTemplateDetail", 22015 },
            { "PM", 22016 }, { "PMDetail", 22017 }, { "Equipment", 22018 }, { "CommInspectionTemplate", 22019 },
            { "CommInspectionTemplateDetail", 22020 }, { "Floor", 9001 }
        };

        public const int WorkOrderType = 25;
        public const int PMType = 22016;
        public const int PMDetailType = 22017;
        public const int InspectionType = 22012;
        public const int InspectionDetailType = 22013;
        public const int EquipmentType = 22018;

        public static JToken Parse(string text)
        {
            return JsonConvert.DeserializeObject<JToken>(text, Settings);
        }

        public static JProperty Prop(JObject o, string name)
        {
            return o.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static JToken Get(JObject o, string name)
        {
            return Prop(o, name)?.Value;
        }

        public static void Set(JObject o, string name, JToken value)
        {
            var p = Prop(o, name);
            if (p != null)
            {
                p.Value = value ?? JValue.CreateNull();
            }
            else
            {
                o.Add(name, value ?? JValue.CreateNull());
            }
        }

        public static string Str(JObject o, string name)
        {
            var t = Get(o, name);
            if (t == null || t.Type == JTokenType.Null)
            {
                return null;
            }
            return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        public static long Long(JObject o, string name)
        {
            long.TryParse(Str(o, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value);
            return value;
        }

        public static double Double(JObject o, string name)
        {
            double.TryParse(Str(o, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        public static bool Bool(JObject o, string name)
        {
            bool.TryParse(Str(o, name), out bool value);
            return value;
        }

        public static DateTime? Date(JObject o, string name)
        {
            return ParseDate(Str(o, name));
        }

        /// <summary>
        /// Reads the ISO form the app sends in JSON, and the culture forms DateTime.ToString gives
        /// in form fields and queries.
        /// </summary>
        public static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            foreach (var culture in new[] { CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("en-US"), CultureInfo.CurrentCulture })
            {
                if (DateTime.TryParse(text, culture, DateTimeStyles.None, out DateTime value))
                {
                    return value;
                }
            }
            return null;
        }

        public static string DateText(DateTime value)
        {
            return value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The array under name, created when missing or null.
        /// </summary>
        public static JArray Arr(JObject o, string name)
        {
            if (Get(o, name) is JArray a)
            {
                return a;
            }
            a = new JArray();
            Set(o, name, a);
            return a;
        }

        public static IEnumerable<JObject> Objects(JToken t)
        {
            return t is JArray a ? a.OfType<JObject>() : Enumerable.Empty<JObject>();
        }

        public static int PointerType(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }
            if (int.TryParse(text, out int number))
            {
                return number;
            }
            return PointerTypes.TryGetValue(text.Trim(), out number) ? number : 0;
        }

        /// <summary>
        /// A '^'-joined filter value as a set; blank gives an empty set, which means no filter.
        /// </summary>
        public static HashSet<string> Split(string text)
        {
            return new HashSet<string>((text ?? "").Split('^').Select(s => s.Trim()).Where(s => s.Length > 0), StringComparer.OrdinalIgnoreCase);
        }

        public static IResult Ok(JToken body, int status = 200)
        {
            return Results.Text(body.ToString(Formatting.None), "application/json", Encoding.UTF8, status);
        }

        /// <summary>
        /// Error bodies carry Message, the field the app shows in place of its own text.
        /// </summary>
        public static IResult Error(int status, string message)
        {
            return Ok(new JObject { ["Message"] = message }, status);
        }

        /// <summary>
        /// The app posts its objects as JSON, and its dictionaries (filters) as form fields; an empty
        /// body gives an empty object.
        /// </summary>
        public static async Task<JToken> ReadBody(HttpRequest request)
        {
            string text;
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync();
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JObject();
            }
            if ((request.ContentType ?? "").Contains("form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                var form = new JObject();
                foreach (var pair in QueryHelpers.ParseQuery(text))
                {
                    form[pair.Key] = FormValue(pair.Value.ToString());
                }
                return form;
            }
            try
            {
                return Parse(text);
            }
            catch (JsonException)
            {
                return new JObject();
            }
        }

        private static JToken FormValue(string value)
        {
            if (value.Length == 0)
            {
                return JValue.CreateNull();
            }
            if (value == "True" || value == "False")
            {
                return value == "True";
            }
            if (Regex.IsMatch(value, @"^-?(0|[1-9]\d{0,14})$"))
            {
                return long.Parse(value, CultureInfo.InvariantCulture);
            }
            if (Regex.IsMatch(value, @"^-?(0|[1-9]\d{0,14})\.\d{1,10}$"))
            {
                return decimal.Parse(value, CultureInfo.InvariantCulture);
            }
            if (Regex.IsMatch(value, @"^\d{1,4}[/.-]\d{1,2}[/.-]\d{1,4}[ T]\d{1,2}:\d{2}"))
            {
                var date = ParseDate(value);
                if (date.HasValue)
                {
                    return DateText(date.Value);
                }
            }
            return value;
        }

        /// <summary>
        /// The app's own bookkeeping of what it still has to upload; never kept by the server.
        /// </summary>
        private static readonly string[] DeviceOnly = { "IsModified", "HasLocalChanges", "OriginalJSON", "Updated", "IsSelected" };

        /// <summary>
        /// Copies the plain values of source onto target (objects and arrays are left to the
        /// caller). Text sent for a number or flag becomes that kind again.
        /// </summary>
        public static void Apply(JObject target, JObject source, params string[] skip)
        {
            foreach (var p in source.Properties().ToList())
            {
                var existing = Get(target, p.Name);
                // Lists and objects are the caller's to apply; a null sent for one keeps what is held.
                if (skip.Contains(p.Name, StringComparer.OrdinalIgnoreCase) || DeviceOnly.Contains(p.Name, StringComparer.OrdinalIgnoreCase) || p.Value is JContainer || existing is JContainer)
                {
                    continue;
                }
                JToken value = p.Value.DeepClone();
                if (p.Value.Type == JTokenType.String && existing != null)
                {
                    string s = (string)p.Value;
                    if (existing.Type == JTokenType.Integer && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                    {
                        value = l;
                    }
                    else if (existing.Type == JTokenType.Float && decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d))
                    {
                        value = d;
                    }
                    else if (existing.Type == JTokenType.Boolean && bool.TryParse(s, out bool b))
                    {
                        value = b;
                    }
                }
                Set(target, p.Name, value);
            }
        }

        /// <summary>
        /// Only the listed fields (comma-separated, any case), as list routes give for fields=id.
        /// </summary>
        public static JObject Project(JObject o, string fields)
        {
            var result = new JObject();
            foreach (var name in fields.Split(',').Select(f => f.Trim()).Append("ID"))
            {
                var p = Prop(o, name);
                if (p != null && result.Property(p.Name) == null)
                {
                    result.Add(p.Name, p.Value.DeepClone());
                }
            }
            return result;
        }
    }
}
