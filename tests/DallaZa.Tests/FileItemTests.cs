/*
 * Checks that setting FileItem.IsChecked raises exactly one PropertyChanged, named IsChecked,
 * through INotifyPropertyChanged.
 */
using System.ComponentModel;
using Wpf.Ui.Demo.Mvvm.Models;
using Xunit;

namespace DallaZa.Tests
{
    public class FileItemTests
    {
        [Fact]
        public void CheckingAnItemIsHeardThroughINotifyPropertyChanged()
        {
            // The item is held as object so the interface check runs when the test runs and fails
            // with its message, instead of being settled when the test is compiled.
            object item = new FileItem("nodes", "custom_nodes/nodes");
            var changed = new List<string?>();
            Assert.True(item is INotifyPropertyChanged, "bindings only listen through INotifyPropertyChanged");
            ((INotifyPropertyChanged)item).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            ((FileItem)item).IsChecked = true;

            Assert.Equal(new[] { "IsChecked" }, changed);
        }
    }
}
