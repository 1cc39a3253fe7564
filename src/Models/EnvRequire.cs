/*
 * Checks whether the environments a project needs are installed on this machine and, if any is
 * missing, opens a dialog that guides their installation. The caller passes a list of EnvItem.
 * Only the checked items are tested, each by its name against a fixed local test, and a name with
 * no test passes. The single shared instance holds no state.
 */
using System.Collections.ObjectModel;
using System.IO;
using Wpf.Ui.Demo.Mvvm.CustomUi;
using Wpf.Ui.Demo.Mvvm.Helpers;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// 项目运行环境（EnvItem.Content 为 "Cpp"、"Cuda"、"Ollama"）的检测与安装引导
    /// </summary>
    public class EnvRequire
    {
        private static EnvRequire _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the instance exists, and the
        /// inner test stops two threads that both passed the outer one from each creating one.
        /// </summary>
        public static EnvRequire instance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new EnvRequire();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// 显示环境安装引导
        /// </summary>
        public void ShowEnvs(IContentDialogService contentDialogService, ObservableCollection<EnvItem> envs)
        {
            // The dialog's task is discarded, so this returns before the user closes the dialog. A
            // null list shows an empty dialog.
            _ = new EnvPop(contentDialogService.GetContentPresenter(), envs ?? new ObservableCollection<EnvItem>()).ShowAsync();
        }

        /// <summary>
        /// 所需环境是否都已安装；未通过且 show 为 true 时显示安装引导
        /// </summary>
        public bool PassEnvs(IContentDialogService contentDialogService, ObservableCollection<EnvItem> envs, bool show)
        {
            // A null list, or one with nothing checked, passes, since All over an empty sequence
            // is true.
            bool pass = envs == null || envs.Where(env => env.IsChecked).All(env => IsInstalled(env.Content));
            if (!pass && show)
            {
                ShowEnvs(contentDialogService, envs);
            }
            return pass;
        }

        private static bool IsInstalled(string env)
        {
            switch (env)
            {
                // Looks two folder levels below each Microsoft Visual Studio folder, a version
                // folder and then an edition folder, e.g. <version>\BuildTools\VC\Tools\MSVC, in
                // both Program Files folders.
                case "Cpp":
                    // Visual Studio 或生成工具里的 MSVC
                    return new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles }
                        .Select(folder => Path.Combine(Environment.GetFolderPath(folder), "Microsoft Visual Studio"))
                        .Where(Directory.Exists)
                        .SelectMany(root => Directory.GetDirectories(root).SelectMany(Directory.GetDirectories))
                        .Any(edition => Directory.Exists(Path.Combine(edition, "VC", "Tools", "MSVC")));
                case "Cuda":
                    // Only checks that CUDA_PATH names an existing folder, not what the folder
                    // contains.
                    string cudaPath = Environment.GetEnvironmentVariable("CUDA_PATH");
                    return !string.IsNullOrEmpty(cudaPath) && Directory.Exists(cudaPath);
                case "Ollama":
                    return MyUtils.instance().CommandExists("ollama");
                default:
                    return true;
            }
        }
    }
}
