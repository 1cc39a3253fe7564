/*
 * Describes one project: descriptive fields such as name, version, GPU and Python requirements,
 * posters, tags, environments, download URLs and launch buttons, plus locally used state such as
 * download visibility, local path and status, and multi-select checkboxes. Most backed properties
 * raise PropertyChanged on every set, even when the value is unchanged, while the plain
 * auto-properties raise nothing. Several read-only properties are computed on each read from other
 * members: the digital port with its default, the unlock label, the member-level name, the poster
 * source fallback and the first cloud URL among the buttons.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class ProjectItem : INotifyPropertyChanged
    {
        private int _status;
        private double _price;
        private bool _isComfyui;
        private bool _digital_human;
        private string _digital_port;
        private int _unlockLevel;
        /// <summary>
        /// Numeric member level kept in step with MemberLevel's setter, which only ever stores 0 to
        /// 4; it is public and can also be set directly, and MemberLevel's getter maps it back to a
        /// name only while _memberLevel is null.
        /// </summary>
        public int member_level;
        private string? _memberLevel;
        private string? _poster;
        private string? _posterSrc;
        private string? _posterGif;
        private string? _posterVideo;
        private ObservableCollection<string>? _tags;
        private ObservableCollection<EnvItem>? _envs;
        private ObservableCollection<UrlInfo>? _urlList;
        private ObservableCollection<ButtonInfo>? _buttons;

        //本地使用
        private SelectDownUrl _mySelectDownUrl;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, until assigned.
        /// </summary>
        private Visibility _downloaded;
        private string _localStatus;
        public string? _id { get; set; }
        public User? user { get; set; }
        public int Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Assigns and notifies unconditionally, so bindings refresh even when the same
                // value is set again.
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                OnPropertyChanged(nameof(Price));
            }
        }
        public string? Name { get; set; }
        public bool IsComfyui
        {
            get
            {
                return _isComfyui;
            }
            set
            {
                _isComfyui = value;
                OnPropertyChanged(nameof(IsComfyui));
            }
        }

        public bool digital_human
        {
            get
            {
                return _digital_human;
            }
            set
            {
                _digital_human = value;
                OnPropertyChanged(nameof(digital_human));
            }
        }


        public string? digital_port
        {
            get
            {
                // 如果_digital_port为null,空或字符串,则返回"8188",否则返回_digital_port
                if (!string.IsNullOrEmpty(_digital_port))
                {
                    return _digital_port;
                }
                else
                {
                    return "8188";
                }
            }
            set
            {
                // Storing null or an empty string makes the getter fall back to its default again;
                // this setter raises no notification, so views see a new port only when they read
                // it again.
                _digital_port = value;
            }
        }

        public string? digital_type { get; set; }





        public string? Version { get; set; }
        public int ZIndex { get; set; }
        public string? Gpu { get; set; }
        public string? Python { get; set; }
        public int PythonVersion { get; set; }
        public string? CUDA { get; set; }
        public string? WorkPath { get; set; }
        public string? intro { get; set; }
        public string? Description { get; set; }
        public string? Tips { get; set; }
        public int UnlockLevel
        {
            get
            {
                return _unlockLevel;
            }
            set
            {
                // Only UnlockLevel is announced here; UnlockStatus is recomputed from this value
                // on its next read.
                _unlockLevel = value;
                OnPropertyChanged(nameof(UnlockLevel));
            }
        }
        /// <summary>
        /// 获取解锁状态
        /// </summary>
        public string UnlockStatus
        {
            get
            {
                // The free label appears for unlock level 0, or for level 3 when member_level is
                // 0; e.g. UnlockLevel 3 with member_level 2 returns an empty string, as does
                // UnlockLevel 1 whatever the member level.
                if (UnlockLevel == 0 || (UnlockLevel == 3 && member_level == 0))
                {
                    return "免费免费免费";
                }
                return "";
            }
        }
        public string? MemberLevel
        {
            get
            {
                // 如果_memberLevel是null,就返回对应member_level的字符串
                if (_memberLevel == null)
                {
                    // Index order matches the setter's switch, so member_level 0 gives "普通用户" and
                    // 3 gives "铂金会员"; a name set earlier is returned as stored instead.
                    string[] types = { "普通用户", "白银会员", "黄金会员", "铂金会员", "钻石会员" };
                    return types[member_level];
                }
                return _memberLevel;
            }
            set
            {
                _memberLevel = value; // 将值存储在_memberLevel中

                // 判断_memberLevel字符串的内容来设置对应的member_level
                switch (_memberLevel)
                {
                    case "白银会员":
                        member_level = 1;
                        break;
                    case "黄金会员":
                        member_level = 2;
                        break;
                    case "铂金会员":
                        member_level = 3;
                        break;
                    case "钻石会员":
                        member_level = 4;
                        break;
                    default:
                        member_level = 0;
                        break;
                }
                OnPropertyChanged(nameof(MemberLevel));
            }
        }
        public string? Size { get; set; }
        public string? FileName { get; set; }
        public string? Poster
        {
            get
            {
                return _poster;
            }
            set
            {
                _poster = value;
                OnPropertyChanged(nameof(Poster));
            }
        }
        public string? PosterSrc
        {
            get
            {
                // Falls back to the Poster value when no separate source was set; assigning Poster
                // raises only the Poster notification.
                return _posterSrc ?? _poster;
            }
            set
            {
                _posterSrc = value;
                OnPropertyChanged(nameof(PosterSrc));
            }
        }
        public string? PosterGif
        {
            get
            {
                return _posterGif;
            }
            set
            {
                _posterGif = value;
                OnPropertyChanged(nameof(PosterGif));
            }
        }

        public string? PosterVideo
        {
            get
            {
                return _posterVideo;
            }
            set
            {
                _posterVideo = value;
                OnPropertyChanged(nameof(PosterVideo));
            }
        }
        public string? Github { get; set; }
        public string? Tutorial { get; set; }
        public string? Reason { get; set; }
        public ObservableCollection<string>? Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                _tags = value;
                OnPropertyChanged(nameof(Tags));
            }
        }
        public ObservableCollection<EnvItem>? Envs
        {
            get
            {
                return _envs;
            }
            set
            {
                _envs = value;
                OnPropertyChanged(nameof(Envs));
            }
        }
        public ObservableCollection<UrlInfo>? UrlList
        {
            get
            {
                return _urlList;
            }
            set
            {
                _urlList = value;
                OnPropertyChanged(nameof(UrlList));
            }
        }
        public ObservableCollection<ButtonInfo>? Buttons
        {
            get
            {
                return _buttons;
            }
            set
            {
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string? FirstCloudUrl
        {
            get
            {
                // Null or empty Buttons give null; otherwise the first button with a non-empty
                // CloudUrl supplies the result, e.g. buttons with CloudUrl null, "" and "a" give
                // "a", and null comes back when none has one.
                if (Buttons == null || !Buttons.Any())
                {
                    return null;
                }
                return Buttons.FirstOrDefault(b => !string.IsNullOrEmpty(b.CloudUrl))?.CloudUrl;
            }
        }

        /// <summary>
        /// Builds a multi-line text dump, putting placeholder text in place of null fields so every
        /// line is still printed.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"ProjectItem - Id: {_id}");
            sb.AppendLine($"Name: {Name ?? "Unknown"}");
            sb.AppendLine($"Version: {Version ?? "No Version"}");
            sb.AppendLine($"Status: {Status}");
            // A price of exactly 0 is shown as "No Price", so free and unset prices print alike.
            sb.AppendLine($"Price: {(Price != 0 ? Price.ToString() : "No Price")}");
            sb.AppendLine($"ZIndex: {ZIndex}");
            sb.AppendLine($"Gpu: {Gpu ?? "Not Specified"}");
            sb.AppendLine($"WorkPath: {WorkPath ?? "Not Specified"}");
            sb.AppendLine($"Description: {Description ?? "No Description"}");
            sb.AppendLine($"Size: {Size ?? "Unknown"}");
            sb.AppendLine($"FileName: {FileName ?? "No File"}");
            sb.AppendLine($"Poster: {Poster ?? "No Poster"}");
            sb.AppendLine($"Github: {Github ?? "No Github Link"}");
            sb.AppendLine($"UnlockLevel: {UnlockLevel.ToString() ?? "Not Specified"}");
            sb.AppendLine($"Tutorial: {Tutorial ?? "No Tutorial"}");

            // Tags and Envs print "None" for both a null and an empty collection.
            if (Tags != null && Tags.Count > 0)
            {
                sb.AppendLine("Tags:");
                foreach (var tag in Tags)
                {
                    sb.AppendLine($"- {tag}");
                }
            }
            else
            {
                sb.AppendLine("Tags: None");
            }

            if (Envs != null && Envs.Count > 0)
            {
                sb.AppendLine("Envs:");
                foreach (var env in Envs)
                {
                    // Each EnvItem is written through its own ToString.
                    sb.AppendLine($"- {env}");
                }
            }
            else
            {
                sb.AppendLine("Envs: None");
            }

            // UrlList and Buttons are tested only for null, so an empty list prints its header
            // line with no entries below it.
            if (UrlList != null)
            {
                sb.AppendLine("Download URLs:");
                foreach (var urlInfo in UrlList)
                {
                    sb.AppendLine($"- Name: {urlInfo.Name}, URL: {urlInfo.Url}");
                }
            }
            else
            {
                sb.AppendLine("Download URLs: None");
            }

            if (Buttons != null)
            {
                sb.AppendLine("Buttons:");
                foreach (var button in Buttons)
                {
                    sb.AppendLine($"- Name: {button.Name}");
                    // The InnerCommands line is left out when the list is null; the command file
                    // and command string lines always appear, with "None" for null.
                    if (button.InnerCommands != null)
                    {
                        sb.AppendLine($"  InnerCommands: [{string.Join(", ", button.InnerCommands)}]");
                    }
                    sb.AppendLine($"  CommandFile: {button.CommandFile ?? "None"}");
                    sb.AppendLine($"  CommandStr: {button.CommandStr ?? "None"}");
                }
            }
            else
            {
                sb.AppendLine("Buttons: None");
            }

            return sb.ToString();
        }

        #region 本地使用

        public string FoldSize { get; set; }
        public SelectDownUrl MySelectDownUrl
        {
            get
            {
                return _mySelectDownUrl;
            }
            set
            {
                _mySelectDownUrl = value;
                OnPropertyChanged(nameof(MySelectDownUrl));
            }
        }
        /// <summary>
        /// Stored as given; nothing in this class derives it from LocalPath or LocalStatus.
        /// </summary>
        public Visibility Downloaded
        {
            get
            {
                return _downloaded;
            }
            set
            {
                _downloaded = value;
                OnPropertyChanged(nameof(Downloaded));
            }
        }

        public string LocalPath { get; set; }
        public string LocalStatus
        {
            get
            {
                return _localStatus;
            }
            set
            {
                _localStatus = value;
                OnPropertyChanged(nameof(LocalStatus));
            }
        }

        private bool _isMultiSelectMode;
        public bool IsMultiSelectMode
        {
            get => _isMultiSelectMode;
            set
            {
                // The three selection properties here notify only on an actual change, unlike the
                // other setters of this class.
                if (_isMultiSelectMode != value)
                {
                    _isMultiSelectMode = value;
                    OnPropertyChanged(nameof(IsMultiSelectMode));
                }
            }
        }


        private bool _isChecked;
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

        /// <summary>
        /// Checking is enabled by default for a new item.
        /// </summary>
        private bool _isCheckEnabled = true;
        public bool IsCheckEnabled
        {
            get => _isCheckEnabled;
            set
            {
                if (_isCheckEnabled != value)
                {
                    _isCheckEnabled = value;
                    OnPropertyChanged(nameof(IsCheckEnabled));
                }
            }
        }

        #endregion

        // 事件
        public event PropertyChangedEventHandler? PropertyChanged;

        // 方法
        protected void OnPropertyChanged(string propertyName)
        {
            // Shared by every notifying setter; with no subscribers the handler is null and the
            // call is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
