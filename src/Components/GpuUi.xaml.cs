/*
 * Code-behind for a WPF user control whose click handler only empties the GPU info list.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf.Ui.Demo.Mvvm.Components
{
    /// <summary>
    /// GpuUi.xaml 的交互逻辑
    /// </summary>
    public partial class GpuUi : UserControl
    {
        public GpuUi()
        {
            // Builds the XAML-defined elements, including GPUInfoListBox, so it must run before
            // any handler uses them.
            InitializeComponent();
        }

        private void GetGPUInfo_Click(object sender, RoutedEventArgs e)
        {
            GPUInfoListBox.Items.Clear(); // 清空 ListBox 中的所有项
        }
        
    }
}
