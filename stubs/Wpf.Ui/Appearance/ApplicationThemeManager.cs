// Stand-in for the WPF-UI package (Wpf.Ui.Appearance): the theme is remembered, not painted.
using System.Windows;
using Wpf.Ui.Controls;

namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme
    {
        Light,
        Dark,
        HighContrast
    }

    public static class ApplicationThemeManager
    {
        private static ApplicationTheme _theme = ApplicationTheme.Light;

        public static void Apply(ApplicationTheme applicationTheme, WindowBackdropType backgroundEffect = WindowBackdropType.Mica,
            bool updateAccent = true, bool forceBackground = false)
        {
            _theme = applicationTheme;
        }

        public static ApplicationTheme GetAppTheme()
        {
            return _theme;
        }
    }

    public static class SystemThemeWatcher
    {
        // Follows no system theme here: the program applies its saved theme itself.
        public static void Watch(Window window, WindowBackdropType backdrop = WindowBackdropType.Mica, bool updateAccents = true)
        {
        }
    }
}
