/*
 * Drives an editor window that hosts one long-lived, hidden PowerShell session. OnWindowLoaded
 * starts the session once, and ExecutePowerShellCommand writes each non-empty command to its
 * standard input and echoes it. Output and error lines arrive asynchronously and are appended to
 * one shared StringBuilder, whose full text is republished through the bound OutText.
 * ClosePowerShellProcess ends the session and clears the log, so a later OnWindowLoaded starts a
 * fresh one. The builder is locked on every access because output events arrive on background
 * threads.
 */
using System;
using System.Text;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Wpf.Ui.Demo.Mvvm.Helpers;
using System.Diagnostics;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using System.IO;

namespace Wpf.Ui.Demo.Mvvm.ViewModels
{
    public partial class EditorWindowViewModel : ObservableObject
    {
        public string myText { get; private set; }

        [ObservableProperty]
        private bool _isWordWrapEnabled;

        [ObservableProperty]
        private bool _isStatusBarVisible = true;

        [ObservableProperty]
        private Visibility _statusBarVisibility;

        [ObservableProperty]
        private int _progress = 70;

        [ObservableProperty]
        private string _currentlyOpenedFile = string.Empty;

        [ObservableProperty]
        private string _outText = string.Empty;

        public EditorWindowViewModel()
        {
            if (!_isInitialized)
                _isInitialized = true;
        }

        [RelayCommand]
        public void OnStatusBarAction(string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
        }

        private bool _isInitialized = false;
        private Process _persistentPowershellProcess; // 当前正在执行的进程实例


        /// <summary>
        /// Holds everything received since the session started, so OutText is always the whole log
        /// rather than the latest line.
        /// </summary>
        private StringBuilder outputBuilder = new StringBuilder(); // 用于构建日志文本

        private void createProcess()
        {
            // Redirecting the standard streams requires UseShellExecute to be false, and
            // CreateNoWindow keeps the console hidden.
            _persistentPowershellProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell", // 保持一个 PowerShell 实例
                    Arguments = "-NoProfile -ExecutionPolicy Bypass", // 设置执行策略
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            _persistentPowershellProcess.Start();

            // Handlers can be attached after Start because events begin only once
            // BeginOutputReadLine is called.
            _persistentPowershellProcess.OutputDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    lock (outputBuilder) outputBuilder.AppendLine(args.Data); // 添加输出
                    // Data events fire off the UI thread, so the bound property is set through the
                    // dispatcher; Invoke blocks the reader until the UI thread has run the update.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock (outputBuilder) OutText = outputBuilder.ToString(); // 更新绑定
                    });
                }
            };

            // Error lines go into the same log as output, with no marker to tell them apart.
            _persistentPowershellProcess.ErrorDataReceived += (sender, args) =>
            {
                if (args.Data != null)
                {
                    lock (outputBuilder) outputBuilder.AppendLine(args.Data); // 添加错误
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        lock (outputBuilder) OutText = outputBuilder.ToString(); // 更新绑定
                    });
                }
            };

            _persistentPowershellProcess.BeginOutputReadLine();
            _persistentPowershellProcess.BeginErrorReadLine();
        }

        [RelayCommand]
        public async void ExecutePowerShellCommand(string command)
        {
            string scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $@"download\test\start.ps1");
            if (string.IsNullOrEmpty(command))
                return;
            // Requires OnWindowLoaded to have created the process first.
            _persistentPowershellProcess.StandardInput.WriteLine(command);
            lock (outputBuilder)
            {
                // The command is echoed with a "> " prefix so it stands apart from PowerShell's
                // own lines.
                outputBuilder.AppendLine($"> {command}");
                OutText = outputBuilder.ToString(); // 立即更新显示
            }
        }
        public void OnWindowLoaded()
        {
            // Repeated loads reuse the running session instead of starting another.
            if (_persistentPowershellProcess == null)
                createProcess();
        }


        public void ClosePowerShellProcess()
        {
            if (_persistentPowershellProcess != null)
            {
                if (!_persistentPowershellProcess.HasExited) _persistentPowershellProcess.StandardInput.WriteLine("exit"); // 发送退出命令（已退出的不再写）
                // Kill ends the session whether or not the exit command has taken effect yet.
                _persistentPowershellProcess.Kill();
                _persistentPowershellProcess.Dispose();
                // Cleared so that OnWindowLoaded can create a new session later.
                _persistentPowershellProcess = null;
                lock (outputBuilder)
                {
                    // The log is emptied along with the session, so a new session starts with a
                    // blank display.
                    outputBuilder.Clear();
                    OutText = outputBuilder.ToString();
                }
            }
        }
    }
}
