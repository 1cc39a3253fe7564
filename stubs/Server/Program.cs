// 程序网络后端的替身（stand-in for the program's web back end）：
// 数据在内存里，启动时读 seed.json；地址与 src/Helpers/GlobalData.cs 一致，答复的形状与 HttpUtils 的解析一致。
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.StaticFiles;
using QRCoder;

ServerApp.Create(args).Run();

public static class ServerApp
{
    // 项目状态，与 EProjectStatus 一致（0 为已下架）
    const int Online = 1, UnderReview = 2, Rejected = 4;

    // 本次请求所到的地址：种子里的 {base} 在答复时换成它
    static readonly AsyncLocal<string> Here = new();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5180");
        }
        var db = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        // 支付没有任何地址能标为已支付；只有测试在进程内经这个 Store 改订单
        builder.Services.AddSingleton(db);
        var app = builder.Build();
        var files = new Dictionary<string, (string name, byte[] bytes)>();
        Packages.Load(Path.Combine(AppContext.BaseDirectory, "packages"), files);
        Packages.Describe(db, files);

        // 统一加锁：内存数据只在锁内读写
        app.Use(async (ctx, next) =>
        {
            await db.Gate.WaitAsync();
            Here.Value = Base(ctx);
            try { await next(); } finally { db.Gate.Release(); }
        });

        // ---------- 更新检查：AutoUpdater 读的 XML，取自种子的 update ----------
        app.MapGet("/update/update.xml", () => Results.Text(Expand(new XElement("item",
            new XElement("version", (string?)db.Root["update"]?["version"]),
            new XElement("url", (string?)db.Root["update"]?["url"])).ToString()), "application/xml"));

        // ---------- 登录 ----------
        app.MapGet("/login/wx", (HttpContext c, string pcid) =>
            Results.Text(Qr($"{Base(c)}/login/scan?pcid={Uri.EscapeDataString(pcid)}")));
        // 代表手机扫码（打开二维码里的地址，或 POST）：把用户（user 参数，缺省则新建）绑定到该设备，并发给新令牌；
        // 新用户可带邀请人（inviter 为其 shortid），代表手机是从邀请链接 {ShareHost}/i/{shortid} 进来的
        app.MapMethods("/login/scan", new[] { "GET", "POST" }, (string pcid, string? user, string? inviter) =>
        {
            var parent = inviter == null ? null : db.FindUser(inviter);
            if (inviter != null && parent == null) return Err(404, "邀请人不存在");
            var u = user == null ? db.NewUser(parent) : db.FindUser(user);
            if (u == null) return Err(404, "用户不存在");
            foreach (var o in db.List("users").OfType<JsonObject>().Where(o => Store.S(o, "pcid") == pcid)) o["pcid"] = null;
            u["pcid"] = pcid;
            u["token"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            return Results.Json(new { message = "登录成功", _id = Store.S(u, "_id") });
        });

        // ---------- 用户 ----------
        app.MapGet("/publish/users/{key}", (string key) =>
        {
            var byDevice = db.List("users").OfType<JsonObject>().FirstOrDefault(o => Store.S(o, "pcid") == key);
            if (byDevice != null) return Enc(db.Self(byDevice));
            var u = db.FindUser(key);
            return u == null ? Err(404, "用户不存在") : Enc(Public(u));
        });
        app.MapPut("/users/{id}", async (HttpContext c, string id) =>
        {
            var me = db.Me(c);
            var u = db.FindUser(id);
            if (me == null || u == null) return Err(401, "请先登录");
            if (me != u && !IsAdmin(me)) return Err(403, "无权修改该用户");
            Store.Merge(u, await Body(c), "_id", "shortid", "uType", "member_level", "money", "pcid", "token", "Devices", "parent_user");
            var self = db.Self(u);
            // 令牌只给本人
            if (me != u) self.Remove("token");
            return Results.Json(self);
        });
        app.MapGet("/users/logout/{id}", (HttpContext c, string id) =>
        {
            var me = db.Me(c);
            if (me == null || Store.S(me, "_id") != id) return Err(401, "请先登录");
            me["pcid"] = null;
            return Results.Json(db.Self(me));
        });
        // 机构版设备激活是授权检查：替身一律拒绝
        app.MapGet("/users/devices/{id}", () => Err(403, "设备激活不可用"));
        app.MapGet("/users/mobile_qr", (HttpContext c) =>
        {
            var me = db.Me(c);
            return me == null ? Err(401, "请先登录") : Results.Text(Qr($"{Base(c)}/bp"));
        });
        // 我邀请的用户，各带其邀请的用户（subUsers）
        IEnumerable<JsonObject> Invited(JsonObject u) => db.List("users").OfType<JsonObject>().Where(o => Store.S(o, "parent_user") == Store.S(u, "_id"));
        app.MapGet("/inviters", (HttpContext c) => Mine(c, db, me => Results.Json(new
        {
            data = Arr(Invited(me).Select(o => { var p = Public(o); p["subUsers"] = Arr(Invited(o).Select(Public)); return p; }))
        })));
        app.MapGet("/commission", (HttpContext c) => Mine(c, db, me => Enc(Arr(db.Owned("commissions", me)))));

        // ---------- 提现 ----------
        app.MapGet("/withdrawal", (HttpContext c) => Mine(c, db, me => Enc(Arr(db.Owned("withdrawals", me)))));
        app.MapPost("/withdrawal", async (HttpContext c) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var amount = (int?)(await Body(c))["amount"] ?? 0;
            var money = (int?)me["money"] ?? 0;
            if (amount <= 0 || amount > money) return Err(400, "余额不足");
            me["money"] = money - amount;
            var w = db.Add("withdrawals", new JsonObject { ["user"] = Store.S(me, "_id"), ["amount"] = amount, ["status"] = 0, ["createdAt"] = Now() });
            return Results.Json(w);
        });

        // ---------- 项目 ----------
        IResult Published() => Enc(Arr(db.List("projects").OfType<JsonObject>().Where(p => Status(p) == Online).Select(db.Out)));
        app.MapGet("/cdn/projects", Published);
        app.MapGet("/publish/projects/{id}", (HttpContext c, string id) =>
        {
            var p = db.Find("projects", id);
            var me = db.Me(c);
            if (p == null || (Status(p) != Online && !CanEdit(me, p))) return Err(404, "项目不存在");
            return Enc(new JsonObject { ["bean"] = db.Out(p), ["PosterSrc"] = Store.S(p, "poster") });
        });
        app.MapGet("/projects", (HttpContext c) => Mine(c, db, me => Enc(Arr(db.Owned("projects", me).Select(db.Out)))));
        app.MapGet("/projects/user/{uid}", (string uid) => Enc(Arr(db.List("projects").OfType<JsonObject>()
            .Where(p => Store.S(p, "user") == uid && Status(p) == Online).Select(db.Out))));
        app.MapGet("/projects/num/{uid}", (string uid) => Results.Json(new
        {
            data = db.List("projects").OfType<JsonObject>().Count(p => Store.S(p, "user") == uid && Status(p) == Online).ToString()
        }));
        app.MapGet("/projects/buy", (HttpContext c) => Mine(c, db, me =>
        {
            var bought = db.Owned("orders", me).Where(o => Store.S(o, "wxOrder") != null).Select(o => Store.S(o, "projectId")).ToHashSet();
            return Enc(Arr(db.List("projects").OfType<JsonObject>().Where(p => bought.Contains(Store.S(p, "_id"))).Select(db.Out)));
        }));
        app.MapGet("/projects/review", (HttpContext c) =>
        {
            var me = db.Me(c);
            if (!IsAdmin(me)) return Err(403, "只有管理员可以审核项目");
            return Enc(Arr(db.List("projects").OfType<JsonObject>().Where(p => Status(p) == UnderReview).Select(db.Out)));
        });
        app.MapPost("/projects", async (HttpContext c) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var body = await Body(c);
            if (!IsAdmin(me) && Status(body) is Online or Rejected) return Err(403, "只有管理员可以审核项目");
            body["user"] = Store.S(me, "_id");
            body["createdAt"] = Now();
            return Results.Json(db.Out(db.Add("projects", Lists(body))));
        });
        app.MapPatch("/projects/{id}", async (HttpContext c, string id) =>
        {
            var me = db.Me(c);
            var p = db.Find("projects", id);
            if (me == null) return Err(401, "请先登录");
            if (p == null || !CanEdit(me, p)) return Err(404, "项目不存在");
            var body = await Body(c);
            if (!IsAdmin(me) && Status(body) != Status(p) && Status(body) is Online or Rejected) return Err(403, "只有管理员可以审核项目");
            Store.Merge(p, body, "_id", "user");
            return Results.Json(db.Out(Lists(p)));
        });
        app.MapDelete("/projects/{id}", (HttpContext c, string id) =>
        {
            var me = db.Me(c);
            var p = db.Find("projects", id);
            if (me == null) return Err(401, "请先登录");
            if (p == null || !CanEdit(me, p)) return Err(404, "项目不存在");
            db.List("projects").Remove(p);
            return Results.Json(new { message = "删除成功" });
        });

        // ---------- 文件 ----------
        app.MapPost("/files", async (HttpContext c) =>
        {
            if (db.Me(c) == null) return Err(401, "请先登录");
            var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["file"] : null;
            if (file == null) return Err(400, "缺少文件");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var id = Store.NewId();
            var name = Path.GetFileName(file.FileName);
            files[id] = (name, ms.ToArray());
            var url = $"{Base(c)}/files/{id}/{Uri.EscapeDataString(name)}";
            return Results.Json(new { fileUrl = url, compressedFileUrl = url });
        });
        app.MapGet("/files/{id}/{name}", (string id, string name) =>
        {
            if (!files.TryGetValue(id, out var f)) return Err(404, "文件不存在");
            if (!new FileExtensionContentTypeProvider().TryGetContentType(f.name, out var type)) type = "application/octet-stream";
            // 按 Range 续传；不设下载名，页面可在浏览器里直接打开
            return Results.File(f.bytes, type, enableRangeProcessing: true);
        });

        // ---------- 模型、ComfyUI ----------
        app.MapGet("/publish/models", () => Enc(db.List("models")));
        app.MapGet("/publish/comfyui", () => Enc(db.List("comfyui")));
        app.MapGet("/publish/comfyui/info", () => Results.Json(db.Root["comfyui_info"]));
        app.MapPost("/comfyui", async (HttpContext c) =>
        {
            if (((int?)db.Me(c)?["uType"] ?? 0) < 3) return Err(403, "没有提交环境的权限");
            // 同名环境包的新版本替换原条目
            var body = await Body(c);
            var env = db.List("comfyui").OfType<JsonObject>().FirstOrDefault(o => Store.S(o, "name") == Store.S(body, "name"));
            if (env == null) return Results.Json(new { data = db.Add("comfyui", body) });
            Store.Merge(env, body, "_id");
            return Results.Json(new { data = env });
        });

        // ---------- GPU 分享 ----------
        app.MapPost("/gpu_share", async (HttpContext c) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var body = await Body(c);
            var g = db.List("gpu_shares").OfType<JsonObject>().FirstOrDefault(o => Store.S(o, "workid") == Store.S(body, "workid"));
            if (g != null && Store.S(g, "user") != Store.S(me, "_id")) return Err(403, "该分享属于其他用户");
            if (g == null) g = db.Add("gpu_shares", new JsonObject { ["user"] = Store.S(me, "_id") });
            Store.Merge(g, body, "_id", "user");
            return Results.Json(new { data = db.OutGpu(g) });
        });

        // ---------- 用户的模型服务器 ----------
        app.MapGet("/userconfig/modelServer", (HttpContext c, string? value) => Mine(c, db, me =>
        {
            var mine = db.Owned("model_servers", me).Select(Store.Clone).ToList();
            foreach (var m in mine) m.Remove("user");
            if (value == null) return Results.Json(new { data = Arr(mine) });
            var one = mine.FirstOrDefault(m => Store.S(m, "value") == value);
            return one == null ? Err(404, "未配置") : Results.Json(new { data = one });
        }));
        app.MapPut("/userconfig/modelServer/{value}", async (HttpContext c, string value) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var servers = (await Body(c))["servers"]?.DeepClone() ?? new JsonArray();
            var m = db.Owned("model_servers", me).FirstOrDefault(o => Store.S(o, "value") == value);
            if (m == null)
            {
                var label = db.List("projects").OfType<JsonObject>().FirstOrDefault(p => Store.S(p, "workPath") == value);
                m = db.Add("model_servers", new JsonObject { ["user"] = Store.S(me, "_id"), ["value"] = value, ["label"] = label == null ? value : Store.S(label, "name") });
            }
            m["servers"] = servers;
            return Results.Json(new { success = true });
        });

        // ---------- 支付与会员：只建订单，答复总是未支付 ----------
        app.MapPost("/userpay", async (HttpContext c) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var body = await Body(c);
            var order = new JsonObject { ["user"] = Store.S(me, "_id"), ["wxOrder"] = null, ["createdAt"] = Now() };
            if (Store.S(body, "projectId") is string pid)
            {
                var p = db.Find("projects", pid);
                if (p == null) return Err(404, "项目不存在");
                order["projectId"] = pid;
                order["price"] = p["price"]?.DeepClone();
            }
            else if (db.FindUser(Store.S(body, "userId") ?? "") is JsonObject author)
            {
                order["toUser"] = Store.S(author, "_id");
                order["toUserTime"] = body["toUserTime"]?.DeepClone();
            }
            else return Err(400, "缺少购买对象");
            return PayResult(c, db.Add("orders", order));
        });
        app.MapPost("/shopmember", async (HttpContext c) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var level = (int?)(await Body(c))["shop_member_level"] ?? 0;
            if (level < 1 || level > 4) return Err(400, "会员等级不存在");
            return PayResult(c, db.Add("orders", new JsonObject { ["user"] = Store.S(me, "_id"), ["shop_member_level"] = level, ["wxOrder"] = null, ["createdAt"] = Now() }));
        });
        app.MapGet("/userpay/{id}", (HttpContext c, string id) =>
        {
            var me = db.Me(c);
            var o = db.Find("orders", id);
            if (me == null) return Err(401, "请先登录");
            return o == null || Store.S(o, "user") != Store.S(me, "_id") ? Err(404, "订单不存在") : Enc(o);
        });
        app.MapPost("/userpay/ispay", async (HttpContext c) =>
        {
            var me = db.Me(c);
            if (me == null) return Err(401, "请先登录");
            var body = await Body(c);
            string? pid = Store.S(body, "projectId"), uid = Store.S(body, "userId");
            var paid = db.Owned("orders", me).FirstOrDefault(o => Store.S(o, "wxOrder") != null
                && ((pid != null && Store.S(o, "projectId") == pid) || (uid != null && Store.S(o, "toUser") == uid)));
            if (paid != null) return Results.Json(new { data = Store.S(paid, "_id") });
            // 会员等级够的会员项目
            var p = pid == null ? null : db.Find("projects", pid);
            var level = db.MemberLevel(me);
            if (p != null && ((int?)p["unlockLevel"] ?? 0) == 3 && level > 0 && level >= ((int?)p["member_level"] ?? 0))
            {
                return Results.Json(new { data = "member" });
            }
            return Results.Json(new { message = "未支付" });
        });

        return app;
    }

    static IResult PayResult(HttpContext c, JsonObject order) =>
        Enc(new JsonObject { ["UserPayId"] = Store.S(order, "_id"), ["url"] = $"{Base(c)}/userpay/{Store.S(order, "_id")}" });

    static IResult Mine(HttpContext c, Store db, Func<JsonObject, IResult> f)
    {
        var me = db.Me(c);
        return me == null ? Err(401, "请先登录") : f(me);
    }

    static bool IsAdmin(JsonObject? u) => u != null && ((int?)u["uType"] ?? 0) > 1;
    static bool CanEdit(JsonObject? u, JsonObject p) => u != null && (IsAdmin(u) || Store.S(p, "user") == Store.S(u, "_id"));
    static int Status(JsonObject p) => (int?)Store.Get(p, "status") ?? UnderReview;

    // 项目里缺少或为 null 的列表字段存为空列表（客户端对 buttons 直接调用 Any）
    static JsonObject Lists(JsonObject p)
    {
        foreach (var key in new[] { "buttons", "urlList" })
        {
            if (Store.Get(p, key) == null) Store.Merge(p, new JsonObject { [key] = new JsonArray() });
        }
        return p;
    }

    // 对外公开的用户信息（不含设备、余额、令牌）
    public static JsonObject Public(JsonObject u)
    {
        var o = Store.Clone(u);
        foreach (var k in new[] { "pcid", "token", "openid", "money", "Devices", "WalletQr" }) o.Remove(k);
        return o;
    }

    static IResult Enc(JsonNode? node) => Results.Json(new { data = Crypto.Encrypt(Expand(node?.ToJsonString() ?? "null")) });
    public static string Expand(string text) => text.Replace("{base}", Here.Value);
    static IResult Err(int code, string message) => Results.Json(new { message }, statusCode: code);
    static JsonArray Arr(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i.DeepClone()).ToArray());
    static string Now() => DateTime.UtcNow.ToString("o");
    static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";
    static string Qr(string text) => Convert.ToBase64String(PngByteQRCodeHelper.GetQRCode(text, QRCodeGenerator.ECCLevel.M, 8));

    static async Task<JsonObject> Body(HttpContext c)
    {
        try { return await JsonNode.ParseAsync(c.Request.Body) as JsonObject ?? new JsonObject(); }
        catch (System.Text.Json.JsonException) { return new JsonObject(); }
    }
}
