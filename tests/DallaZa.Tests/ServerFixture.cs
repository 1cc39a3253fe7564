/*
 * Runs the backend test server inside the test process on a free loopback port and sends requests
 * the way HttpUtils does. InitializeAsync must run first: it starts the server, points the shared
 * GlobalData.BaseUrl and the HttpClient at it, and logs the admin in on this machine's device id.
 * Scan binds a user to a device and stores that user's token by id. Send puts the stored token in
 * a Bearer header. Data and Json check the status and read the reply, and Data first decrypts its
 * data field with the program's CacheManager.
 */
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Xunit;

namespace DallaZa.Tests
{
    /// <summary>
    /// 在测试进程里起后端替身（stubs/Server，空闲回环端口），按 HttpUtils 的方式发请求、读答复。
    /// HttpUtils 本身在 Linux 上无法构造（ProjectListMap 用到 ProjectItem，它有 WPF 的 Visibility 字段），
    /// 所以这里照它发同样的请求，再用程序自己的 CacheManager 解密、用程序自己的模型解析。
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        // seed.json 里的管理员
        public const string AdminId = "6650a1b2c3d4e5f601234567";

        public WebApplication App { get; private set; }
        public HttpClient Http { get; private set; }

        // 各用户最近一次扫码登录得到的令牌（按用户 _id）
        private readonly Dictionary<string, string> _tokens = new();

        public string Token(string userId) => _tokens.GetValueOrDefault(userId);

        // 本机的设备 id（程序自己的 CreateDeviceIdentifier）
        public string DeviceId { get; } = (string)MyUtils("CreateDeviceIdentifier");

        // 下载校验用的值（程序自己的 ComputeHashAsync）
        public static Task<string> Hash(string path) => (Task<string>)MyUtils("ComputeHashAsync", path);

        // MyUtils 不是 public，经反射调用
        private static object MyUtils(string method, params object[] args)
        {
            // The type is looked up by its full name, so if it is not found this gives null and
            // the next line throws. The instance method is static and takes no arguments.
            var myUtils = typeof(HttpUtils).Assembly.GetType("Wpf.Ui.Demo.Mvvm.Helpers.MyUtils");
            var instance = myUtils.GetMethod("instance").Invoke(null, null);
            return myUtils.GetMethod(method).Invoke(instance, args);
        }

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port, and App.Urls holds the real address only
            // after StartAsync.
            App = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await App.StartAsync();
            GlobalData.BaseUrl = App.Urls.First();
            Http = new HttpClient { BaseAddress = new Uri(GlobalData.BaseUrl) };
            // 管理员先在本机登录，取得令牌
            await Scan(DeviceId, AdminId);
        }

        public async Task DisposeAsync()
        {
            Http.Dispose();
            await App.DisposeAsync();
        }

        /// <summary>
        /// 代表手机扫码：把用户（缺省新建，可带邀请人 shortid）绑定到设备，
        /// 再像 HttpUtils.GetUser 那样按设备取回本人信息、记下令牌，返回用户 _id
        /// </summary>
        public async Task<string> Scan(string pcid, string user = null, string inviter = null)
        {
            // Ids go into the query without escaping. For example, Scan("pc1", "u1") posts to
            // /login/scan?pcid=pc1&user=u1, and with no user the user part is left out.
            var response = await Http.PostAsync($"/login/scan?pcid={pcid}" + (user == null ? "" : "&user=" + user) + (inviter == null ? "" : "&inviter=" + inviter), null);
            response.EnsureSuccessStatusCode();
            string id = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["_id"];
            // The token comes from the encrypted user reply for this device and replaces any token
            // kept earlier for that id.
            _tokens[id] = (await Data<User>(await Http.GetAsync(GlobalData.PublishUserUrl + "/" + pcid))).token;
            return id;
        }

        /// <summary>
        /// 以某用户身份（Bearer 其登录令牌，同 HttpUtils；未登录的用户只带 Bearer）发请求，body 非空时以 JSON 发送
        /// </summary>
        public Task<HttpResponseMessage> Send(HttpMethod method, string url, object body = null, string userId = AdminId)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            // A null userId sends no Authorization header at all, which differs from a user who
            // never scanned.
            if (userId != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token(userId));
            }
            return Http.SendAsync(request);
        }

        /// <summary>
        /// 答复里加密的 data，用程序自己的 CacheManager 解开
        /// </summary>
        public static async Task<T> Data<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            // The reply must be a JSON object of strings, and a missing data key throws
            // KeyNotFoundException.
            var body = JsonConvert.DeserializeObject<Dictionary<string, string>>(await response.Content.ReadAsStringAsync());
            return JsonConvert.DeserializeObject<T>(CacheManager.instance().DecryptString(body["data"]));
        }

        /// <summary>
        /// 不加密的答复
        /// </summary>
        public static async Task<T> Json<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
