/*
 * Launches child processes for projects and for the ComfyUI engine. RunScriptOrBatchFileAsync
 * resolves the project directory and builds the start info from a button's launch file (through
 * GetCommand) or from its raw command string. RunComfyUI builds the start info for ComfyUI's
 * main.py, with the bundled Python and CUDA placed on PATH. Both hand off to Start, which captures
 * output when a button is given, starts the process and passes it to the callback; once the
 * process exits, Start reports null and disposes it. Failures on the project path are logged and
 * shown in a message box, while RunComfyUI lets its exceptions propagate.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 启动项目：按钮的启动文件（输出写进按钮的控制台）和 ComfyUI 引擎（自带命令行窗口）；
    /// 回调在进程启动后收到 Process，进程结束（或启动失败）时收到 null
    /// </summary>
    public class ExecuteFile
    {
        private static ExecuteFile _instance;
        private static readonly object _lock = new object();

        public static ExecuteFile instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ExecuteFile();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 运行按钮的启动文件（相对项目目录），没有文件时在项目目录运行组合命令；cuda 为显卡序号。
        /// 端口由项目自己决定（分享时填写网址），不传给启动文件
        /// </summary>
        public static async Task RunScriptOrBatchFileAsync(ProjectItem itemData, ButtonInfo btnInfo, Action<dynamic> callback, string cuda, string port)
        {
            try
            {
                // WorkPath is relative to the AI root; a null WorkPath gives the root itself,
                // which is why the next check also tests WorkPath for null.
                string projectDir = Path.Combine(MyUtils.instance().getAiPath(), itemData.WorkPath ?? "");
                // The code falls back to LocalPath when WorkPath is unset or its folder is
                // missing; if LocalPath is null too, the root-based path is kept and the file
                // check below fails.
                if ((itemData.WorkPath == null || !Directory.Exists(projectDir)) && itemData.LocalPath != null)
                {
                    projectDir = itemData.LocalPath;
                }
                ProcessStartInfo psi;
                if (!string.IsNullOrEmpty(btnInfo.CommandFile))
                {
                    string file = Path.Combine(projectDir, btnInfo.CommandFile);
                    if (!File.Exists(file))
                    {
                        throw new FileNotFoundException("找不到启动文件：" + file);
                    }
                    // .py 用项目目录里的 python，没有则用系统的
                    string python = null;
                    if (Path.GetExtension(file).ToLowerInvariant() == ".py")
                    {
                        // The search runs on a thread-pool thread; a null result falls back to
                        // python on PATH.
                        python = await Task.Run(() => MyUtils.instance().FindFileInDirectory(projectDir, "python.exe")) ?? "python";
                    }
                    var (fileName, arguments) = GetCommand(file, python);
                    // The working directory is the script's own folder, which differs from
                    // projectDir when CommandFile includes subfolders, for example
                    // scripts\run.bat.
                    psi = new ProcessStartInfo(fileName, arguments) { WorkingDirectory = Path.GetDirectoryName(file) };
                }
                else if (!string.IsNullOrEmpty(btnInfo.CommandStr))
                {
                    // /c makes cmd exit after the command, so the process ends when the command
                    // does.
                    psi = new ProcessStartInfo("cmd.exe", "/c " + btnInfo.CommandStr) { WorkingDirectory = projectDir };
                }
                else
                {
                    throw new InvalidOperationException("未设置启动文件");
                }
                // CUDA_VISIBLE_DEVICES limits only this child to the given GPU index; for example,
                // "1" exposes only the second card, which the child sees as device 0.
                psi.Environment["CUDA_VISIBLE_DEVICES"] = cuda;
                // A non-null btnInfo makes Start hide the window and stream the output to that
                // button's console.
                Start(psi, callback, btnInfo);
            }
            catch (Exception ex)
            {
                MyLogger.Instance.Error(ex, "启动项目失败");
                System.Windows.MessageBox.Show(ex.Message, "启动失败");
            }
        }

        /// <summary>
        /// 启动 ComfyUI（comfyui/ComfyUI/main.py），用 comfyui 下的 python 环境和 CUDA 版本，就绪后打开页面；cuda 为显卡序号
        /// </summary>
        public void RunComfyUI(Action<dynamic> callback, string python, string cudaVersion, string cuda, string port)
        {
            string comfyDir = Path.Combine(MyUtils.instance().getAiPath(), "comfyui");
            // With python null, pythonDir is comfyDir itself.
            string pythonDir = Path.Combine(comfyDir, python ?? "");
            string pythonExe = Path.Combine(pythonDir, "python.exe");
            // The system python on PATH is used when the bundled interpreter is absent; port goes
            // to --port, and --auto-launch opens the page when ComfyUI is ready.
            var psi = new ProcessStartInfo(File.Exists(pythonExe) ? pythonExe : "python", $"main.py --port {port} --auto-launch")
            {
                WorkingDirectory = Path.Combine(comfyDir, "ComfyUI")
            };
            // The interpreter folder and its Scripts folder go first, so bundled tools are found
            // before system ones.
            string path = pythonDir + Path.PathSeparator + Path.Combine(pythonDir, "Scripts");
            string cudaDir = Path.Combine(comfyDir, "CUDA", cudaVersion ?? "");
            if (!string.IsNullOrEmpty(cudaVersion) && Directory.Exists(cudaDir))
            {
                psi.Environment["CUDA_PATH"] = cudaDir;
                path += Path.PathSeparator + Path.Combine(cudaDir, "bin");
            }
            // Prepending keeps the existing PATH as a fallback; for example, C:\ai\comfyui\py
            // gives C:\ai\comfyui\py;C:\ai\comfyui\py\Scripts, then CUDA's bin if present, then
            // the old PATH.
            psi.Environment["PATH"] = path + Path.PathSeparator + psi.Environment["PATH"];
            psi.Environment["CUDA_VISIBLE_DEVICES"] = cuda;
            // A null button means Start leaves the console window visible and does not redirect
            // output.
            Start(psi, callback, null);
        }

        /// <summary>
        /// 启动文件对应的程序和参数：.bat/.cmd 经 cmd.exe，.ps1 经 powershell，.py 用给定的 python，其余（.exe）直接运行
        /// </summary>
        public static (string fileName, string arguments) GetCommand(string file, string python)
        {
            // The extension match ignores case, so RUN.BAT counts as .bat; a file with no
            // extension falls to default and runs directly.
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".bat":
                case ".cmd":
                    // 外层引号由 cmd 去掉，路径含空格或括号也能运行
                    return ("cmd.exe", $"/c \"\"{file}\"\"");
                case ".ps1":
                    // Bypass sets the execution policy for this PowerShell process only, so an
                    // unsigned script still runs.
                    return ("powershell.exe", $"-ExecutionPolicy Bypass -File \"{file}\"");
                case ".py":
                    // python is resolved by the caller only for .py files, so this branch relies
                    // on that.
                    return (python, $"\"{file}\"");
                default:
                    return (file, "");
            }
        }

        // 有按钮时隐藏窗口，输出写进按钮的控制台；启动失败时回调 null 后抛出
        private static void Start(ProcessStartInfo psi, Action<dynamic> callback, ButtonInfo btnInfo)
        {
            // UseShellExecute must be false for the Environment changes and the stream redirection
            // to take effect.
            psi.UseShellExecute = false;
            psi.CreateNoWindow = btnInfo != null;
            var process = new Process { StartInfo = psi };
            if (btnInfo != null)
            {
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.StandardOutputEncoding = Encoding.UTF8;
                psi.StandardErrorEncoding = Encoding.UTF8;
                // PYTHONIOENCODING makes Python write UTF-8 to match the reader encodings, and
                // PYTHONUNBUFFERED delivers lines as they are printed instead of when a buffer
                // fills.
                psi.Environment["PYTHONIOENCODING"] = "utf-8";
                psi.Environment["PYTHONUNBUFFERED"] = "1";
                process.OutputDataReceived += (s, e) => AddMessage(btnInfo, e.Data, "output");
                process.ErrorDataReceived += (s, e) => AddMessage(btnInfo, e.Data, "error");
            }
            try
            {
                process.Start();
            }
            catch
            {
                // The callback receives null before the exception propagates, so a caller that
                // marked a button as running can reset it.
                callback(null);
                throw;
            }
            if (btnInfo != null)
            {
                // Asynchronous reads can begin only after Start succeeds; calling them earlier
                // throws.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            callback(process);
            // The task is discarded, so Start returns at once; the local function later reports
            // the exit and disposes the process, so callers must stop using the Process once they
            // receive null.
            _ = WaitExitAsync();

            async Task WaitExitAsync()
            {
                await process.WaitForExitAsync();
                callback(null);
                process.Dispose();
            }
        }

        // 控制台绑定在界面上，在 UI 线程添加
        private static void AddMessage(ButtonInfo btnInfo, string text, string type)
        {
            if (text != null)
            {
                // Null text marks the end of a stream and is skipped; InvokeAsync queues the
                // message to the UI thread without blocking the reader, and Current?. skips it
                // when no application exists.
                System.Windows.Application.Current?.Dispatcher.InvokeAsync(() => btnInfo.AddConsoleMessage(new ConsoleMessage { Message = text, Type = type }));
            }
        }
    }
}
