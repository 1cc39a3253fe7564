/*
 * Registers an existing local folder as an installed project. The constructor fills in the name
 * from the folder's last segment and lists the candidate launch files. The primary button then
 * checks the input and uploads a ProjectItem to the server. Next it records the mapping from the
 * server id to the local folder in the persistent cache and raises events so the installed page
 * and the project list refresh. The base handler that closes the dialog runs only after all of
 * that succeeds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// 添加已有项目：选择启动文件，加入已装项目
    /// </summary>
    public partial class AddProjectUi : ContentDialog
    {
        private readonly string _folder;

        public AddProjectUi(ContentPresenter contentPresenter, string folder, string[] files, string lastFolder) : base(contentPresenter)
        {
            InitializeComponent();
            _folder = folder;
            FolderText.Text = folder;
            // TrimEnd drops a trailing separator so GetFileName returns the folder name; for
            // example, D:\ai\sd\ gives "sd" instead of an empty string.
            NameBox.Text = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
            FileBox.ItemsSource = files;
            // Preselecting the first file lets the primary button work without a choice; with no
            // files nothing is selected and the check in OnButtonClick blocks submission.
            FileBox.SelectedIndex = files.Length > 0 ? 0 : -1;
        }

        protected override async void OnButtonClick(ContentDialogButton button)
        {
            if (button != ContentDialogButton.Primary)
            {
                base.OnButtonClick(button);
                return;
            }
            // Returning without calling base keeps the dialog open while the hint TextBlock is
            // shown.
            if (string.IsNullOrWhiteSpace(NameBox.Text) || FileBox.SelectedItem == null)
            {
                TextBlock.Visibility = Visibility.Visible;
                return;
            }
            // WorkPath holds only the folder name, which ExecuteFile combines with the AI root
            // path when launching.
            ProjectItem projectItem = new ProjectItem
            {
                Name = NameBox.Text,
                WorkPath = Path.GetFileName(_folder.TrimEnd(Path.DirectorySeparatorChar)),
                Status = EProjectStatus.ToBeModified,
                Buttons = new ObservableCollection<ButtonInfo> { new ButtonInfo { Name = "启动", CommandFile = (string)FileBox.SelectedItem } }
            };
            // A null result counts as failure, and the dialog stays open; the cache entry below
            // needs the id assigned by the server.
            ProjectItem res = await HttpUtils.instance().UploadProject(projectItem);
            if (res == null)
            {
                System.Windows.MessageBox.Show("添加失败，请稍后再试");
                return;
            }
            // 记录项目本地路径（已装项目按 pathList 识别）
            string pathJson = CacheManager.instance().GetFromCache("pathList") as string;
            // The map is stored as a JSON string under "pathList"; when there is no entry an empty
            // map starts, and adding the same id again overwrites its folder.
            Dictionary<string, string> pathList = pathJson == null ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(pathJson);
            pathList[res._id] = _folder;
            CacheManager.instance().SaveToCache("pathList", JsonConvert.SerializeObject(pathList));
            EventMgr.instance().emitPageMy(res._id);
            EventMgr.instance().emitEventRefreshList("");
            base.OnButtonClick(button);
        }
    }
}
