/*
 * Wraps the client's calls to its backend service: project lists and details, login and the
 * current user, payments and membership, commissions and withdrawals, shared GPUs, ComfyUI
 * environments, models and per-user model-server settings. State lives on one shared instance from
 * instance(): CurUser, a per-URL project map, and lazily filled model and ComfyUI lists, several
 * of which are also persisted through CacheManager and read back when a request fails. Each call
 * builds and disposes its own HttpClient over HttpLoggingHandler and HttpClientHandler, and most
 * calls send a Bearer token from the singleton's CurUser. Many responses are a JSON object whose
 * "data" string goes through CacheManager.DecryptString before it is deserialized. GetUser or
 * OpenLoginUi must set CurUser before the methods that read its token without checking it, because
 * otherwise the NullReferenceException is caught and they return null, false or 0.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AutoUpdaterDotNET;
using Newtonsoft.Json;
using Serilog;
using SharpCompress.Common;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// Stateful HTTP facade. Callers reach it through instance() so that CurUser and the caches are
    /// shared, but the public constructor can still create separate objects with their own empty
    /// state.
    /// </summary>
    public class HttpUtils
    {
        /// <summary>
        /// Lazily created singleton, written only inside the double-checked block in instance().
        /// </summary>
        private static HttpUtils _instance;
        private AppInfo appInfo;
        /// <summary>
        /// In-memory model list. Once GetModels sets it, later calls return it without any request
        /// for the rest of the instance's life.
        /// </summary>
        List<Model> modelsRep;  
        /// <summary>
        /// In-memory ComfyUI environment list, memoized by GetComfyUIs in the same way as
        /// modelsRep.
        /// </summary>
        List<ComfyUI> _comfyUIs;
    

        /// <summary>
        /// Project lists keyed by the URL the caller passed, not by the URL actually requested. The
        /// whole map is serialized to the "ProjectItems" cache entry after every successful fetch
        /// and can be replaced wholesale from that cache.
        /// </summary>
        public Dictionary<string, List<ProjectItem>> ProjectListMap = new Dictionary<string, List<ProjectItem>>();
        /// <summary>
        /// Guards creation of _instance so that concurrent first calls build only one object.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Does no setup. The fields start null and ProjectListMap starts empty, so every cache and
        /// user lookup fills them on demand.
        /// </summary>
        public HttpUtils()
        {
           
        }

        /// <summary>
        /// Returns the process-wide instance, creating it on first use.
        /// </summary>
        public static HttpUtils instance()
        {
            // Fast path that skips the lock once the instance exists.
            if (_instance == null)
            {
                lock (_lock)
                {
                    // Checked again under the lock because two threads can both pass the first
                    // check before either creates the instance.
                    if (_instance == null)
                    {
                        _instance = new HttpUtils();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// 获取项目列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<ProjectItem>> GetProjects(string url,bool clearCache=false)
        {
            // Returns the project list for a URL, using the in-memory map unless clearCache is
            // set. It falls back to the persisted map when the request, parsing or decrypting
            // fails. A null url means the default published-project list, and null comes back if
            // neither source has an entry for that URL.
            try
            {
                // The default is applied before the cache lookup, so null and
                // GlobalData.PublishProjectUrl share the same map key.
                if (url == null)
                {
                    url= GlobalData.PublishProjectUrl;
                }
                // 检查是否使用缓存
                if (ProjectListMap.ContainsKey(url) && !clearCache && ProjectListMap[url] != null )
                {
                    // Cache hit. This needs the key to be present, clearCache to be false and the
                    // stored list to be non-null, so a null entry forces a refetch.
                    return ProjectListMap[url];
                }

                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        // Links the logging handler to the real socket handler. The chain is
                        // disposed at the end of the call, so no connections carry over between
                        // calls.
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {

                        // GetUser may itself make a network request or read the cached user. If no
                        // user results, the project list is requested without an Authorization
                        // header.
                        if (await instance().GetUser() != null)
                        {
                            // The token comes from the singleton's CurUser, which GetUser has just
                            // filled.
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                        }
                        var requestUrl =url;
                        // Only the default URL is swapped for the alternate GlobalData endpoint,
                        // and only for the request. For example, url = PublishProjectUrl sends to
                        // PublishProjectUrlsAliyun but stores the result under PublishProjectUrl.
                        if (requestUrl.Equals(GlobalData.PublishProjectUrl))
                        {
                            requestUrl = GlobalData.PublishProjectUrlsAliyun;
                        }

                            // GetStringAsync throws on a non-success status. That exception lands
                            // in the empty catch, and control continues to the cache fallback
                            // below.
                            string responseBody = await httpClient.GetStringAsync(requestUrl);
                            var responseObject =
                                JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                            // The body must be a flat JSON object of strings whose "data" holds
                            // the payload string passed to DecryptString. If "data" is missing,
                            // the code also falls through to the cache fallback.
                            if (responseObject != null && responseObject.TryGetValue("data", out string data))
                            {
                                var bean =
                                    JsonConvert.DeserializeObject<List<ProjectItem>>(
                                        CacheManager.instance().DecryptString(data));
                                if (bean != null)
                                {
                                    // Remove followed by Add replaces any existing entry.
                                    // Dictionary.Add alone would throw on a key that is already
                                    // present.
                                    ProjectListMap.Remove(url);
                                    ProjectListMap.Add(url, bean);
                                // The entire map is persisted, not just this URL's list, so the
                                // cache holds every URL fetched so far.
                                CacheManager.instance().SaveToCache("ProjectItems",JsonConvert.SerializeObject(ProjectListMap));
                                return bean;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Fallback path, reached after any failure or a missing payload. It replaces the whole
            // in-memory map with the persisted one, so entries fetched earlier in this session but
            // saved later are kept only if they were persisted.
            try
            {
                // The cache is read twice, once to test for presence and once to deserialize the
                // string value.
                if (CacheManager.instance().GetFromCache("ProjectItems") != null)
                {
                    ProjectListMap =
                        JsonConvert.DeserializeObject<Dictionary<string, List<ProjectItem>>>(CacheManager.instance().GetFromCache("ProjectItems") as string);
                }
            }
            catch (Exception e)
            {
                // A cached value that cannot be deserialized as the project map triggers
                // CacheManager.clearCache, and the in-memory map is left unchanged.
                CacheManager.clearCache();
            }
            // Returns null when neither the network nor the cache produced a list for this URL.
            return ProjectListMap.ContainsKey(url) ? ProjectListMap[url] : null;
            
        }

        /// <summary>
        /// Fetches full details for one project by its _id and returns null when no user is logged
        /// in. The decrypted payload is an object with a "bean" property holding the project and a
        /// "PosterSrc" property copied onto the result. Any failure shows the exception message in
        /// a message box and returns null.
        /// </summary>
        public async Task<ProjectItem> GetProject(ProjectItem projectItem)
        {
            try
            {
                // Requires a logged-in user because the request is authorized with CurUser's
                // token.
                if (instance().CurUser == null)
                {
                    return null;
                }
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // The URL is the published-project endpoint with the project's _id
                            // appended, for example PublishProjectUrl + "/" + "abc".
                            string responseBody = await httpClient.GetStringAsync(GlobalData.PublishProjectUrl+"/"+projectItem._id);
                            var responseObject =
                                JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                            if (responseObject != null && responseObject.TryGetValue("data", out string data))
                            {
                                    // The payload is parsed dynamically because it wraps the
                                    // project together with extra fields.
                                    dynamic bean =
                                        JsonConvert.DeserializeObject<dynamic>(
                                            CacheManager.instance().DecryptString(data));
                                    // bean.bean is a JSON token, so ToString turns it back into
                                    // JSON text for typed deserialization. A payload without
                                    // "bean" throws at runtime and ends in the catch's message
                                    // box.
                                    ProjectItem rsp = JsonConvert.DeserializeObject<ProjectItem>(bean.bean.ToString());

                                    if (rsp != null)
                                    {
                                        // PosterSrc sits beside the project in the payload, not
                                        // inside it, so it is copied onto the result by hand.
                                        rsp.PosterSrc = bean.PosterSrc.ToString();
                                    }

                                    return rsp;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message,"网络请求失败");
            }
            return null;               
        }
        
        /// <summary>
        /// 登录二维码
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetLoginQR()
        {
            // Requests the login QR content with the device identifier as the pcid query parameter
            // and returns the raw response body. The body is not unwrapped from "data" and not
            // passed through DecryptString, and no token is sent because the user is not logged in
            // yet.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            // 发送GET请求
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.LoginWxUrl+"?pcid="+MyUtils.instance().CreateDeviceIdentifier());
                            // A non-success status shows the server's body text to the user and
                            // yields null instead of throwing.
                            if (!response.IsSuccessStatusCode)
                            {
                                MessageBox.Show("错误信息："+await response.Content.ReadAsStringAsync(), "登录二维码获取失败");
                                return null;
                            }
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception message is passed as the message-box caption, and the fixed text
                // is the body.
                MessageBox.Show("登录二维码获取失败",e.Message);
                return null;
            }
        }

        /// <summary>
        /// The logged-in user shared by all methods. GetUser, UpdateUser, BindDevices, Logout and
        /// OpenLoginUi assign it, and most authorized calls read its token.
        /// </summary>
        public User CurUser { get; set; }
        /// <summary>
        /// 获取用户
        /// </summary>
        /// <returns></returns>
        public async Task<User> GetUser()
        {
            // Returns CurUser, first trying to load it when it is null. It looks the user up by
            // this machine's device identifier without a token, stores the result and persists it
            // under "CurUser". If that yields nothing and GlobalData.UseUserCache is set, the
            // persisted copy is used. Request failures are swallowed, so null means no user from
            // either source.
            try
            {


                // Once CurUser is set, this method makes no request, so later changes on the
                // server are seen only after CurUser is replaced or cleared.
                if (CurUser == null)
                {
                    using (HttpClientHandler clientHandler = new HttpClientHandler())
                    {
                        // 使用带日志的处理器
                        using (var handler = new HttpLoggingHandler(true))
                        {
                            handler.InnerHandler = clientHandler;
                            using (var httpClient = new HttpClient(handler))
                            {

                                    // The user is found by device identifier, not by credentials,
                                    // so the result depends on which account this device is bound
                                    // to on the server.
                                    string responseBody = await httpClient.GetStringAsync(GlobalData.PublishUserUrl+"/"+MyUtils.instance().CreateDeviceIdentifier());
                                    var responseObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                                    if (responseObject != null && responseObject.TryGetValue("data", out string jsons))
                                    {
                                        var jsonss = CacheManager.instance().DecryptString(jsons);
                                        CurUser = JsonConvert.DeserializeObject<User>(jsonss);
                                    // The decrypted user is persisted right away, which lets a
                                    // later session restore it through the fallback below when
                                    // UseUserCache is on.
                                    CacheManager.instance().SaveToCache("CurUser",JsonConvert.SerializeObject(CurUser));
                                    }
                                
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            // 缓存只在没有取到用户时顶上，不盖掉内存里更新过的用户
            if (GlobalData.UseUserCache && CurUser == null)
            {
                // The cached value is cast to string. An absent or empty entry leaves CurUser
                // null.
                var  data = (string)CacheManager.instance().GetFromCache("CurUser");
                if (!string.IsNullOrEmpty(data))
                {
                    CurUser = JsonConvert.DeserializeObject<User>(data);
                }
            }
           
            return CurUser;
        }
        /// <summary>
        /// 获取用户
        /// </summary>
        /// <returns></returns>
        public async Task<User> GetUserById(string id)
        {
            // Looks up any user by id on the same endpoint GetUser uses, without a token. It does
            // not touch CurUser, and every failure, including a missing "data", returns null.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {

                            string responseBody = await httpClient.GetStringAsync(GlobalData.PublishUserUrl+"/"+id);
                            var responseObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                            if (responseObject != null && responseObject.TryGetValue("data", out string data))
                            {
                                return JsonConvert.DeserializeObject<User>(CacheManager.instance().DecryptString(data));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }


        /// <summary>
        /// 更新用户数据
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<User> UpdateUser(User user)
        {
            // Sends the full serialized user with PUT to UserUrl/{user._id}, authorized by the
            // current token. On success the response body is read as a plain user, not wrapped in
            // "data" and not passed through DecryptString, and it becomes CurUser. On failure null
            // is returned and CurUser is left unchanged.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            // Needs a logged-in singleton user. Without one, the
                            // NullReferenceException here is caught and null is returned.
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(user);
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送PUT请求
                            HttpResponseMessage response = await httpClient.PutAsync(GlobalData.UserUrl + "/" + user._id, content);
                            if (response.IsSuccessStatusCode)
                            {
                                // The server's returned user replaces the in-memory one, so fields
                                // the server changed or omitted are reflected in CurUser from now
                                // on.
                                CurUser = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
                                return CurUser;
                            }
                            else
                            {
                                string responseBody = await response.Content.ReadAsStringAsync();
                                return null;
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 更新设备信息
        /// </summary>
        /// <returns></returns>
        public async Task<User> BindDevices()
        {
            // Binds this device's identifier to the logged-in account with an authorized GET to
            // UserUrl/devices/{deviceId}. On success the returned plain user replaces CurUser.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);

                            // 发送GET请求
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.UserUrl + "/devices/" + MyUtils.instance().CreateDeviceIdentifier());
                            if (response.IsSuccessStatusCode)
                            {
                                CurUser = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
                                return CurUser;
                            }
                            else
                            {
                                // Error bodies are expected to carry a "message" property. A body
                                // without one throws at runtime and the outer catch returns null
                                // without showing anything.
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);                   
                                return null;
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="contentPresenter"></param>
        /// <returns></returns>
        public async Task<User> OpenLoginUi(ContentPresenter contentPresenter)
        {
            // Resolves to a user: the existing CurUser, one GetUser can load, or the one the login
            // dialog reports. The TaskCompletionSource turns the dialog's callback into an
            // awaitable result.
            var tcs = new TaskCompletionSource<User>();
            if (CurUser == null)
            {
                // GetUser already assigns CurUser, so this assignment sets it to the same value.
                CurUser = await GetUser();
            }

            if (CurUser == null)
            {

               

                    // Invoke runs synchronously on the UI thread because the dialog is a WPF
                    // control and must be created there, even when this method is awaited from a
                    // background thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var loginDialog = new CustomUi.LoginUi(contentPresenter, (user) =>
                        {
                            // The dialog's callback completes the awaited task. It must fire at
                            // most once, because a second SetResult throws
                            // InvalidOperationException. This method does not itself store the
                            // returned user in CurUser.
                            tcs.SetResult(user);
                        });
                        // ShowAsync is not awaited. The await on tcs.Task below is what waits, so
                        // the returned task stays pending until the dialog invokes the callback.
                        loginDialog.ShowAsync();
                    });

            }
            else
            {
                // A user is already known, so the task completes immediately and no dialog is
                // shown.
                tcs.SetResult(CurUser);
            }

            return await tcs.Task;
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        /// <returns></returns>
        public async Task<User> Logout()
        {
            // Logs the current user out on the server with an authorized GET to UserLogout/{_id}.
            // Without a current user it returns null and sends nothing.
            try
            {
                if (CurUser == null)
                {
                    return null;
                }
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);

                            // 发送GET请求
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.UserLogout + "/" + instance().CurUser._id);
                            if (response.IsSuccessStatusCode)
                            {
                                // CurUser is replaced by whatever the success body deserializes
                                // to, not explicitly set to null here. Whether it is cleared
                                // depends on the server's response.
                                CurUser = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
                                return CurUser;
                            }
                            else
                            {
                                string responseBody = await response.Content.ReadAsStringAsync();
                                return null;
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// 提交项目修改
        /// </summary>
        /// <param name="projectItem"></param>
        /// <returns></returns>
        public async Task<ProjectItem> UploadProject(ProjectItem projectItem)
        {
            // Creates or updates a project. A null _id sends a POST to GlobalData.Projects, and
            // any other _id sends a PATCH to Projects/{_id}. Both use the same whitelisted field
            // set serialized from projectItem, and a success body is read as a plain ProjectItem.
            try
            {
                // 使用带日志的处理器
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(new
                            {
                                status = projectItem.Status,
                                isComfyui = projectItem.IsComfyui,
                                python = projectItem.Python,
                                pythonVersion = projectItem.PythonVersion,
                                CUDA = projectItem.CUDA,
                                zIndex = projectItem.ZIndex,
                                name = projectItem.Name,
                                intro = projectItem.intro,
                                version = projectItem.Version,
                                workPath = projectItem.WorkPath,
                                description = projectItem.Description,
                                poster = projectItem.Poster,
                                posterGif = projectItem.PosterGif, 
                                posterVideo = projectItem.PosterVideo,
                                tips = projectItem.Tips,
                                urlList = projectItem.UrlList,
                                github = projectItem.Github,
                                tutorial = projectItem.Tutorial,
                                size = projectItem.Size,
                                gpu = projectItem.Gpu,
                                envs = projectItem.Envs,
                                tags = projectItem.Tags,
                                unlockLevel = projectItem.UnlockLevel,
                                member_level = projectItem.member_level,
                                price = projectItem.Price,
                                buttons = projectItem.Buttons,
                                reason = projectItem.Reason,
                                digital_human = projectItem.digital_human,
                                digital_port = projectItem.digital_port,
                                digital_type = projectItem.digital_type,
                            });
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送POST请求
                            HttpResponseMessage response=null;
                            // The _id chooses between creating and updating. Once the server has
                            // assigned an id, later uploads of the same item update it.
                            if (projectItem._id == null)
                            {
                                response = await httpClient.PostAsync(GlobalData.Projects, content); //提交项目                             
                            }
                            else
                            {
                                response = await httpClient.PatchAsync(GlobalData.Projects+"/"+projectItem._id, content); //修改项目                             
                            }

                            // The body is read before the status check so that both the success
                            // parse and the error message can use it.
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                ProjectItem bean = JsonConvert.DeserializeObject<ProjectItem>(body);
                                return bean;
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                // Failures show the server's "message" text. A body without it
                                // throws, and the outer catch returns null.
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);
                                return null;
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// 提交文件到服务器
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<(bool success, string url, string compressedUrl)> UploadFile(string filePath)
        {
            // Uploads a local file as multipart form data and returns the server's fileUrl and
            // compressedFileUrl. A missing file, a non-success status or any exception gives
            // (false, null, null).
            try
            {
                // Checked before any request so that a missing path does not reach the FileStream
                // constructor.
                if(!File.Exists(filePath))
                {
                    return (false, null,null);
                }
                // 使用带日志的处理器
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            using (var form = new MultipartFormDataContent())
                            {
                                // The stream is owned by the StreamContent, which belongs to the
                                // form, so it is disposed when the form's using block ends.
                                var content = new StreamContent(new FileStream(filePath, FileMode.Open));
                                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                                // The form field must be named "file". The original file name
                                // without its directory is sent as the part's file name.
                                form.Add(content, "file", Path.GetFileName(filePath));

                                // 发送POST请求
                                HttpResponseMessage response = await httpClient.PostAsync(GlobalData.UploadFileUrl, form);
                                var body = await response.Content.ReadAsStringAsync();
                                if (response.IsSuccessStatusCode)
                                {
                                    dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                    // Both URLs are read dynamically from the response. Either one
                                    // comes back null if the server omits it, even when success is
                                    // true.
                                    string fileUrl= res.fileUrl;
                                    string compressedFileUrl = res.compressedFileUrl;
                                    return (true, fileUrl, compressedFileUrl);
                                }
                                else
                                {
                                    return (false, null, null);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

                return (false, null, null);
            }
        }

        /// <summary>
        /// 购买项目指定会员的会员卡
        /// </summary>
        /// <param name="toProject"></param>
        /// <param name="toUser"></param>
        /// <param name="toUserTime"></param>
        /// <returns></returns>
        public async Task<PayResult> UserpayVip(string toProject=null,User toUser=null,int toUserTime=0)
        {
            // Starts a membership-card purchase, either for a project (toProject) or for another
            // user with a duration (toUser and toUserTime). It returns the decrypted PayResult, or
            // null when no user is logged in or the request fails.
            try
            {
                if (instance().CurUser == null)
                {
                    return null;
                }
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent="";
                            // toProject takes precedence. If it is null, toUser must be set,
                            // because toUser._id throws otherwise and the catch returns null.
                            if (toProject != null)
                            {
                                jsonContent = JsonConvert.SerializeObject(new
                                {
                                    projectId = toProject,
                                });
                            }
                            else
                            {
                                jsonContent = JsonConvert.SerializeObject(new
                                {
                                    userId = toUser._id,
                                    toUserTime=toUserTime
                                });
                            }
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送POST请求
                            HttpResponseMessage response = await httpClient.PostAsync(GlobalData.userpayUrl, content);
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                                // A success response without "data" also returns null, through the
                                // final return below.
                                if (responseObject != null && responseObject.TryGetValue("data", out string data))
                                {
                                    return JsonConvert.DeserializeObject<PayResult>(
                                        CacheManager.instance().DecryptString(data));
                                }
                            }
                            else
                            {
                                
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                // Non-success statuses show the server's "message" and then return
                                // null.
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }
/// <summary>
        /// 获取会员卡信息
        /// </summary>
        /// <param name="_id"></param>
        /// <returns></returns>
        public async Task<UserPay> GetUserPayAsync(string _id)
        {
            // Fetches one membership card by id with an authorized GET to userpayUrl/{_id}. The
            // decrypted payload becomes a UserPay. userPay stays null on any failure, including a
            // missing logged-in user.
            UserPay userPay = null;
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            string responseBody = await httpClient.GetStringAsync(GlobalData.userpayUrl + "/" + _id);
                            var responseObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                            if (responseObject != null && responseObject.TryGetValue("data", out string data))
                            {
                                string json= CacheManager.instance().DecryptString(data);
                                userPay = JsonConvert.DeserializeObject<UserPay>(json);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return userPay;
        }
/// <summary>
        /// 判断项目让用户是否有权限
        /// </summary>
        /// <param name="toProject"></param>
        /// <param name="toUser"></param>
        /// <returns></returns>
        public async Task<dynamic> ispayAsync(string toProject=null,string toUser=null)
        {
            // Asks the server whether this device, or the logged-in user, has access to a project
            // or to another user's content. It returns the raw "data" string, which is not passed
            // through DecryptString, typed as dynamic. It returns null when no user is logged in,
            // on a non-success status or when "data" is missing.
            try
            {
                if (instance().CurUser == null)
                {
                    return null;
                }
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = "";
                            // Both bodies carry the device identifier as "id". The project form
                            // wins when toProject is set, and otherwise userId is sent, possibly
                            // as null.
                            if (toProject != null)
                            {
                                jsonContent = JsonConvert.SerializeObject(new
                                    {
                                        id = MyUtils.instance().CreateDeviceIdentifier(),
                                        projectId = toProject,
                                    });
                            }
                            else
                            {
                                jsonContent = JsonConvert.SerializeObject(new
                                {
                                    id = MyUtils.instance().CreateDeviceIdentifier(),
                                    userId = toUser,
                                });
                            }
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送POST请求
                            HttpResponseMessage response = await httpClient.PostAsync(GlobalData.userpay_ispay, content);
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                                if (responseObject != null && responseObject.TryGetValue("data", out string data))
                                {
                                    // The value is returned exactly as the server sent it, so
                                    // callers compare or parse the string themselves.
                                    return data;
                                }
                                
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                
            }
            return null;
        }
/// <summary>
        /// 获取用户可见的项目数量
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public async Task<int> GetProjectsCount(string uid)
        {
            // Gets the number of projects visible to a user id without a token. 0 is returned both
            // for a real count of zero and for any failure.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.ProjectsNumUser+"/"+uid);
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(await response.Content.ReadAsStringAsync());
                                if (responseObject != null && responseObject.TryGetValue("data", out string data))
                                {
                                    // "data" is a numeric string: {"data":"12"} returns 12. A
                                    // non-numeric value throws FormatException, which is caught,
                                    // so 0 is returned.
                                    return int.Parse(data);
                                }
                                
                            }
                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               
            }

            return 0;
        }

        /// <summary>
        /// 删除项目
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public async Task<bool> DeleteProject(string projectId)
        {
            // Deletes a project with an authorized DELETE to Projects/{projectId}. It returns true
            // only when the status is success and the body parses as a string map.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            var response = await httpClient.DeleteAsync(GlobalData.Projects + "/" + projectId);
                            string body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                                // An empty body deserializes to null and yields false even on a
                                // success status. A body with nested objects fails to parse as a
                                // string map, is caught, and also gives false.
                                if (responseObject != null)
                                {
                                    return true;
                                }
                               
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }
        //=========  模型 ================================

        /// <summary>
        /// 上传 模型数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<Model> UploadModel(Model model)
        {
            // Registers a model record by posting its path, url and hash to GlobalData.Models. A
            // success body is returned as a plain Model, and a failure shows the server's message
            // and returns null.
            try
            {
                // 使用带日志的处理器
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(new
                            {
                                path = model.path,
                                url = model.url,
                                hash = model.hash,
                            });
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送POST请求
                            HttpResponseMessage response = await httpClient.PostAsync(GlobalData.Models, content);
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                return JsonConvert.DeserializeObject<Model>(body);                        
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);                    
                                return null;
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        
        /// <summary>
        /// 获取公开模型信息
        /// </summary>
        /// <returns></returns>
        public async Task<List<Model>> GetModels()
        {

            // Returns the public model list, fetched once without a token and then served from
            // modelsRep. The fetched list is persisted under "ModelsRep", and that copy is loaded
            // when the request fails or gives nothing.
            try
            {
                // This memo has no expiry, so a list loaded from the fallback cache is also reused
                // for every later call.
                if (modelsRep!=null)
                {
                    return modelsRep;
                }
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            // 发送GET请求
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.PublishModels);
                            string body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                                if (responseObject != null && responseObject.TryGetValue("data", out string data))
                                {
                                    modelsRep = JsonConvert.DeserializeObject<List<Model>>(CacheManager.instance().DecryptString(data));
                                    CacheManager.instance().SaveToCache("ModelsRep",JsonConvert.SerializeObject(modelsRep));
                                }
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                // A non-success status shows the message but still goes on to the
                                // cache fallback below.
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {

            }

            // Runs after a success with no "data", a failed status or an exception. An empty or
            // absent cache entry leaves the result null.
            if(modelsRep==null)
            {
                string cached = (string)CacheManager.instance().GetFromCache("ModelsRep");
                if (!string.IsNullOrEmpty(cached))
                {
                    modelsRep = JsonConvert.DeserializeObject<List<Model>>(cached);
                }
            }
            return modelsRep;
        }

        
        /// <summary>
        /// 获取ComfyUI配置信息
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<string, dynamic>> GetComfyUIConfig()
        {

            // Fetches the ComfyUI configuration as a plain JSON object with no "data" wrapper and
            // no DecryptString. Values come back as dynamic JSON tokens, and an empty body or any
            // failure gives null.
            try
            {

                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            string body = await httpClient.GetStringAsync(GlobalData.ComfyuiInfo);
                            if (!string.IsNullOrEmpty(body))
                            {
                                return JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(body);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }
        //=========  购买会员 ================================

        /// <summary>
        /// 购买会员
        /// </summary>
        /// <param name="shop_member_level"></param>
        /// <returns></returns>
        public async Task<PayResult> BuyShopMember(int shop_member_level)
        {
            // Buys a membership at the given shop_member_level for the logged-in user. On success
            // it returns the decrypted PayResult, and without a user or on failure it returns
            // null.
            try
            {
                if (instance().CurUser == null)
                {
                    return null;
                }
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(new
                            {
                                shop_member_level = shop_member_level,
                            });
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送POST请求
                            HttpResponseMessage response = await httpClient.PostAsync(GlobalData.shopmember, content);
                            string body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                                // A success status whose body lacks "data" falls through to the
                                // final null.
                                if (responseObject != null && responseObject.TryGetValue("data", out string data))
                                {
                                    return JsonConvert.DeserializeObject<PayResult>(
                                        CacheManager.instance().DecryptString(data));
                                }
                                
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }
        
        
        /// <summary>
        /// 获取佣金记录 
        /// </summary>
        /// <returns></returns>
        public async Task<List<Commission?>> GetCommissions()
        {
            // Fetches the logged-in user's commission records. The "data" string is passed through
            // DecryptString into a list, and any failure, including a missing user, gives null.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            string body = await httpClient.GetStringAsync(GlobalData.Commission);
                            var responseObject =
                                JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                            if (responseObject != null && responseObject.TryGetValue("data", out string data))
                            {
                                return JsonConvert.DeserializeObject< List<Commission?>>(
                                    CacheManager.instance().DecryptString(data));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }



        /// <summary>
        /// 获取用户的邀请记录
        /// </summary>
        /// <returns></returns>
        public async Task<List<User?>> GetInviters()
        {
            // Fetches the users the current user invited. Unlike most endpoints, "data" here is a
            // JSON array, not an encoded string.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            string responseBody = await httpClient.GetStringAsync(GlobalData.inviters);
                            var responseObject =
                                JsonConvert.DeserializeObject<Dictionary<string, object>>(responseBody);
                            List<User>? bean = null;
                            if (responseObject != null && responseObject.TryGetValue("data", out object data))
                            {
                                // data is a JSON token, so it is serialized back to text and then
                                // deserialized as the typed list. For example, {"data":[{…},{…}]}
                                // gives two users. DecryptString is not used here.
                                bean=JsonConvert.DeserializeObject<List<User>>(JsonConvert.SerializeObject(data));
                                return bean;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }
        /// <summary>
        /// 提交提现
        /// </summary>
        /// <param name="bean"></param>
        /// <returns></returns>
        public async Task<Withdrawal> UploadWithdrawal(Withdrawal bean)
        {
            // Creates or updates a withdrawal request, sending only the amount. A null _id sends a
            // POST to GlobalData.Withdrawal and any other _id a PATCH to Withdrawal/{_id}. A
            // success body is read as a plain Withdrawal.
            try
            {
                // 使用带日志的处理器
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(new
                            {
                                amount = bean.amount,
                            });
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            // 发送POST请求
                            HttpResponseMessage response =null;
                            // Same create-or-update rule as UploadProject: the presence of a
                            // server id decides the HTTP verb.
                            if (bean._id == null)
                            {
                                response = await httpClient.PostAsync(GlobalData.Withdrawal, content);
                            }
                            else
                            {
                                response = await httpClient.PatchAsync(GlobalData.Withdrawal+"/"+bean._id, content);
                            }
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                return JsonConvert.DeserializeObject<Withdrawal>(body);                        
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);                    
                                return null;
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// 获取用户的提款请求
        /// </summary>
        /// <returns></returns>
        public async Task<List<Withdrawal>> GetWithdrawals()
        {
            // Fetches the logged-in user's withdrawals. The response is parsed into a
            // WithdrawalResponse whose data string goes through DecryptString into a list. Every
            // exception ends in the outer catches, which return null.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            string responseBody = await httpClient.GetStringAsync(GlobalData.Withdrawal);
                            try
                            {
                                WithdrawalResponse responseObject =
                                    JsonConvert.DeserializeObject<WithdrawalResponse>(responseBody);

                                // The null-conditional covers both a body that deserializes to
                                // null and a response without data.
                                if (responseObject?.data != null)
                                {
                                    return JsonConvert.DeserializeObject<List<Withdrawal>>(
                                        CacheManager.instance().DecryptString(responseObject.data));
                                }
                            }
                            catch (Newtonsoft.Json.JsonSerializationException)
                            {
                                // Exceptions from parsing are rethrown unchanged, so they reach
                                // the outer catch blocks and the method returns null.
                                throw;
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
            }
            catch (Exception e)
            {
            }

            return null;
        }
        
        /// <summary>
        /// 获取手机二维码
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetMobileDataQR()
        {
            // Gets the QR content that links a mobile device to the logged-in account from
            // UserUrl/mobile_qr. It returns the raw body, and a failure shows a message box and
            // returns null.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    // 使用带日志的处理器
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 发送GET请求
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.UserUrl + "/mobile_qr");
                            if (!response.IsSuccessStatusCode)
                            {
                                MessageBox.Show("错误信息："+await response.Content.ReadAsStringAsync(), "二维码获取失败");
                                return null;
                            }
                            return await response.Content.ReadAsStringAsync();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("二维码获取失败",e.Message);
                return null;
            }
        }
        
     
        /// <summary>
        /// 获取ComfyUI所需环境列表
        /// </summary>
        /// <returns></returns>
        public async Task<List<ComfyUI>?> GetComfyUIs()
        {
            // Returns the ComfyUI environment list, memoized in _comfyUIs. It is checked before
            // the try, so a cached list skips all network work. Otherwise the list is fetched
            // without a token, passed through DecryptString, persisted under "ComfyUIEnvs", and
            // read back from that entry when the fetch fails.
            if (_comfyUIs!=null)
            {
                return _comfyUIs;
            }
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            // 发送GET请求
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.publish_ComfyUI);
                            string body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject =
                                    JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                                if (responseObject != null && responseObject.TryGetValue("data", out string data))
                                {
                                    _comfyUIs= JsonConvert.DeserializeObject<List<ComfyUI>>(CacheManager.instance().DecryptString(data));
                                    // Persisting right after a successful fetch is what lets a
                                    // later offline start fill _comfyUIs through the fallback
                                    // below.
                                    CacheManager.instance().SaveToCache("ComfyUIEnvs",JsonConvert.SerializeObject(_comfyUIs));
                                }
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);
                            }


                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            // Reached after a failure or a missing "data", including after the error message box.
            // An absent cache entry leaves null.
            if(_comfyUIs==null)
            {
                string cached = (string)CacheManager.instance().GetFromCache("ComfyUIEnvs");
                if (!string.IsNullOrEmpty(cached))
                {
                    _comfyUIs = JsonConvert.DeserializeObject<List<ComfyUI>>(cached);
                }
            }
            return _comfyUIs;
        }
        
        /// <summary>
        /// 提交ComfyUI环境到服务器
        /// </summary>
        /// <param name="bean"></param>
        /// <returns></returns>
        public async Task<ComfyUI> UploadComfyUI(ComfyUI bean)
        {
            // Posts a new ComfyUI environment to GlobalData.ComfyUI. The response's "data" is an
            // object read directly as a ComfyUI, with no DecryptString. The result is null on
            // failure or when "data" is absent.
            try
            {
                // 使用带日志的处理器
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(new
                            {
                                name = bean.name,
                                descript = bean.descript, 
                                size = bean.size,
                                cn = bean.cn,
                                index = bean.index,
                                url = bean.url,
                                hash = bean.hash,
                                version = bean.version
                            });
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            HttpResponseMessage response= await httpClient.PostAsync(GlobalData.ComfyUI, content);
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                // Every top-level value in the response must deserialize as a
                                // ComfyUI. A sibling value of another shape throws, and the catch
                                // returns null.
                                var responseObject = JsonConvert.DeserializeObject<Dictionary<string, ComfyUI>>(body);
                                if (responseObject != null && responseObject.TryGetValue("data", out ComfyUI data))
                                {
                                    return data;                        
                                }
                               
                                return null;
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);                    
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// 提交Gpu分享信息到服务器
        /// </summary>
        /// <param name="bean"></param>
        /// <returns></returns>
        public async Task<Gpu> UploadGpu(Gpu bean)
        {
            // Publishes GPU sharing information for a project. The project is sent by its _id, so
            // bean.project must be set or the catch returns null. The response's "data" object is
            // read directly as a Gpu.
            try
            {
                // 使用带日志的处理器
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", instance().CurUser.token);
                            // 将对象序列化为JSON
                            string jsonContent = JsonConvert.SerializeObject(new
                            {
                                workid = bean.workid,
                                domain = bean.domain,
                                project=bean.project._id,
                                status = bean.status,
                                category=bean.category,
                            });
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            HttpResponseMessage response= await httpClient.PostAsync(GlobalData.Gpu_Share, content);
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                // Same shape rule as UploadComfyUI: every top-level response value
                                // must parse as a Gpu.
                                var responseObject = JsonConvert.DeserializeObject<Dictionary<string, Gpu>>(body);
                                if (responseObject != null && responseObject.TryGetValue("data", out Gpu data))
                                {
                                    return data;                        
                                }
                               
                                return null;
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);
                                MessageBox.Show(res.message.ToString(), "请求失败", MessageBoxButton.OK, MessageBoxImage.Error);                    
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// 获取Gpu的分享信息
        /// </summary>
        /// <returns></returns>
        public async Task<Gpu?> GetGpu(string workid)
        {
            // Reads the sharing record for a workid without a token. A non-success status returns
            // null without a message, and a success without "data" also returns null.
            try
            {
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            HttpResponseMessage response = await httpClient.GetAsync(GlobalData.Gpu_Share+"/"+workid);
                            var body = await response.Content.ReadAsStringAsync();
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject = JsonConvert.DeserializeObject<Dictionary<string, Gpu>>(body);
                                if (responseObject != null && responseObject.TryGetValue("data", out Gpu data))
                                {
                                    return data;                        
                                }
                            
                                return null;
                            }
                            else
                            {
                                dynamic res = JsonConvert.DeserializeObject<dynamic>(body);                   
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                
            }
            return null;
        }
        /// <summary>
        /// 获取用户配置的模型服务器
        /// </summary>
        /// <param name="value">指定模型值，为空则获取所有</param>
        /// <returns>模型服务器列表</returns>
        public async Task<List<ModelServer>?> GetModelServers(string? value = null)
        {
            // Reads the current user's model-server settings, either all of them or those for one
            // model value. It uses this object's CurUser, not instance(), and returns null when it
            // is unset or on any failure.
            try
            {
                if (CurUser == null)
                {
                    return null;
                }
                
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", CurUser.token);
                            
                            // The query always carries the user id. The value is appended as given
                            // when present, for example "…/modelServer?userId=u1&value=m1".
                            string url = GlobalData.UserConfig + "/modelServer?userId=" + CurUser._id;
                            if (!string.IsNullOrEmpty(value))
                            {
                                url += "&value=" + value;
                            }
                            
                            string responseBody = await httpClient.GetStringAsync(url);
                            var responseObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseBody);
                            
                            if (responseObject != null && responseObject.TryGetValue("data", out object data))
                            {
                                // 如果是多个服务器返回
                                if (string.IsNullOrEmpty(value))
                                {
                                    // data is a JSON token, and ToString yields its JSON text for
                                    // typed deserialization.
                                    return JsonConvert.DeserializeObject<List<ModelServer>>(data.ToString());
                                }
                                // 如果是单个服务器返回
                                else
                                {
                                    ModelServer server = JsonConvert.DeserializeObject<ModelServer>(data.ToString());
                                    return new List<ModelServer>(){server};
                                }
                            }
                            else
                            {
                                var errorResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                
            }
            return null;
        }
        
        
        /// <summary>
        /// 更新用户的模型服务器配置
        /// </summary>
        /// <param name="modelValue">模型值</param>
        /// <param name="servers">服务器配置列表</param>
        /// <returns>更新是否成功</returns>
        public async Task<bool> UpdateModelServers(string modelValue, List<ServerConfig> servers)
        {
            // Replaces the server list for one model value with a PUT to
            // UserConfig/modelServer/{modelValue}. It sends the user id and the servers, and
            // returns true only when the server answers with "success": true.
            try
            {
                if (CurUser == null)
                {
                    // Unlike GetModelServers, a missing user is reported to the user here before
                    // false is returned.
                    MessageBox.Show("请先登录");
                    return false;
                }
                
                using (HttpClientHandler clientHandler = new HttpClientHandler())
                {
                    using (var handler = new HttpLoggingHandler(true))
                    {
                        handler.InnerHandler = clientHandler;
                        using (var httpClient = new HttpClient(handler))
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", CurUser.token);
                            
                            var payload = new
                            {
                                userId = CurUser._id,
                                servers = servers
                            };
                            
                            string jsonContent = JsonConvert.SerializeObject(payload);
                            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                            
                            HttpResponseMessage response = await httpClient.PutAsync(GlobalData.UserConfig + "/modelServer/" + modelValue, content);
                            string responseBody = await response.Content.ReadAsStringAsync();
                            
                            if (response.IsSuccessStatusCode)
                            {
                                var responseObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseBody);
                                // The "success" value must be a JSON boolean. Any other type makes
                                // the cast throw, and the catch returns false. A missing key also
                                // gives false.
                                return responseObject != null && responseObject.ContainsKey("success") && (bool)responseObject["success"];
                            
                            }
                            else
                            {
                                var errorResponse = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseBody);
                               
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return false;
        }

    }
}
