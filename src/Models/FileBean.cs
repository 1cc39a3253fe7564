using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    /// <summary>
    /// Holds an original file and its compressed copy; compressed size is nullable, while original
    /// size defaults to zero.
    /// </summary>
    public class FileBean
    {
        /// <summary>
        /// 原始文件名
        /// </summary>
        public string? originalName { get; set; }

        /// <summary>
        /// 原始文件字节大小
        /// </summary>
        public long originalSize { get; set; }

        /// <summary>
        /// 原始文件校验值
        /// </summary>
        public string? originalMd5 { get; set; }

        /// <summary>
        /// 原始图片格式
        /// </summary>
        public string? originalFormat { get; set; }

        /// <summary>
        /// 压缩文件名
        /// </summary>
        public string? compressedFileName { get; set; }

        /// <summary>
        /// 压缩文件字节大小
        /// </summary>
        public long? compressedSize { get; set; }

        /// <summary>
        /// 压缩文件校验值
        /// </summary>
        public string? compressedMd5 { get; set; }

        /// <summary>
        /// 压缩图片格式
        /// </summary>
        public string? compressedFormat { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// No setter here raises this event; it fires only when OnPropertyChanged is called
        /// explicitly.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Public, so other code can signal changes to these auto-properties.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
