/*
 * A user control that lets the user pick a file with the dialog or drop one onto its border,
 * accepting only .zip, .rar or .safetensors names, then shows the file's name and its SHA-256
 * hash. The control is its own DataContext, so the XAML binds to FileName and FileSHA256, and
 * their setters raise PropertyChanged. Both input paths pass the chosen path to HandleFile.
 * HandleFile shows the name at once and fills in the hash when the asynchronous computation
 * finishes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Demo.Mvvm.Helpers;

namespace Wpf.Ui.Demo.Mvvm.Components
{
    /// <summary>
    /// FileHasComp.xaml 的交互逻辑
    /// </summary>
    public partial class FileHasComp : UserControl, INotifyPropertyChanged
    {
        // 自定义依赖属性
        public static readonly DependencyProperty TabNameProperty =
    DependencyProperty.Register("TabName", typeof(string), typeof(FileHasComp),
        new PropertyMetadata(string.Empty, OnTabNameChanged));

        /// <summary>
        /// The FileName and FileSHA256 setters raise this, and the XAML bindings depend on it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string TabName
        {
            get { return (string)GetValue(TabNameProperty); }
            set { SetValue(TabNameProperty, value); }
        }

        // 用于依赖属性的值改变时触发的回调方法
        private static async void OnTabNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uiCompFileHas = d as FileHasComp;
            if (uiCompFileHas != null)
            {
                string newValue = uiCompFileHas.TabName;
            }
        }
        private string _fileSHA256;

        public string FileSHA256
        {
            get { return _fileSHA256; }
            set
            {
                // Assigning an equal string raises no notification, so bindings refresh only on
                // real changes.
                if (_fileSHA256 != value)
                {
                    _fileSHA256 = value;
                    OnPropertyChanged(nameof(FileSHA256));
                }
            }
        }

        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }
        public FileHasComp()
        {
            InitializeComponent();
            // Pointing the DataContext at the control itself lets the XAML bind straight to its
            // properties.
            DataContext = this;
        }
        // 计算哈希值
        private string ComputeHash(string filePath)
        {
            using (var stream = System.IO.File.OpenRead(filePath))
            {
                return BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        // 检查文件类型
        private bool IsCompressedFile(string filePath)
        {
            // Lowercasing makes the match ignore case, so "Model.SafeTensors" passes. Only the
            // last extension counts, so "a.zip.txt" fails.
            string extension = System.IO.Path.GetExtension(filePath).ToLower();
            return extension == ".zip" || extension == ".rar" || extension == ".safetensors";
        }


        // 释放拖动悬停效果
        void Border_DragLeave(object sender, DragEventArgs e)
        {
            PosterTips.Text = "选择或拖入压缩包文件，推荐格式：zip、rar、safetensors";
        }
        // 当拖动移动到控件上的可投放位置时发生
        void Border_DragOver(object sender, DragEventArgs e)
        {
            // Copy is offered only if at least one dragged path has an accepted extension.
            // Otherwise the effect stays None and the cursor shows that a drop is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null && files.Any(IsCompressedFile))
                {
                    e.Effects = DragDropEffects.Copy;
                    PosterTips.Text = "松开导入文件";
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled keeps the chosen Effects from being overridden further
            // along the route.
            e.Handled = true;
        }

        // 拖入文件释放时发生
        void Border_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    // 只取第一个压缩包
                    var file = files.FirstOrDefault(IsCompressedFile);
                    // This is null when no dropped path is accepted, and then nothing is loaded.
                    if (file != null)
                    {
                        HandleFile(file);
                    }
                }
            }
            // Restores the prompt that Border_DragOver replaced, whether or not a file was taken.
            PosterTips.Text = "选择或拖入压缩包文件，推荐格式：zip、rar、safetensors";
        }

        // 处理文件（生成哈希并显示文件名）
        public async void HandleFile(string filePath)
        {
            // The hash is cleared before the await, so the old hash never shows beside the new
            // name.
            FileName = System.IO.Path.GetFileName(filePath);
            FileSHA256 = string.Empty;
            // The path is recorded before awaiting so the check below can spot a newer call. For
            // example, pick A, then pick B before A's hash is ready: _filePath becomes B, so A's
            // result is dropped and only B's hash is shown.
            _filePath = filePath;
            string hash = await MyUtils.instance().ComputeHashAsync(filePath);
            // 期间又选了别的文件时，不用旧文件的哈希
            if (_filePath == filePath)
                FileSHA256 = hash;
        }
        private string _filePath;

        /// <summary>
        /// The dialog filter only limits what is listed, and a typed name can bypass it. The
        /// extension is therefore checked again, and a rejected pick shows a message box.
        /// </summary>
        private void Button_Click(object sender, MouseButtonEventArgs e)
        {
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = "压缩文件 (*.zip;*.rar;*.safetensors)|*.zip;*.rar;*.safetensors";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string selectedFile = openFileDialog.FileName;
                    if (IsCompressedFile(selectedFile))
                    {
                        HandleFile(selectedFile);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("请选择一个压缩文件 (*.zip;*.rar;*.safetensors)。");
                    }
                }
            }
        }
    }
}
