// 程序网络后端的替身（stand-in for the program's web back end）：内存数据，启动时从 seed.json 读入。
using System.Text.Json.Nodes;

public class Store
{
    public readonly SemaphoreSlim Gate = new(1, 1);
    public JsonObject Root { get; }

    public Store(string seedPath)
    {
        Root = JsonNode.Parse(File.ReadAllText(seedPath)) as JsonObject ?? new JsonObject();
    }

    public JsonArray List(string name)
    {
        if (Root[name] is not JsonArray a)
        {
            Root[name] = a = new JsonArray();
        }
        return a;
    }

    public JsonObject? Find(string list, string id) =>
        List(list).OfType<JsonObject>().FirstOrDefault(o => S(o, "_id") == id);

    public IEnumerable<JsonObject> Owned(string list, JsonObject user) =>
        List(list).OfType<JsonObject>().Where(o => S(o, "user") == S(user, "_id")).ToList();

    public JsonObject Add(string list, JsonObject item)
    {
        item["_id"] = NewId();
        List(list).Add(item);
        return item;
    }

    // 按 _id 或 shortid 找用户
    public JsonObject? FindUser(string key) =>
        List("users").OfType<JsonObject>().FirstOrDefault(o => S(o, "_id") == key || S(o, "shortid") == key);

    // 请求头 Authorization: Bearer {登录时发的令牌}
    public JsonObject? Me(HttpContext c)
    {
        var auth = c.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ") ? List("users").OfType<JsonObject>().FirstOrDefault(o => S(o, "token") == auth[7..]) : null;
    }

    public JsonObject NewUser(JsonObject? parent)
    {
        var id = NewId();
        return Add("users", new JsonObject
        {
            ["shortid"] = id[..6], ["nickname"] = "用户" + id[..4], ["uType"] = 0, ["money"] = 0, ["parent_user"] = parent == null ? null : S(parent, "_id"), ["createdAt"] = DateTime.UtcNow.ToString("o"),
        });
    }

    // 会员等级只来自已支付的会员订单
    public int MemberLevel(JsonObject user) =>
        Owned("orders", user).Where(o => S(o, "wxOrder") != null).Max(o => (int?)o["shop_member_level"]) ?? 0;

    // 用户自己的完整信息（含令牌），带会员等级
    public JsonObject Self(JsonObject user)
    {
        var o = Clone(user);
        o["member_level"] = MemberLevel(user);
        return o;
    }

    // 项目的 user 字段展开为作者的公开信息，{base} 换成请求所到的地址
    public JsonObject Out(JsonObject p)
    {
        var o = Clone(p);
        var u = S(p, "user") is string uid ? Find("users", uid) : null;
        o["user"] = u == null ? null : ServerApp.Public(u);
        return (JsonObject)JsonNode.Parse(ServerApp.Expand(o.ToJsonString()))!;
    }

    public JsonObject OutGpu(JsonObject g)
    {
        var o = Clone(g);
        var u = S(g, "user") is string uid ? Find("users", uid) : null;
        var p = S(g, "project") is string pid ? Find("projects", pid) : null;
        o["user"] = u == null ? null : ServerApp.Public(u);
        o["project"] = p == null ? null : Out(p);
        return o;
    }

    public static string NewId() => Guid.NewGuid().ToString("N")[..24];

    public static JsonObject Clone(JsonObject o) => (JsonObject)o.DeepClone();

    // 字段名不分大小写（客户端有 name 也有 Name）
    public static JsonNode? Get(JsonObject o, string key) =>
        o.FirstOrDefault(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

    public static string? S(JsonObject o, string key) => Get(o, key) is JsonValue v ? v.ToString() : null;

    public static void Merge(JsonObject target, JsonObject body, params string[] locked)
    {
        foreach (var (key, value) in body.ToList())
        {
            if (locked.Contains(key, StringComparer.OrdinalIgnoreCase)) continue;
            foreach (var old in target.Where(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Key).ToList())
            {
                target.Remove(old);
            }
            target[key] = value?.DeepClone();
        }
    }
}
