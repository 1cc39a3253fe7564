/*
 * Runs an action only if no newer Debounce call arrives within the interval: each call cancels the
 * previous pending delay and starts its own. For example, calls at 0, 100 and 200 ms with a 300 ms
 * interval run only the third action, at about 500 ms.
 */
namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 防抖：间隔内重复调用只执行最后一次，在调用者的线程（UI 线程）上执行
    /// </summary>
    public class DebounceHelper
    {
        private readonly int _milliseconds;
        private CancellationTokenSource _cts;

        public DebounceHelper(int milliseconds)
        {
            _milliseconds = milliseconds;
        }

        public async Task Debounce(Action action)
        {
            _cts?.Cancel();
            // The local copy makes this call wait on its own token even after a later call
            // replaces _cts.
            var cts = _cts = new CancellationTokenSource();
            try
            {
                await Task.Delay(_milliseconds, cts.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            action();
        }
    }
}
