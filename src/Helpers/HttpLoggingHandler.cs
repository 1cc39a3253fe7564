/*
 * Message handler for an HttpClient pipeline that passes each request to the inner handler and
 * reports the request before sending and the response afterward to NetworkMonitor. Errors while
 * reporting are logged and swallowed. Errors from the inner handler propagate unchanged, and in
 * that case no response is recorded.
 */
using System.Net.Http;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 把每个请求和响应记入 NetworkMonitor（网络调试窗口显示）；enableMonitor 为 true 时开启记录
    /// </summary>
    public class HttpLoggingHandler : DelegatingHandler
    {
        public HttpLoggingHandler(bool enableMonitor)
        {
            // Passing false leaves the monitor's current state unchanged rather than turning it
            // off.
            if (enableMonitor)
            {
                NetworkMonitor.Instance.Enable();
            }
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Track(() => NetworkMonitor.Instance.TrackRequest(request));
            // base.SendAsync needs InnerHandler to have been set by whoever builds the pipeline.
            var response = await base.SendAsync(request, cancellationToken);
            Track(() => NetworkMonitor.Instance.TrackResponse(request, response));
            return response;
        }

        // 记录出错不影响请求本身
        private static void Track(Action track)
        {
            try
            {
                track();
            }
            catch (Exception ex)
            {
                MyLogger.Instance.Error(ex, "网络请求记录失败");
            }
        }
    }
}
