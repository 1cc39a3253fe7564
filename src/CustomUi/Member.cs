/*
 * Holds one membership entry as plain settable properties: an integer index and money amount, text
 * title and percent, and three optional strings.
 */
using System.Runtime.CompilerServices;

namespace Wpf.Ui.Demo.Mvvm.CustomUi
{
    public class Member
    {
        public int Index { get; set; }
        public string Title { get; set; }
        public int Money { get; set; }
        public string Percent { get; set; }
        public string? Benefit { get; set; }
        public string? VipShop { get; set; }
        public string? ServiceQr { get; set; }
    }
}
