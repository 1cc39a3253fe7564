/*
 * Carries a scene's identifier, tab name, owner, text, poster media, unlock level and price for
 * binding. Status, Poster, PosterVideo, UnlockLevel and Price go through backing fields and raise
 * PropertyChanged on every assignment. The remaining auto-properties change silently, so a bound
 * view will not see later updates to them.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class SceneBean : INotifyPropertyChanged
    {
        private int _status;
        private string _poster;
        private string _posterVideo;
        private int _unlockLevel;
        private double _price;
        public string? _id { get; set; }
        public string? TabName { get; set; }
        public User? user { get; set; }
        /// <summary>
        /// There is no equality check, so assigning the current value still raises PropertyChanged
        /// and refreshes bindings.
        /// </summary>
        public int Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? Poster
        {
            get { return _poster; }
            set
            {
                _poster = value;
                OnPropertyChanged(nameof(Poster));
            }
        }
        public string? PosterVideo
        {
            get { return _posterVideo; }
            set
            {
                _posterVideo = value;
                OnPropertyChanged(nameof(PosterVideo));
            }
        }

        public string? Tips { get; set; }
        public int UnlockLevel { get { return _unlockLevel; } set { _unlockLevel = value; OnPropertyChanged(nameof(UnlockLevel)); } }

        public double Price { get { return _price; } set { _price = value; OnPropertyChanged(nameof(Price)); } }

        /// <summary>
        /// Builds a multi-line summary with one field per line, substituting placeholder text for
        /// missing values.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"ProjectItem - Id: {_id}");
            // A null Name prints as Unknown; a null Description or Poster likewise gets its own
            // placeholder.
            sb.AppendLine($"Name: {Name ?? "Unknown"}");
            sb.AppendLine($"Status: {Status}");
            // A zero price prints as a placeholder: Price 0 gives "Price: No Price", while 9.9
            // gives "Price: 9.9" in the current culture's number format.
            sb.AppendLine($"Price: {(Price != 0 ? Price.ToString() : "No Price")}");
            sb.AppendLine($"Description: {Description ?? "No Description"}");
            sb.AppendLine($"Poster: {Poster ?? "No Poster"}");
            sb.AppendLine($"UnlockLevel: {UnlockLevel.ToString() ?? "Not Specified"}");
            return sb.ToString();
        }

        // 事件
        public event PropertyChangedEventHandler? PropertyChanged;

        // 方法
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Handlers run synchronously on the thread that made the assignment.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
