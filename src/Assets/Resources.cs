/*
 * Exposes interface text as static properties, each looked up by its own property name in the
 * embedded Resources resource set, using the current UI culture at the moment the property is
 * read.
 */
using System.Globalization;
using System.Resources;

namespace Wpf.Ui.Demo.Mvvm.Assets
{
    /// <summary>
    /// 界面字符串：Resources.resx（中文）与 Resources.en.resx，按当前界面语言取值
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The base name must match the full name of the embedded resource, or lookups throw
        /// MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager _resourceManager =
            new ResourceManager("Wpf.Ui.Demo.Mvvm.Assets.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The culture is read on every call, so changing CurrentUICulture changes later reads. A
        /// name missing from the resources returns null.
        /// </summary>
        private static string Get(string name) => _resourceManager.GetString(name, CultureInfo.CurrentUICulture);

        public static string AppName => Get(nameof(AppName));
        public static string Github => Get(nameof(Github));
        public static string Cloud => Get(nameof(Cloud));
        public static string Workflow => Get(nameof(Workflow));
        public static string Human => Get(nameof(Human));
        public static string Installed => Get(nameof(Installed));
        public static string Help => Get(nameof(Help));
        public static string Settings => Get(nameof(Settings));
        public static string UserCenter => Get(nameof(UserCenter));
    }
}
