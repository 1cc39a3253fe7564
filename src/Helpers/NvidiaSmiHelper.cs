/*
 * Reads GPU details by running nvidia-smi with a CSV query and parsing each output line into a
 * GpuInfo. GetAllGPUs is the shared path, and ExecuteCommandAsync and GetGPUSAsync wrap it to
 * deliver results through callbacks. Failure to run the tool, or a non-zero exit code, becomes
 * empty output and so an empty list.
 */
using System.Diagnostics;
using System.Globalization;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Helpers
{
    /// <summary>
    /// 通过 nvidia-smi 读取本机显卡；没有 nvidia-smi 或没有显卡时结果为空
    /// </summary>
    public class NvidiaSmiHelper
    {
        private static NvidiaSmiHelper _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// The field order fixes the column indexes that ParseGpus reads: nine fields, with
        /// memory.total at index 2; noheader drops the title row.
        /// </summary>
        private const string QueryArgs = "--query-gpu=name,driver_version,memory.total,memory.used,memory.free,temperature.gpu,clocks.sm,power.draw,compute_mode --format=csv,noheader";

        public static NvidiaSmiHelper instance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new NvidiaSmiHelper();
                    }
                }
            }
            return _instance;
        }

        // 所有显卡，序号即 CUDA 设备号
        public async Task<List<GpuInfo>> GetAllGPUs()
        {
            return ParseGpus(await RunNvidiaSmiAsync());
        }

        // 第一张显卡；没有显卡时回调空的 GpuInfo（显存 0G）
        public async Task ExecuteCommandAsync(Action<GpuInfo> callback)
        {
            var gpus = await GetAllGPUs();
            callback(gpus.FirstOrDefault() ?? new GpuInfo());
        }

        // 显卡选择列表：型号 + 显存
        public async Task GetGPUSAsync(Action<string[]> callback)
        {
            var gpus = await GetAllGPUs();
            // For example, a card named X with 24576 MiB gives "X 24G".
            callback(gpus.Select(g => $"{g.name} {g.memory_total_num}G").ToArray());
        }

        // 解析 nvidia-smi 的 csv 输出，每行一张显卡，其他行（如报错）跳过
        public static List<GpuInfo> ParseGpus(string output)
        {
            var gpus = new List<GpuInfo>();
            // TrimEntries also removes the '\r' of Windows line endings left by splitting on '\n'.
            foreach (var line in (output ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var fields = line.Split(',').Select(s => s.Trim()).ToArray();
                // The total, such as "24576 MiB", is parsed from its first token with the
                // invariant culture; any line without exactly nine fields or without a numeric
                // total is skipped.
                if (fields.Length != 9 || !double.TryParse(fields[2].Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double mib))
                {
                    continue;
                }
                gpus.Add(new GpuInfo
                {
                    name = fields[0],
                    driver_version = fields[1],
                    memory_total = fields[2],
                    memory_total_num = Math.Round(mib / 1024, 1),
                    memory_used = fields[3],
                    memory_free = fields[4],
                    temperature_gpu = fields[5],
                    clocks_current_sm = fields[6],
                    power_draw = fields[7],
                    compute_mode = fields[8]
                });
            }
            return gpus;
        }

        private static async Task<string> RunNvidiaSmiAsync()
        {
            try
            {
                // Process.Start throws when nvidia-smi cannot be found, and the catch below turns
                // that into empty output.
                using var process = Process.Start(new ProcessStartInfo("nvidia-smi", QueryArgs)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                });
                // Reading stdout to the end before waiting avoids a hang when the output fills the
                // pipe buffer.
                string output = await process.StandardOutput.ReadToEndAsync();
                await process.WaitForExitAsync();
                // A non-zero exit, for example when no driver responds, is treated as no GPUs.
                return process.ExitCode == 0 ? output : "";
            }
            catch (Exception)
            {
                // 未安装 nvidia-smi
                return "";
            }
        }
    }
}
