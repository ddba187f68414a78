// Stand-in for the restaurant's back-office REST API (nomenclature): serves the paths
// IikoApiClient calls, from its own seed file (backoffice-seed.json), keeping groups and
// products while it runs. Plain HTTP on 127.0.0.1.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Stubs.BackOffice
{
    public class Entity
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("deleted")]
        public bool Deleted { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Parent { get; set; }
        [JsonProperty("num", NullValueHandling = NullValueHandling.Ignore)]
        public string Num { get; set; }
        [JsonProperty("mainUnit", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? MainUnit { get; set; }
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
    }

    public class BackOfficeSeed
    {
        /// <summary>Login to password hash.</summary>
        public Dictionary<string, string> Users { get; set; } = new Dictionary<string, string>();
        public List<Entity> MeasureUnits { get; set; } = new List<Entity>();
        public List<Entity> Groups { get; set; } = new List<Entity>();
        public List<Entity> Products { get; set; } = new List<Entity>();
    }

    public class BackOfficeServer : JsonHttpServer
    {
        private const string V2 = "/resto/api/v2/entities/";
        private readonly BackOfficeSeed _data;
        private readonly HashSet<string> _keys = new HashSet<string>();

        public BackOfficeServer(string seedPath)
        {
            _data = JsonConvert.DeserializeObject<BackOfficeSeed>(File.ReadAllText(seedPath));
        }

        public IReadOnlyList<Entity> Groups => _data.Groups;

        public IReadOnlyList<Entity> Products => _data.Products;

        public static void Main(string[] args)
        {
            RunMain(args, seed => new BackOfficeServer(seed), "backoffice-seed.json");
        }

        protected override object Handle(StubRequest request, JToken body)
        {
            var path = request.Path;
            var q = request.Query;
            if (path == "/resto/api/auth")
            {
                if (q["login"] == null || !_data.Users.TryGetValue(q["login"], out string hash) || hash != q["pass"])
                    throw new HttpError(401, "UNAUTHORIZED", "Wrong login or password");
                var key = Guid.NewGuid().ToString();
                _keys.Add(key);
                return key;
            }
            if (path == "/resto/api/logout")
            {
                _keys.Remove(q["key"] ?? "");
                return "";
            }
            if (!path.StartsWith(V2))
                throw new HttpError(404, "NOT_FOUND", $"Unknown path {path}");
            // The session key is read only from the "key" cookie, and a key stays valid until
            // logout, whereas the real back-office lets its keys time out, so a client that never
            // signs in again keeps working here.
            if (!_keys.Contains(request.Cookies.TryGetValue("key", out string cookie) ? cookie : ""))
                throw new HttpError(401, "UNAUTHORIZED", "Session key is missing or expired");
            bool includeDeleted = q["includeDeleted"] == "true";
            switch (path.Substring(V2.Length))
            {
                case "products/group/list":
                    return _data.Groups.Where(x => includeDeleted || !x.Deleted);
                case "products/group/save":
                    return Saved(Add(_data.Groups, new Entity { Name = (string)body["name"] }));
                case "products/group/update":
                    var group = Find(_data.Groups, body);
                    group.Name = (string)body["name"] ?? group.Name;
                    return Saved(group);
                case "products/list":
                    return _data.Products.Where(x => includeDeleted || !x.Deleted);
                case "products/save":
                    var parent = (Guid?)body["parent"];
                    if (parent != null && !_data.Groups.Any(x => x.Id == parent && !x.Deleted))
                        return new { result = "ERROR", errors = new[] { new { code = "GROUP_NOT_FOUND", value = $"Group {parent} not found" } }, response = (object)null };
                    return Saved(Add(_data.Products, new Entity { Name = (string)body["name"], Parent = parent, MainUnit = (Guid?)body["mainUnit"], Type = (string)body["type"] ?? "GOODS" }));
                case "products/restore":
                    return Restore(body["items"].Select(x => Find(_data.Products, x)).ToList());
                case "list":
                    if (q["rootType"] != "MeasureUnit")
                        throw new HttpError(400, "BAD_REQUEST", $"Unknown root type {q["rootType"]}");
                    return _data.MeasureUnits.Where(x => includeDeleted || !x.Deleted);
                default:
                    throw new HttpError(404, "NOT_FOUND", $"Unknown path {path}");
            }
        }

        private static Entity Find(List<Entity> entities, JToken body)
        {
            var id = (Guid?)body["id"];
            return entities.FirstOrDefault(x => x.Id == id) ?? throw new HttpError(404, "NOT_FOUND", $"Entity {id} not found");
        }

        private static Entity Add(List<Entity> entities, Entity entity)
        {
            entity.Id = Guid.NewGuid();
            entity.Num = (entities.Select(x => long.TryParse(x.Num, out long n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
            entities.Add(entity);
            return entity;
        }

        private static object Saved(Entity entity)
        {
            return new { result = "SUCCESS", errors = new object[0], response = entity };
        }

        /// <summary>Restores what can be restored; a product whose group or measure unit is deleted can't be.</summary>
        private object Restore(List<Entity> products)
        {
            var errors = new List<object>();
            foreach (var product in products)
            {
                if (_data.Groups.Any(x => x.Id == product.Parent && x.Deleted) || _data.MeasureUnits.Any(x => x.Id == product.MainUnit && x.Deleted))
                    errors.Add(new { code = "CANNOT_RESTORE", value = $"Product \"{product.Name}\" cannot be restored: its group or measure unit is deleted" });
                else
                    product.Deleted = false;
            }
            return new { result = errors.Count == 0 ? "SUCCESS" : "ERROR", errors, response = (object)null };
        }
    }
}
