/*
 * Process-wide publish/subscribe hub. Subscribers attach to the public events on the singleton,
 * and each emit method raises one of them synchronously on the caller's thread, passing its
 * argument through untyped. Raising an event with no subscribers does nothing. Handlers stay
 * attached until they are removed, because the singleton is never released.
 */
namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 全局事件总线：每个 emitX 通知在对应 onX 上登记的全部处理方法
    /// </summary>
    public class EventMgr
    {
        private static EventMgr _instance;
        private static readonly object _lock = new object();

        public static EventMgr instance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new EventMgr();
                    }
                }
            }
            return _instance;
        }

        // 用户或付款状态变化
        public event Action<object> onEvent;
        // 刷新项目列表
        public event Action<object> onEventRefreshList;
        // 刷新已安装页，参数为项目 id（可为空）
        public event Action<object> onEventPageMy;
        // 搜索，参数为关键字
        public event Action<object> onEventSearch;
        // 定位到项目，参数为项目 id
        public event Action<object> onEventSelect;
        // 已安装页显示模式，参数为 "on"/"off"
        public event Action<object> onEventSwitch;
        // 页面显示
        public event Action<object> OnShow;

        public void emit(object data)
        {
            // The ?. reads the delegate once, so a handler removed on another thread between the
            // check and the call cannot cause a NullReferenceException. A handler that throws
            // stops the handlers after it, and the exception reaches the emitter.
            onEvent?.Invoke(data);
        }

        public void emitEventRefreshList(object data)
        {
            onEventRefreshList?.Invoke(data);
        }

        /// <summary>
        /// The default null means a refresh with no specific project.
        /// </summary>
        public void emitPageMy(object projectId = null)
        {
            onEventPageMy?.Invoke(projectId);
        }

        public void emitSearch(object keyword)
        {
            onEventSearch?.Invoke(keyword);
        }

        public void emitEventSwitch(object mode)
        {
            onEventSwitch?.Invoke(mode);
        }

        public void EmitOnShow(object data)
        {
            OnShow?.Invoke(data);
        }
    }
}
