/*
 * Lists HTTP traffic recorded by the shared NetworkMonitor in a grid. The window loads the
 * monitor's current entries, then adds a "Pending" row when a request starts and sets that row's
 * status code when the matching response arrives. Both event handlers move onto the UI thread
 * first. Search rebuilds the shown list from the monitor's entries, Clear empties both, and
 * closing drops the event subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
 
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models; 
 

namespace Wpf.Ui.Demo.Mvvm.Views.Windows
{
    public partial class NetworkDebugWindow : Window
    {
        private readonly NetworkMonitor _networkMonitor;
        /// <summary>
        /// Bound to the grid as its items source; search and clear replace its contents rather than
        /// rebinding.
        /// </summary>
        private readonly ObservableCollection<NetworkRequest> _requests;

        public NetworkDebugWindow()
        {
            InitializeComponent();
            
            _networkMonitor = NetworkMonitor.Instance;
            _requests = new ObservableCollection<NetworkRequest>();
            RequestsGrid.ItemsSource = _requests;

            // 订阅事件
            _networkMonitor.RequestStarted += OnRequestStarted;
            _networkMonitor.RequestCompleted += OnRequestCompleted;

            // 加载现有请求
            LoadExistingRequests();
        }

        private void LoadExistingRequests()
        {
            foreach (var request in _networkMonitor.GetRequests())
            {
                _requests.Add(request);
            }
        }

        private void OnRequestStarted(object? sender, NetworkRequestEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread, which the grid-bound collection
            // needs, and blocks the raising thread until the row is added.
            Dispatcher.Invoke(() =>
            {
                var networkRequest = new NetworkRequest
                {
                    Time = DateTime.Now.ToString("HH:mm:ss"),
                    Method = e.Request.Method.ToString(),
                    Url = e.Request.RequestUri?.ToString() ?? string.Empty,
                    Status = "Pending",
                    RequestData = e.Request
                };

                _requests.Add(networkRequest);
            });
        }

        private void OnRequestCompleted(object ?sender, NetworkResponseEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Rows are matched by reference to the same request object; if the row was
                // filtered out or cleared, the response is ignored, otherwise e.g. a 404 sets
                // Status to "404".
                var request = _requests.FirstOrDefault(r => r.RequestData == e.Request);
                if (request != null)
                {
                    request.Status = ((int)e.Response.StatusCode).ToString();
                    request.ResponseData = e.Response;
                    RequestsGrid.Items.Refresh(); // Status 不通知变更，刷新表格显示新状态
                }
            });
        }

        private void SearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The match is a lower-cased substring test on Url, Method or Status, so empty text
            // matches every entry and restores the full list.
            var searchText = SearchBox.Text.ToLower();
            var filteredRequests = _networkMonitor.GetRequests()
                .Where(r => r.Url.ToLower().Contains(searchText) || 
                           r.Method.ToLower().Contains(searchText) ||
                           r.Status.ToLower().Contains(searchText))
                .ToList();

            _requests.Clear();
            foreach (var request in filteredRequests)
            {
                _requests.Add(request);
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            _networkMonitor.ClearRequests();
            _requests.Clear();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // 取消事件订阅
            _networkMonitor.RequestStarted -= OnRequestStarted;
            _networkMonitor.RequestCompleted -= OnRequestCompleted;
        }
    }
}
