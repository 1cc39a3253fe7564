/*
 * Data record tying a user and a project to a work id, domain and integer status and category
 * codes, with a change event.
 */
using System.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class Gpu : INotifyPropertyChanged
    {
        public string? _id { get; set; }
        public User user { get; set; }
        public ProjectItem project { get; set; }
        public string workid { get; set; }
        public string domain { get; set; }
        public int status { get; set; }
        public int category { get; set; }
        /// <summary>
        /// Always returns an empty string, so showing the object as text displays nothing.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
