/*
 * Drives the server shared through ServerFixture with requests built from GlobalData addresses,
 * and reads the replies into the client's own model types such as User, Withdrawal, Model and
 * PayResult. Most calls go through Get or the fixture's Send, naming the acting user by id and
 * defaulting to AdminId. SignIn scans the fixture's device for the admin before reading the user
 * back, so tests that need the device binding or the returned token call it first. xUnit shares
 * one fixture across all tests in the class, so state a test changes, such as a device binding or
 * a balance, can carry over. Each test instance gets its own temp directory for the files Download
 * saves and unpacks.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Xunit;

namespace DallaZa.Tests
{
    /// <summary>
    /// 后端替身：GlobalData 的地址、HttpUtils 发的请求与它解析的答复
    /// </summary>
    public class ServerTests : IClassFixture<ServerFixture>, IDisposable
    {
        /// <summary>
        /// Taken from the fixture so the admin id used here matches the one the fixture scans and
        /// signs tokens for.
        /// </summary>
        private const string AdminId = ServerFixture.AdminId;
        /// <summary>
        /// The project the payment test orders and then marks paid.
        /// </summary>
        private const string PaidProjectId = "6650a1b2c3d4e5f601230002";
        /// <summary>
        /// Only used to check that asking about a project with no order returns no data.
        /// </summary>
        private const string MemberProjectId = "6650a1b2c3d4e5f601230003";
        private readonly ServerFixture _s;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh directory.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("server").FullName;

        public ServerTests(ServerFixture s)
        {
            _s = s;
        }

        /// <summary>
        /// Recursive delete, because Download leaves saved files and extracted folders inside.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Callers pass null instead of AdminId for the lookups of a user by device or by id.
        /// </summary>
        private Task<HttpResponseMessage> Get(string url, string userId = AdminId) => _s.Send(HttpMethod.Get, url, null, userId);

        // 管理员扫码登录本机，按设备取回自己的完整信息（同 HttpUtils.GetUser）
        private async Task<User> SignIn()
        {
            // The scan has to come first: before it, the device lookup answers 404, as the first
            // test shows.
            await _s.Scan(_s.DeviceId, AdminId);
            return await ServerFixture.Data<User>(await Get(GlobalData.PublishUserUrl + "/" + _s.DeviceId, null));
        }

        // ---------- 登录与用户 ----------

        [Fact]
        public async Task DeviceFindsItsUserOnlyAfterTheScan_AndLogoutUnbindsIt()
        {
            // Lookup by the fixture's device id, not by user id.
            string device = GlobalData.PublishUserUrl + "/" + _s.DeviceId;
            // Scanning a different device binds the admin elsewhere, so this device still finds no
            // user.
            await _s.Scan("another-device", AdminId);
            Assert.Equal(HttpStatusCode.NotFound, (await Get(device, null)).StatusCode);

            var user = await SignIn();
            Assert.Equal(AdminId, user._id);
            Assert.Equal(_s.DeviceId, user.pcid);

            // Logging out by user id clears pcid, and the device lookup goes back to 404.
            var loggedOut = await ServerFixture.Json<User>(await Get(GlobalData.UserLogout + "/" + AdminId));
            Assert.Null(loggedOut.pcid);
            Assert.Equal(HttpStatusCode.NotFound, (await Get(device, null)).StatusCode);
        }

        [Fact]
        public async Task OnlyTheSignInToken_ActsForTheUser_NotTheUserId()
        {
            var user = await SignIn();
            // Built by hand so the bearer value is the raw user id, not the token from _s.Token.
            var byId = new HttpRequestMessage(HttpMethod.Get, GlobalData.Withdrawal) { Headers = { Authorization = new AuthenticationHeaderValue("Bearer", AdminId) } };

            // A bearer that is only the user id is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _s.Http.SendAsync(byId)).StatusCode);
            Assert.Equal(_s.Token(AdminId), user.token);
            // The same request made through Get as AdminId succeeds.
            Assert.Equal(HttpStatusCode.OK, (await Get(GlobalData.Withdrawal)).StatusCode);
            // 公开的用户信息不带令牌
            Assert.Null((await ServerFixture.Data<User>(await Get(GlobalData.PublishUserUrl + "/" + AdminId, null))).token);
        }

        [Fact]
        public async Task DeviceActivation_IsAlwaysRefusedWithAMessage()
        {
            // The request names GlobalData.OrganizationID as its user.
            var response = await Get(GlobalData.UserUrl + "/devices/" + _s.DeviceId, GlobalData.OrganizationID);

            Assert.False(response.IsSuccessStatusCode);
            // The refusal must carry a JSON body with a non-empty message.
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(await response.Content.ReadAsStringAsync())["message"]));
        }

        [Fact]
        public async Task Inviters_ListWhoSignedInFromMyLink_EachWithTheirOwnInvitees()
        {
            // Reads the public shortid, which is what Scan takes as its inviter argument.
            async Task<string> ShortId(string id) => (await ServerFixture.Data<User>(await Get(GlobalData.PublishUserUrl + "/" + id, null))).shortid;
            string me = await _s.Scan("inviter-device");
            // This builds a chain: me invites invited, who invites second.
            string invited = await _s.Scan("invited-device", inviter: await ShortId(me));
            string second = await _s.Scan("second-device", inviter: await ShortId(invited));

            // Asked as me; Single checks that only the direct invitee is listed, with second
            // nested under its subUsers.
            var mine = (await ServerFixture.Json<JObject>(await Get(GlobalData.inviters, me)))["data"].ToObject<List<User>>();

            Assert.Equal(invited, mine.Single()._id);
            Assert.Equal(second, mine.Single().subUsers.Single()._id);
        }

        // ---------- 项目 ----------

        [Fact]
        public async Task PublishedList_HoldsOnlineProjectsWithTheirAuthor()
        {
            // Read with the default admin user.
            var list = await ServerFixture.Data<JArray>(await Get(GlobalData.PublishProjectUrlsAliyun));

            Assert.Contains(list, p => (string)p["name"] == "ComfyUI 整合包" && (string)p["user"]["_id"] == AdminId);
            Assert.All(list, p => Assert.Equal(EProjectStatus.Online, (int)p["status"]));
            // Authors are embedded, but without their device id.
            Assert.All(list, p => Assert.Null(p["user"]["pcid"]));
        }

        [Fact]
        public async Task Review_OnlyAnAdminPutsAProjectOnline()
        {
            // A fresh user who becomes the project's author.
            string author = await _s.Scan("author-device");
            var created = await ServerFixture.Json<JObject>(await _s.Send(HttpMethod.Post, GlobalData.Projects,
                new { name = "待审项目", workPath = "Pending", status = EProjectStatus.UnderReview }, author));
            string project = GlobalData.Projects + "/" + created["_id"];
            // The author's online-project count, read with no user; the reply holds it as the
            // string in data.
            string count = GlobalData.ProjectsNumUser + "/" + author;
            // The admin's review list includes the new project while the author is refused it.
            Assert.Contains(await ServerFixture.Data<JArray>(await Get(GlobalData.ProjectsReview)), p => (string)p["_id"] == (string)created["_id"]);
            Assert.Equal(HttpStatusCode.Forbidden, (await Get(GlobalData.ProjectsReview, author)).StatusCode);

            // An author cannot set their own project Online; the count stays "0".
            var bySelf = await _s.Send(HttpMethod.Patch, project, new { status = EProjectStatus.Online }, author);
            Assert.Equal(HttpStatusCode.Forbidden, bySelf.StatusCode);
            Assert.Equal("0", (await ServerFixture.Json<Dictionary<string, string>>(await Get(count, null)))["data"]);

            // The admin's patch, with an empty reason, puts it online and the count becomes "1".
            var passed = await ServerFixture.Json<JObject>(await _s.Send(HttpMethod.Patch, project, new { status = EProjectStatus.Online, reason = "" }));
            Assert.Equal(EProjectStatus.Online, (int)passed["status"]);
            Assert.Equal("1", (await ServerFixture.Json<Dictionary<string, string>>(await Get(count, null)))["data"]);
            // 没带 buttons、urlList 的项目也以空列表上架（商店列表对每项调用 Buttons.Any）
            Assert.Contains(await ServerFixture.Data<JArray>(await Get(GlobalData.ProjectsUser + "/" + author)),
                p => (string)p["name"] == "待审项目" && p["buttons"] is JArray && p["urlList"] is JArray);
        }

        // ---------- 文件 ----------

        [Fact]
        public async Task UploadedFile_IsServedBackFromItsAddress()
        {
            // Arbitrary bytes; the test only checks they come back unchanged.
            byte[] bytes = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            var form = new MultipartFormDataContent();
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(content, "file", "收款码.png");

            // Built by hand to send a multipart form, with the bearer taken from the fixture's
            // token for the admin.
            var request = new HttpRequestMessage(HttpMethod.Post, GlobalData.UploadFileUrl) { Content = form };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _s.Token(AdminId));

            var answer = await ServerFixture.Json<JObject>(await _s.Http.SendAsync(request));

            Assert.Equal(bytes, await _s.Http.GetByteArrayAsync((string)answer["fileUrl"]));
            // For this input the compressed address serves the same bytes as the original.
            Assert.Equal(bytes, await _s.Http.GetByteArrayAsync((string)answer["compressedFileUrl"]));
        }

        // ---------- 更新检查、下载与环境 ----------

        [Fact]
        public async Task UpdateXml_OffersTheProgramsOwnVersion_AndNamesAServedInstaller()
        {
            // The root element is the update item itself.
            var item = XDocument.Parse(await _s.Http.GetStringAsync(GlobalData.UpdateXML)).Root;

            // AutoUpdater 只在新于程序自己的版本时提示更新
            Assert.Equal(typeof(HttpUtils).Assembly.GetName().Version, Version.Parse((string)item.Element("version")));
            // The installer address must serve a non-empty body.
            Assert.NotEmpty(await _s.Http.GetByteArrayAsync((string)item.Element("url")));
        }

        // 同 NetUtils：存下地址上的文件，校验值须与条目的一致，压缩包用程序自己的 ZipHelper 解压到同一目录
        private async Task Download(string url, string hash, string dir)
        {
            // The file is named after the last segment of the URL path; CreateDirectory also
            // returns a folder that already exists, so several downloads can share one directory.
            string file = Path.Combine(Directory.CreateDirectory(dir).FullName, Path.GetFileName(new Uri(url).LocalPath));
            File.WriteAllBytes(file, await _s.Http.GetByteArrayAsync(url));
            // The fixture's hash of the saved file must equal the entry's value.
            Assert.Equal(hash, await ServerFixture.Hash(file));
            // Progress is ignored; archives unpack beside the file, which is where the start-file
            // check looks.
            if (file.EndsWith(".zip")) ZipHelper.ExtractFile(file, dir, _ => { });
        }

        [Fact]
        public async Task PublishedDownloads_MatchTheirHash_HoldTheStartFile_AndResumeFromARange()
        {
            var projects = await ServerFixture.Data<JArray>(await Get(GlobalData.PublishProjectUrlsAliyun));
            var models = await ServerFixture.Data<List<Model>>(await Get(GlobalData.PublishModels));

            // Only projects with at least one button naming a commandFile are checked.
            foreach (var p in projects.Where(p => p["buttons"].Any(b => b["commandFile"] != null)))
            {
                // 工作流项目每行是已上传模型的路径（downWorkflow 按路径的文件名解压），其余项目下 urlInfoExtras（DownLoadingProject）
                var downloads = (bool?)p["isComfyui"] == true
                    ? p["urlList"].SelectMany(u => ((string)u["url"]).Split(Environment.NewLine))
                        .Select(line => models.Single(m => m.path == line && m.url.EndsWith("/" + Path.GetFileName(line)))).Select(m => (m.url, m.hash))
                    : p["urlList"].SelectMany(u => u["urlInfoExtras"]).Select(e => ((string)e["downUrl"], (string)e["SHA256"]));
                // One folder per project, named by its _id.
                string dir = Path.Combine(_dir, (string)p["_id"]);
                foreach (var (url, hash) in downloads) await Download(url, hash, dir);
                // After every download and extraction, each button's commandFile must exist in
                // that folder.
                Assert.All(p["buttons"], b => Assert.True(File.Exists(Path.Combine(dir, (string)b["commandFile"]))));
            }

            // 暂停后续传：从断点起取余下的字节
            string address = models[0].url;
            // An open-ended range from byte 10, as a resumed download would request.
            var rest = await _s.Http.SendAsync(new HttpRequestMessage(HttpMethod.Get, address) { Headers = { Range = new RangeHeaderValue(10, null) } });
            Assert.Equal(HttpStatusCode.PartialContent, rest.StatusCode);
            // With a 30-byte file, the 206 reply must hold bytes 10 to 29 of the full download.
            Assert.Equal((await _s.Http.GetByteArrayAsync(address))[10..], await rest.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task ComfyUIEnvs_InstallWhatStartingAWorkflowProjectLooksFor()
        {
            // Every environment entry is unpacked into the shared root of _dir.
            var envs = await ServerFixture.Data<JArray>(await Get(GlobalData.publish_ComfyUI));
            var projects = (await ServerFixture.Data<JArray>(await Get(GlobalData.PublishProjectUrlsAliyun))).Where(p => (bool?)p["isComfyui"] == true);
            foreach (var e in envs) await Download((string)e["url"], (string)e["hash"], _dir);

            // 同 MyUtils.BootProjectAsync：ComfyUI、CUDA/{CUDA}、{python} 各有环境条目和内容，python 环境不低于项目要的版本
            Assert.Contains(envs, e => (string)e["name"] == "ComfyUI");
            Assert.Contains(envs, e => (string)e["name"] == "env");
            Assert.All(projects, p =>
            {
                // For a project with CUDA "12" and python "env", ComfyUI, CUDA/12 and env must
                // each contain at least one folder.
                foreach (var sub in new[] { "ComfyUI", Path.Combine("CUDA", (string)p["CUDA"]), (string)p["python"] })
                    Assert.NotEmpty(Directory.GetDirectories(Path.Combine(_dir, sub)));
                // Single also requires exactly one environment entry named after the project's
                // python.
                Assert.True((int)envs.Single(e => (string)e["name"] == (string)p["python"])["version"] >= (int)p["pythonVersion"]);
            });
        }

        // ---------- 钱包 ----------

        [Fact]
        public async Task Withdrawals_ListsOwnRequests_AndRefusesMoreThanTheBalance()
        {
            // Balance before any withdrawal in this test.
            int money = (await SignIn()).money;

            // 500 is requested first, so asking next for the whole earlier balance exceeds what is
            // left.
            var made = await ServerFixture.Json<Withdrawal>(await _s.Send(HttpMethod.Post, GlobalData.Withdrawal, new { amount = 500 }));
            var tooMuch = await _s.Send(HttpMethod.Post, GlobalData.Withdrawal, new { amount = money });

            // With a balance of 1200, 700 remains after the first request, so asking for 1200 gets
            // 400.
            Assert.Equal(HttpStatusCode.BadRequest, tooMuch.StatusCode);
            var response = await ServerFixture.Json<WithdrawalResponse>(await Get(GlobalData.Withdrawal));
            // The list arrives encrypted in data and is decrypted with the client's CacheManager
            // before deserializing.
            var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Withdrawal>>(CacheManager.instance().DecryptString(response.data));
            // The new request is listed with status 0.
            Assert.Contains(list, w => w._id == made._id && w.amount == 500 && w.status == 0);
            // Signing in again reads the balance after the deduction.
            Assert.Equal(money - 500, (await SignIn()).money);
        }

        // ---------- 模型服务器 ----------

        [Fact]
        public async Task ModelServers_AreKeptPerUser()
        {
            // One enabled local server to store.
            var servers = new List<ServerConfig> { new ServerConfig { ServerUrl = "http://127.0.0.1:8188", Enabled = true } };
            // Saved under the ComfyUI key for the admin.
            var saved = await ServerFixture.Json<Dictionary<string, object>>(
                await _s.Send(HttpMethod.Put, GlobalData.UserConfig + "/modelServer/ComfyUI", new { userId = AdminId, servers }));
            Assert.True((bool)saved["success"]);

            // Read back by user id and key.
            string url = GlobalData.UserConfig + "/modelServer?userId=" + AdminId + "&value=ComfyUI";
            var mine = (await ServerFixture.Json<JObject>(await Get(url)))["data"].ToObject<ModelServer>();

            // The label comes from the server, not from the saved body.
            Assert.Equal("ComfyUI 整合包", mine.Label);
            Assert.Equal("http://127.0.0.1:8188", mine.Servers.Single().ServerUrl);
            // Another user asking with the same query, which still names AdminId, gets 404, so the
            // config follows the requester.
            Assert.Equal(HttpStatusCode.NotFound, (await Get(url, await _s.Scan("other-device"))).StatusCode);
        }

        // ---------- 支付 ----------

        [Fact]
        public async Task Payment_StaysUnpaid_UntilTheOrderIsMarkedPaid()
        {
            // Ordering returns the id of the pay record used below.
            var order = await ServerFixture.Data<PayResult>(await _s.Send(HttpMethod.Post, GlobalData.userpayUrl, new { projectId = PaidProjectId }));
            var ispay = new { id = _s.DeviceId, projectId = PaidProjectId };
            string payUrl = GlobalData.userpayUrl + "/" + order.UserPayId;

            // While unpaid, the check answers without data, and so does the check for a project
            // never ordered.
            Assert.False((await ServerFixture.Json<JObject>(await _s.Send(HttpMethod.Post, GlobalData.userpay_ispay, ispay))).ContainsKey("data"));
            Assert.False((await ServerFixture.Json<JObject>(await _s.Send(HttpMethod.Post, GlobalData.userpay_ispay, new { id = _s.DeviceId, projectId = MemberProjectId }))).ContainsKey("data"));
            // The record has no wxOrder until it is paid.
            Assert.Null((await ServerFixture.Data<UserPay>(await Get(payUrl))).wxOrder);
            Assert.DoesNotContain(await ServerFixture.Data<JArray>(await Get(GlobalData.ProjectsBuy)), p => (string)p["_id"] == PaidProjectId);

            // 只有测试自己在进程内把订单标为已支付
            _s.App.Services.GetRequiredService<Store>().Find("orders", order.UserPayId)["wxOrder"] = "test-paid";
            // Once wxOrder is set in the store, the check, the record and the bought list all show
            // the purchase.
            Assert.True((await ServerFixture.Json<JObject>(await _s.Send(HttpMethod.Post, GlobalData.userpay_ispay, ispay))).ContainsKey("data"));
            Assert.NotNull((await ServerFixture.Data<UserPay>(await Get(payUrl))).wxOrder);
            Assert.Contains(await ServerFixture.Data<JArray>(await Get(GlobalData.ProjectsBuy)), p => (string)p["_id"] == PaidProjectId);
        }
    }
}
