/*
 * Node of a checkable, expandable file tree: each item carries a name and path and owns a Children
 * collection of further items. IsChecked and IsExpanded notify only on an actual change, while
 * Name, Path and the Children reference raise no notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class FileItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private bool _isExpanded;

        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public ObservableCollection<FileItem> Children { get; set; }

        /// <summary>
        /// Children starts empty rather than null, so items can be added right away and a leaf is
        /// simply a node with no children.
        /// </summary>
        public FileItem(string name, string path)
        {
            Name = name;
            Path = path;
            Children = new ObservableCollection<FileItem>();
        }
        //事件
        public event PropertyChangedEventHandler? PropertyChanged;

        //方法
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
