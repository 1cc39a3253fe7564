/*
 * Plain data record of an identifier, path, URL and hash, all nullable strings.
 */
using Newtonsoft.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class Model
    {
        public string? _id {  get; set; }
        public string? path { get; set; }
        public string? url { get; set; }
        public string? hash { get; set; }
    }
}
