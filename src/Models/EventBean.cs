/*
 * Pairs a project item with a path; as a struct it is copied on assignment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Wpf.Ui.Demo.Mvvm.Models;

namespace Wpf.Ui.Demo.Mvvm.Models
{
    public struct EventBean
    {
        public ProjectItem projectItem { get; set; }

        public string path { get; set; }
    }
}
