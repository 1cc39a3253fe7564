/*
 * Project-edit dialog that sets its own DataContext so its XAML binds to its members, and exposes
 * a PropertyChanged event raised through OnPropertyChanged with a given property name.
 */
using System.Windows.Controls;
using Wpf.Ui.Controls;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    /// <summary>
    /// ProjectEditUi.xaml 的交互逻辑
    /// </summary>
    public partial class ProjectEditUi : ContentDialog
    {
        #region 属性
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
        public ProjectEditUi(ContentPresenter contentPresenter, ProjectItem _projectItem) : base(contentPresenter)
        {
            InitializeComponent();
            this.DataContext = this;
        }
    }
}
