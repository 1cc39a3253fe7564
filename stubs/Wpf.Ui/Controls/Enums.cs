// Stand-in for the WPF-UI package (Wpf.Ui.Controls): enums and the typed event delegate.
using System.Windows;

namespace Wpf.Ui.Controls
{
    public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args) where TArgs : RoutedEventArgs;

    public enum ControlAppearance
    {
        Primary,
        Secondary,
        Info,
        Success,
        Caution,
        Danger
    }

    public enum ContentDialogButton
    {
        Primary,
        Secondary,
        Close
    }

    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary
    }

    public enum WindowBackdropType
    {
        Mica
    }

    /// <summary>Icons in use; the value is the glyph in the Segoe MDL2 Assets font.</summary>
    public enum SymbolRegular
    {
        AlertOff24 = 0xE7ED,
        Apps24 = 0xE71D,
        Checkmark24 = 0xE73E,
        Cloud24 = 0xE753,
        Copy24 = 0xE8C8,
        CopySelect24 = 0xE8B3,
        FullScreenMaximize24 = 0xE740,
        Github24 = 0xE943,
        Info24 = 0xE946,
        Pause24 = 0xE769,
        People24 = 0xE716,
        Person24 = 0xE77B,
        PersonCircle24 = 0xE77B,
        Play24 = 0xE768,
        Settings24 = 0xE713,
        Workflow24 = 0xE9D5
    }
}
