/*
 * Holds app-wide settings and server endpoints. Each endpoint is a computed property built on
 * BaseUrl when it is read, so assigning BaseUrl at startup changes every URL without further work.
 * The remaining fields are plain mutable statics.
 */
namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 全局常量与服务器地址，所有地址都建立在 BaseUrl 上（appsettings.json 的 AppConfig:BaseUrl）
    /// </summary>
    public static class GlobalData
    {
        public static string BaseUrl { get; set; } = "http://127.0.0.1:5180";

        // 0 普通版，1 机构版
        public static int AppType = 0;
        public static bool UseUserCache = false;
        public static string CachePath = "DallaZa";
        public static string OrganizationID = "organization";
        public static string Logo = "pack://application:,,,/Assets/logo.png";

        /// <summary>
        /// ShareHost and h5Url are both just BaseUrl.
        /// </summary>
        public static string ShareHost => BaseUrl;
        public static string h5Url => ShareHost;
        public static string humanUrl => ShareHost + "/human";
        public static string FrpDomain => new Uri(BaseUrl).Host;
        /// <summary>
        /// Each path is appended with a leading '/', so BaseUrl must not end in a slash.
        /// </summary>
        public static string UpdateXML => BaseUrl + "/update/update.xml";

        public static string PublishProjectUrl => BaseUrl + "/publish/projects";
        public static string PublishProjectUrlsAliyun => BaseUrl + "/cdn/projects";
        public static string PublishUserUrl => BaseUrl + "/publish/users";
        public static string UserUrl => BaseUrl + "/users";
        public static string UserLogout => BaseUrl + "/users/logout";
        public static string LoginWxUrl => BaseUrl + "/login/wx";
        public static string Projects => BaseUrl + "/projects";
        /// <summary>
        /// Chained endpoints build on another property; for example, ProjectsUser is BaseUrl +
        /// "/projects/user".
        /// </summary>
        public static string ProjectsUser => Projects + "/user";
        public static string ProjectsNumUser => Projects + "/num";
        public static string ProjectsBuy => Projects + "/buy";
        public static string ProjectsReview => Projects + "/review";
        public static string UploadFileUrl => BaseUrl + "/files";
        public static string userpayUrl => BaseUrl + "/userpay";
        public static string userpay_ispay => userpayUrl + "/ispay";
        public static string shopmember => BaseUrl + "/shopmember";
        public static string Commission => BaseUrl + "/commission";
        public static string inviters => BaseUrl + "/inviters";
        public static string Withdrawal => BaseUrl + "/withdrawal";
        public static string Gpu_Share => BaseUrl + "/gpu_share";
        public static string UserConfig => BaseUrl + "/userconfig";
        public static string ComfyUI => BaseUrl + "/comfyui";
        public static string publish_ComfyUI => BaseUrl + "/publish/comfyui";
        /// <summary>
        /// This resolves to BaseUrl + "/publish/comfyui/info".
        /// </summary>
        public static string ComfyuiInfo => publish_ComfyUI + "/info";
        public static string Models => BaseUrl + "/models";
        public static string PublishModels => BaseUrl + "/publish/models";
    }
}
