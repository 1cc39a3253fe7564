/*
 * Describes one downloadable ComfyUI runtime package as deserialized from JSON, plus local-only
 * state that the UI binds to. The JSON-ignored properties are read from the download progress
 * object and from the cache entry keyed by the package name. Apart from downInfo, their setters
 * store nothing and only raise PropertyChanged so the binding rereads the getter. After the cached
 * installed version changes, code must assign LocalVersion and newest to refresh the view.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using Wpf.Ui.Demo.Mvvm.Helpers;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// ComfyUI 运行环境包（ComfyUI 本体、CUDA 环境、python 等）
    /// </summary>
    public class ComfyUI : INotifyPropertyChanged
    {
        private DownInfo _downInfo;

        public string? _id { get; set; }
        // 目录名，如 "ComfyUI"、"env"、python 名
        public string name { get; set; }
        // 显示名
        public string cn { get; set; }
        public string descript { get; set; }
        public long size { get; set; }
        // 排序
        public int index { get; set; }
        public string url { get; set; }
        public string hash { get; set; }
        public int version { get; set; }

        #region 本地使用

        // 下载中的进度，未下载为 null
        [JsonIgnore]
        public DownInfo downInfo
        {
            get { return _downInfo; }
            set { _downInfo = value; OnPropertyChanged(nameof(downInfo)); }
        }

        // 本地已安装的版本，取自缓存 "comfyui_" + name；赋值只通知界面重读
        [JsonIgnore]
        public string LocalVersion
        {
            // With no cache entry this yields null, which newest treats as not installed.
            get { return CacheManager.instance().GetFromCache("comfyui_" + name)?.ToString(); }
            set { OnPropertyChanged(nameof(LocalVersion)); }
        }

        // 本地已安装最新版本，由本地版本得出；赋值只通知界面重读
        [JsonIgnore]
        public bool newest
        {
            // Example: cache value "3" with version 2 gives true. A missing or non-numeric cache
            // value makes TryParse fail, so the package counts as not newest.
            get { return int.TryParse(LocalVersion, out int local) && local >= version; }
            set { OnPropertyChanged(nameof(newest)); }
        }

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
