/*
 * Holds a text item with a checked flag and tells bound listeners through PropertyChanged whenever
 * either value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;




namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class EnvItem : INotifyPropertyChanged
    {
        private string _content;
        private bool _isChecked;

        public string Content
        {
            get => _content;
            set
            {
                // Comparing first means assigning the same text again raises no event, so no-op
                // writes do not refresh bindings.
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged(nameof(Content));
                }
            }
        }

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

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is attached, so properties
            // can be set before anything binds.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
