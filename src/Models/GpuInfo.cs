/*
 * Plain record of device readings held as nullable strings, with total memory also kept as a
 * double.
 */
namespace Wpf.Ui.Demo.Mvvm.Models
{
    public class GpuInfo
    {
        public string? name { get; set; }
        public string? driver_version { get; set; }
        public string? memory_total { get; set; }
        /// <summary>
        /// Numeric counterpart to the memory_total string; nothing here keeps the two in step.
        /// </summary>
        public double memory_total_num { get; set; }
        public string? memory_used { get; set; }
        public string? memory_free { get; set; }
        public string? temperature_gpu { get; set; }
        public string? clocks_current_sm { get; set; }
        public string? power_draw { get; set; }
        public string? cude_version { get; set; }
        public string? compute_mode { get; set; }

        /// <summary>
        /// Returns an empty string, so a text display of this object is blank.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}
