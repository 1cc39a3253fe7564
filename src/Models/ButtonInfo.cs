/*
 * Holds one launch button: its label, the command it runs (built-in command numbers, a file, or a
 * combined command string), a process object, a share address and a bounded console log. StopName
 * is derived from Name, so the Name setter announces both. AddConsoleMessage caps ConsoleOutput at
 * MAX_CONSOLE_MESSAGES entries by dropping the oldest first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;


namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class ButtonInfo : INotifyPropertyChanged
    {
        public const int MAX_CONSOLE_MESSAGES = 100;

        
        #region ConsoleMessage
        public void AddConsoleMessage(ConsoleMessage message)
        {
            // At the cap, the entry at index 0 is removed before appending, so a log of 100
            // messages is still 100 after a new one. Only one entry goes per call, so a collection
            // assigned with more than 100 items keeps its size instead of shrinking.
            if (ConsoleOutput.Count >= MAX_CONSOLE_MESSAGES)
            {
                ConsoleOutput.RemoveAt(0);
            }
            ConsoleOutput.Add(message);
        }
        public Process shareProcess;
        private ObservableCollection<ConsoleMessage> _consoleOutput = new ObservableCollection<ConsoleMessage>();
        #endregion
                private string _name;
        private object _runProcess;
        private string _shareUrl;
        public string Name
        {
            get { return _name; }
            set
            {
                // Notifies only on a real change; StopName has no field of its own, so it has to
                // be announced here with Name.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    OnPropertyChanged(nameof(StopName));
                }
            }
        }
        public string StopName
        {
            get
            {
                // Null or empty names give an empty label. Names containing "启动" or "开始" have
                // every occurrence replaced by "停止", e.g. "启动服务" becomes "停止服务"; any other name
                // gets "结束 " in front, e.g. "WebUI" gives "结束 WebUI".
                if (string.IsNullOrEmpty(_name))
                {
                    return string.Empty;
                }
                else if (_name.Contains("启动") || _name.Contains("开始"))
                {
                    return _name.Replace("启动", "停止").Replace("开始", "停止");
                }
                else
                {
                    return "结束 " + _name;
                }
            }
        }
        public Visibility NameVisible
        {
            get
            {
                // Four fixed names, and any command file with an .exe extension in any letter case
                // (ToLower lets ".EXE" match), collapse the element; everything else is visible.
                // The value is recomputed on each read.
                if (Name == "环境修复" || Name == "配置" || Name == "说明书" || Name == "配置文件")
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else if (!string.IsNullOrEmpty(CommandFile) && Path.GetExtension(CommandFile).ToLower() == ".exe")
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        public string CloudUrl { get; set; }

        public List<int>? InnerCommands { get; set; } //内置命令

        public string? CommandFile { get; set; } //文件执行
        public string? CommandStr { get; set; } //组合命令

        #region 外部启动使用
        public object RunProcess
        {
            get { return _runProcess; }
            set
            {
                // Compares references, so only assigning a different instance notifies.
                if (_runProcess != value)
                {
                    _runProcess = value;
                    OnPropertyChanged(nameof(RunProcess));
                }
            }
        }

        public object sharePort { get; internal set; }

        public string ShareUrl
        {
            get { return _shareUrl; }
            set
            {
                if (_shareUrl != value)
                {
                    _shareUrl = value;
                    OnPropertyChanged(nameof(ShareUrl));
                }
            }
        }

        public ObservableCollection<ConsoleMessage> ConsoleOutput
        {
            get => _consoleOutput;
            set
            {
                // Replacing the collection notifies bindings to switch instances;
                // AddConsoleMessage always works on the current one.
                if (_consoleOutput != value)
                {
                    _consoleOutput = value;
                    OnPropertyChanged(nameof(ConsoleOutput));
                }
            }
        }

        #endregion
        // 事件
        public event PropertyChangedEventHandler? PropertyChanged;

        // 方法
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
