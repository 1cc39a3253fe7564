/*
 * Maps a ProjectItem to the name of a button style. It returns "Info" when the item is downloaded
 * or any of its buttons has a cloud URL, and "Transparent" otherwise.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Wpf.Ui.Appearance;
using Wpf.Ui.Demo.Mvvm.Models;
using Wpf.Ui.Demo.Mvvm.Views.Pages;

namespace Wpf.Ui.Demo.Mvvm.Converter
{
    public class BootBtnStyle : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if(value != null)
            {
                // The cast requires the binding to supply a ProjectItem; a null value skips it and
                // falls through to "Transparent".
                var v = (ProjectItem)value;
                if(v.Downloaded == Visibility.Visible || v.Buttons.Any(b => !string.IsNullOrEmpty(b.CloudUrl)))
                {
                    return "Info";
                }
                else{
                    return "Transparent";
                }
            }
            return "Transparent";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
