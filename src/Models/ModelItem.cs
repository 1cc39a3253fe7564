/*
 * Plain record of a file name, path, decimal size and checked flag.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class ModelItem
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public decimal Size { get; set; }
        public bool Checked { get; set; }
    }
}
