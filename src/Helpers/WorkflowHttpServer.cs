/*
 * Shares a local service publicly through frpc, and writes a ComfyUI front-end extension that
 * loads the workflow named in the page URL. StartFrpcProcessAsync writes a temporary frpc config
 * for a random remote port, starts frpc and watches its output for success or a port error. It
 * tries up to five ports. Successful processes stay in _processes until they exit or are stopped.
 * StopProcess and StopAllProcesses kill tracked processes. The Exited handler removes each process
 * and notifies the caller only for shares that had succeeded.
 */
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 在线分享：frpc 把本机服务映射到 frp 服务器（GlobalData.FrpDomain）的空闲端口，
    /// 分享网址为 https://端口.FrpDomain；并为 ComfyUI 写入按网址参数 pid 打开工作流的脚本
    /// </summary>
    public class WorkflowHttpServer
    {
        private static WorkflowHttpServer _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// This is the frp server's control port; the remote ports are opened on the same host.
        /// </summary>
        private const int FrpsPort = 7000;
        private const int RemotePortMin = 20000;
        /// <summary>
        /// Random.Next excludes its upper bound, so remote ports fall in 20000 to 29999.
        /// </summary>
        private const int RemotePortMax = 30000;

        /// <summary>
        /// Exited handlers change this list from another thread, so every access locks the list
        /// itself.
        /// </summary>
        private readonly List<Process> _processes = new List<Process>();
        private readonly Random _random = new Random();

        public static WorkflowHttpServer instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new WorkflowHttpServer();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 启动 frpc 映射本机服务（端口号或网址），成功返回进程和远程端口，失败返回 (null, 0)；
        /// 分享进程结束时回调 onEnded
        /// </summary>
        public async Task<(Process, int)> StartFrpcProcessAsync(string localAddress, Action<Process> onEnded)
        {
            string localIp = "127.0.0.1";
            if (!int.TryParse(localAddress, out int localPort))
            {
                if (!Uri.TryCreate(localAddress, UriKind.Absolute, out Uri uri))
                {
                    return (null, 0);
                }
                localIp = uri.Host;
                localPort = uri.Port;
            }
            string frpcPath = Path.Combine(MyUtils.instance().getAiPath(), "soft", "frpc.exe");
            // 远程端口被占用时换一个再试
            for (int i = 0; i < 5; i++)
            {
                int remotePort = _random.Next(RemotePortMin, RemotePortMax);
                // Naming the file after the port keeps attempts with different ports from
                // overwriting each other's config.
                string config = Path.Combine(Path.GetTempPath(), $"frpc_{remotePort}.ini");
                // The [common] section names the server, and one section with a fresh GUID name
                // defines a single TCP proxy, so each share has its own proxy name.
                File.WriteAllText(config,
                    $"[common]\nserver_addr = {GlobalData.FrpDomain}\nserver_port = {FrpsPort}\n\n" +
                    $"[share_{Guid.NewGuid():N}]\ntype = tcp\nlocal_ip = {localIp}\nlocal_port = {localPort}\nremote_port = {remotePort}\n");

                var process = new Process
                {
                    StartInfo = new ProcessStartInfo(frpcPath, $"-c \"{config}\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true
                    },
                    EnableRaisingEvents = true
                };
                // true 成功，false 端口不可用，null 连接失败或进程退出
                var result = new TaskCompletionSource<bool?>(TaskCreationOptions.RunContinuationsAsynchronously);
                // This is set only on success, so the Exited handler reports an end only for
                // shares that were returned to the caller.
                bool shared = false;
                // TrySetResult keeps only the first outcome, so lines logged later do not change
                // it.
                process.OutputDataReceived += (s, e) =>
                {
                    // Null data means frpc closed its stdout, normally because it exited.
                    if (e.Data == null)
                    {
                        result.TrySetResult(null);
                    }
                    else if (e.Data.Contains("start proxy success"))
                    {
                        shared = true;
                        result.TrySetResult(true);
                    }
                    else if (e.Data.Contains("start error"))
                    {
                        result.TrySetResult(false);
                    }
                };
                // Exited is raised only because EnableRaisingEvents is set; the handler removes
                // the process from tracking whatever the outcome.
                process.Exited += (s, e) =>
                {
                    lock (_processes)
                    {
                        _processes.Remove(process);
                    }
                    if (shared)
                    {
                        onEnded?.Invoke(process);
                    }
                };
                try
                {
                    process.Start();
                    process.BeginOutputReadLine();
                    // The wait ends at the first outcome or after 15 s; a timeout leaves result
                    // incomplete, which stops the retries.
                    await Task.WhenAny(result.Task, Task.Delay(15000));
                }
                catch (Exception ex)
                {
                    MyLogger.Instance.Error(ex, "启动 frpc 失败");
                    return (null, 0);
                }
                finally
                {
                    // The config is deleted after the wait in every case, including the early
                    // return from the catch.
                    File.Delete(config);
                }

                // IsCompleted is checked first, so reading Result never blocks.
                if (result.Task.IsCompleted && result.Task.Result == true)
                {
                    lock (_processes)
                    {
                        _processes.Add(process);
                    }
                    return (process, remotePort);
                }
                // A failed attempt is killed; its Exited handler sees shared as false, so onEnded
                // is not called.
                StopProcess(process);
                process.Dispose();
                // Only a port error (false) moves on to another port. A timeout or frpc exiting
                // stops the loop. For example, "start error" on try 1 followed by success on try 2
                // returns the second port.
                if (!result.Task.IsCompleted || result.Task.Result == null)
                {
                    break;
                }
            }
            return (null, 0);
        }

        // 结束分享进程（触发其结束回调）
        public void StopProcess(Process process)
        {
            if (process == null)
            {
                return;
            }
            try
            {
                // Kill(true) ends frpc's whole process tree; the catch covers a process that exits
                // between the check and the kill.
                if (!process.HasExited)
                {
                    process.Kill(true);
                }
            }
            catch (Exception ex)
            {
                MyLogger.Instance.Error(ex, "结束分享进程失败");
            }
            // Removing here as well as in Exited means StopAllProcesses will not see the process
            // again, even before Exited runs.
            lock (_processes)
            {
                _processes.Remove(process);
            }
        }

        // 退出程序时结束所有分享进程
        public void StopAllProcesses()
        {
            Process[] processes;
            lock (_processes)
            {
                // The list is copied under the lock and stopped from the copy, because StopProcess
                // and Exited handlers remove entries, which would break enumeration of the live
                // list.
                processes = _processes.ToArray();
            }
            foreach (var process in processes)
            {
                StopProcess(process);
            }
        }

        /// <summary>
        /// 写入 ComfyUI 前端扩展：打开页面时加载 web/workflow 下网址参数 pid 指定的工作流，没有 pid 时加载 filename
        /// </summary>
        public void WriteJsCode(string filename)
        {
            string dir = Path.Combine(MyUtils.instance().getAiPath(), "comfyui", "ComfyUI", "web", "extensions", "dallaza");
            // The file is overwritten on each call, so the filename from the most recent call
            // becomes the default.
            Directory.CreateDirectory(dir);
            // JsonConvert.ToString turns filename into a quoted, escaped JavaScript string
            // literal, and the doubled braces produce literal braces in the output. For example,
            // pid=abc fetches /workflow/abc.json, so names are given without .json.
            File.WriteAllText(Path.Combine(dir, "workflow.js"),
$@"import {{ app }} from ""../../scripts/app.js"";

app.registerExtension({{
    name: ""dallaza.workflow"",
    async setup() {{
        const pid = new URLSearchParams(location.search).get(""pid"") || {JsonConvert.ToString(filename)};
        const res = await fetch(""/workflow/"" + encodeURIComponent(pid) + "".json"");
        if (res.ok) {{
            await app.loadGraphData(await res.json());
        }}
    }}
}});
");
        }
    }
}
