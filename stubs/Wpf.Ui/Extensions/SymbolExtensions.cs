// Stand-in for the WPF-UI package (Wpf.Ui.Extensions).
using Wpf.Ui.Controls;

namespace Wpf.Ui.Extensions
{
    public static class SymbolExtensions
    {
        /// <summary>The glyph of the symbol as text.</summary>
        public static string GetString(this SymbolRegular symbol)
        {
            return char.ConvertFromUtf32((int)symbol);
        }
    }
}
