/*
 * Records outgoing HTTP requests and their responses in an in-memory list while enabled, and
 * raises an event for each. TrackRequest adds a Pending entry that holds the HttpRequestMessage
 * itself, and TrackResponse finds that entry by reference and fills in the numeric status and the
 * response. Monitoring starts disabled, and while disabled both calls return without recording
 * anything or raising events. The list is only touched under a lock on itself.
 */
using System.Net.Http;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    public class NetworkMonitor
    {
        private static NetworkMonitor? _instance;
        private static readonly object _lock = new object();
        /// <summary>
        /// Entries stay until ClearRequests is called, and the list has no size limit.
        /// </summary>
        private readonly List<NetworkRequest> _requests;
        private bool _isEnabled;

        public event EventHandler<NetworkRequestEventArgs>? RequestStarted;
        public event EventHandler<NetworkResponseEventArgs>? RequestCompleted;

        public static NetworkMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new NetworkMonitor();
                        }
                    }
                }
                return _instance;
            }
        }

        private NetworkMonitor()
        {
            _requests = new List<NetworkRequest>();
            _isEnabled = false;
        }

        public void Enable()
        {
            _isEnabled = true;
        }

        public void Disable()
        {
            _isEnabled = false;
        }

        public bool IsEnabled => _isEnabled;

        public void TrackRequest(HttpRequestMessage request)
        {
            if (!_isEnabled) return;

            var networkRequest = new NetworkRequest
            {
                Time = DateTime.Now.ToString("HH:mm:ss"),
                Method = request.Method.ToString(),
                Url = request.RequestUri?.ToString() ?? string.Empty,
                Status = "Pending",
                RequestData = request
            };

            // 请求来自多个线程，列表只在锁内读写
            lock (_requests) _requests.Add(networkRequest);

            RequestStarted?.Invoke(this, new NetworkRequestEventArgs
            {
                Request = request
            });
        }

        public void TrackResponse(HttpRequestMessage request, HttpResponseMessage response)
        {
            if (!_isEnabled) return;

            NetworkRequest? networkRequest;
            // Entries are matched by object reference, and the first match wins. When no entry is
            // found, for example because the request was sent while monitoring was disabled,
            // nothing is updated but RequestCompleted is still raised.
            lock (_requests) networkRequest = _requests.FirstOrDefault(r => r.RequestData == request);
            if (networkRequest != null)
            {
                // The status is stored as the numeric code, for example NotFound becomes "404".
                networkRequest.Status = ((int)response.StatusCode).ToString();
                networkRequest.ResponseData = response;
            }

            RequestCompleted?.Invoke(this, new NetworkResponseEventArgs
            {
                Request = request,
                Response = response
            });
        }

        public IReadOnlyList<NetworkRequest> GetRequests()
        {
            // Returns a copy, so later tracking does not change the returned list. The entries
            // themselves are shared, so status updates to them remain visible.
            lock (_requests) return _requests.ToList().AsReadOnly();
        }

        public void ClearRequests()
        {
            lock (_requests) _requests.Clear();
        }
    }
}
