/*
 * Represents one named download entry with a URL and an optional list of extra entries, each
 * giving a download address and a SHA256 value. Name notifies only when it changes, the extras
 * collection notifies on every assignment, and Url raises nothing. ToString writes a multi-line
 * summary of all three.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Web;
using static System.Net.Mime.MediaTypeNames;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class UrlInfo : INotifyPropertyChanged
    {
        private string _name;
        private ObservableCollection<UrlInfoExtra>? _urlInfoExtras;
        public event PropertyChangedEventHandler? PropertyChanged;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name)); // 触发 PropertyChanged 事件
                }

            }
        }
        public string? Url { get; set; }

        public ObservableCollection<UrlInfoExtra>? UrlInfoExtras
        {
            get
            {
                return _urlInfoExtras;
            }
            set
            {
                // Notifies even when the same instance is set again; changes inside the collection
                // are reported by the collection itself.
                _urlInfoExtras = value;
                OnPropertyChanged(nameof(UrlInfoExtras));
            }
        }
        // 这里实现 PropertyChanged
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"UrlInfo - Name: {Name}");
            sb.AppendLine($"Url: {Url}");

            // A null and an empty extras list both print "UrlInfoExtras: None"; otherwise each
            // extra gets one line pairing its download address with its SHA256 value.
            if (UrlInfoExtras != null && UrlInfoExtras.Count > 0)
            {
                sb.AppendLine("UrlInfoExtras:");
                foreach (var extra in UrlInfoExtras)
                {
                    sb.AppendLine($"- DownUrl: {extra.DownUrl}, SHA256: {extra.SHA256}");
                }
            }
            else
            {
                sb.AppendLine("UrlInfoExtras: None");
            }

            return sb.ToString();
        }
    }
}
