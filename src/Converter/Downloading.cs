/*
 * Shows a download indicator only for the project whose id is bound. It returns Visible when
 * MyUtils' downloadingProject list holds an entry with that projectItem._id, and Collapsed
 * otherwise, including for a null or empty id.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Views.Pages;

namespace Wpf.Ui.Demo.Mvvm.Converter
{
    public class Downloading : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // 获取绑定的ID
            string id = (string)value;
            // The cast needs a string value; an empty id skips the lookup, and the lookup compares
            // with Equals, so the id text must match exactly, including case.
            var selectDownUrl = string.IsNullOrEmpty(id) ? null : MyUtils.instance().downloadingProject.FirstOrDefault(item => item.projectItem._id.Equals(id));
            // 判断是否是正在下载的ID，返回对应的显示状态
            if (selectDownUrl!=null)
            {
                return Visibility.Visible;
            }
            else 
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
