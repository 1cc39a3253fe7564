/*
 * Holds the live state of one download for data binding. Every displayed value has a setter that
 * raises PropertyChanged, so the download code writes into this object and the view updates.
 * Status and DownProcess raise no notification, so changes to them reach the view only when
 * something else is reread.
 */
using System.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 一个下载任务的进度
    /// </summary>
    public class DownInfo : INotifyPropertyChanged
    {
        private string _name;
        private double _progress;
        private string _speed;
        private string _totalProgress;
        private string _textInfo;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }
        // 百分比 0-100
        public double Progress
        {
            get { return _progress; }
            // Nothing limits the value to 0–100; whatever the caller writes is stored and shown.
            set { _progress = value; OnPropertyChanged(nameof(Progress)); }
        }
        public string Speed
        {
            get { return _speed; }
            set { _speed = value; OnPropertyChanged(nameof(Speed)); }
        }
        // 已下载/总大小
        public string TotalProgress
        {
            get { return _totalProgress; }
            set { _totalProgress = value; OnPropertyChanged(nameof(TotalProgress)); }
        }
        public string TextInfo
        {
            get { return _textInfo; }
            set { _textInfo = value; OnPropertyChanged(nameof(TextInfo)); }
        }
        // 结束状态："success"、"fail"、"cancel"
        public string Status { get; set; }
        // 正在进行的下载（暂停/继续/取消时交给 NetUtils），结束后为 null
        public object DownProcess { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raised on every set, even when the new value equals the old one.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
