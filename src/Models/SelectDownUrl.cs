/*
 * Pairs an optional URL info with an optional project item.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class SelectDownUrl
    {
        public UrlInfo? urlInfo { get; set; }
        public ProjectItem? projectItem { get; set; }
    }
}
