/*
 * Tracks one downloadable entry, with its name, URL and SHA256 text, plus live download state for
 * the UI. DownProcess, DownStatus, DownSpeed, DownInfo and DownProgress each store into a private
 * field and raise PropertyChanged on every set, even when the value is unchanged, so a view bound
 * to them refreshes as they update. Name, DownUrl and SHA256 are plain auto-properties and raise
 * nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;

using SharpCompress.Common;
using System.ComponentModel;
using System.Web;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class UrlInfoExtra : INotifyPropertyChanged
    {
        /// <summary>
        /// Typed as object, so it can hold any value; the class puts no constraint on what is
        /// stored.
        /// </summary>
        private object _downProcess;
        private string _downStatus;
        private string _downSpeed;
        private string _downInfo;
        private double _downProgress;

        /// <summary>
        /// Plain auto-properties: changing them after binding does not notify the view.
        /// </summary>
        public string Name { get; set; }
        public string? DownUrl { get; set; }

        public string? SHA256 { get; set; }

        public object DownProcess
        {
            get
            {
                return _downProcess;
            }
            set
            {
                _downProcess = value;
                OnPropertyChanged(nameof(DownProcess));
            }
        }
        public string DownStatus
        {
            get
            {
                return _downStatus;
            }
            set
            {
                _downStatus = value;
                OnPropertyChanged(nameof(DownStatus));
            }
        }
        public string DownSpeed
        {
            get
            {
                return _downSpeed;
            }
            set
            {
                _downSpeed = value;
                OnPropertyChanged(nameof(DownSpeed));
            }
        }
        public string DownInfo
        {
            get
            {
                return _downInfo;
            }
            set
            {
                _downInfo = value;
                OnPropertyChanged(nameof(DownInfo));
            }
        }
        /// <summary>
        /// No range is enforced here; whatever value the caller sets is stored and announced as is.
        /// </summary>
        public double DownProgress
        {
            get
            {
                return _downProgress;
            }
            set
            {
                _downProgress = value;
                OnPropertyChanged(nameof(DownProgress));
            }
        }

        // 事件
        public event PropertyChangedEventHandler? PropertyChanged;

        // 方法
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Handlers run synchronously on the thread that performed the set.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
